/*
 * Groups what a scene setting names: cluster endpoint, endpoint and attribute as Guids, plus
 * cluster class, attribute and value as strings.
 */
using System;

namespace ZipaTenant.Zipato.Models
{
    public class SceneSettings
    {
        public Guid ClusterEndpoint { get; set; }
        public Guid Endpoint { get; set; }
        public string ClusterClass { get; set; }
        public string Attribute { get; set; }
        public Guid AttributeUuid { get; set; }
        public string Value { get; set; }
    }
}
