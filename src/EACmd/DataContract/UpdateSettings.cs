/*
 * JSON shape pairing an action name with a string-to-string dictionary of settings that may be
 * null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace EACmd.DataContract
{

    public class UpdateSettings
    {
        [JsonProperty(PropertyName = "action")]
        public string Action { get; set; }

        [JsonProperty(PropertyName = "settings")]
        public Dictionary<string, string> Settings { get; set; }
    }
}
