/*
 * Declares a class with no members, so an instance holds nothing.
 */
namespace ZipaTenant.Zipato.Models
{
    public class Endpoint
    {
    }
}
