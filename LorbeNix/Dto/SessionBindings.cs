/*
 * Holds session bindings: a type, the application configuration and a routing table.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace LorbeNix.Dto
{
    public class SessionBindings
    {
        [JsonProperty("type")]
        public string Type { get; set; }
        public ApplicationConfigurationV1 ApplicationConfiguration { get; set; }
        /// <summary>
        /// Starts as an empty dictionary, so it can be read before assignment, though the public
        /// setter can still replace it with null.
        /// </summary>
        public IDictionary<string, string> RoutingTable { get; set; } = new Dictionary<string, string>();
    }
}
