/*
 * Holds a network's link, name and UUID as plain strings.
 */
namespace ZipaTenant.Zipato.Models
{
    public class Network
    {
        
        public string Link { get; set; }
        public string Name { get; set; }
        public string Uuid { get; set; }
    }
}
