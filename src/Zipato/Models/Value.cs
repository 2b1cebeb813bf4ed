/*
 * An empty model type with no members or behavior.
 */
namespace ZipaTenant.Zipato.Models
{
    public class Value
    {
    }
}
