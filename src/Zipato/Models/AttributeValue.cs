/*
 * Holds an attribute's value as text together with its timestamp.
 */
using System;

namespace ZipaTenant.Zipato.Models
{
    public class AttributeValue
    {
        public string Value { get; set; }
        public DateTime Timestamp { get; set; }
    }
}
