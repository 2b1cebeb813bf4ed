/*
 * Declares a class with no members, so it carries no data.
 */
namespace ZipaTenant.Zipato.Models
{
    public class DeviceState
    {
    }
}
