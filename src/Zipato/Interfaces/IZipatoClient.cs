/*
 * Declares async login by user name or email and password, and an async connection check.
 */
using System.Threading.Tasks;

namespace ZipaTenant.Zipato.Interfaces
{
    internal interface IZipatoClient
    {
        Task LoginAsync(string userNameEmail, string password);
        Task<bool> CheckConnection();
    }
}
