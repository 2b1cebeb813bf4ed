/*
 * Holds a device record (link, name, UUID, optional room number, description, state and
 * endpoints), with Endpoints filled from the JSON key "endpoints" by Newtonsoft.Json.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

namespace ZipaTenant.Zipato.Models
{
    public class Device
    {

        public string Link { get; set; }
        public string Name { get; set; }
        public string Uuid { get; set; }
        public int? Room { get; set; }
        public string Description { get; set; }
        public DeviceState State { get; set; }
        [JsonProperty("endpoints")]
        public List<Endpoint> Endpoints { get; set; }

    }
}
