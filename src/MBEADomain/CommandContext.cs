/*
 * Carries a command name, serialized under the JSON key "command".
 */
using Newtonsoft.Json;

namespace MBEADomain
{
    public class CommandContext
    {
        [JsonProperty(PropertyName = "command")]
        public string Command { get; set; }
    }
}
