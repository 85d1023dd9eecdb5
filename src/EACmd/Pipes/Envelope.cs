using Newtonsoft.Json;

namespace EACmd.Pipes
{

    /// <summary>
    /// Represents a generic message envelope received over the pipe.
    /// </summary>
    public class Envelope
    {
        /// <summary>
        /// Gets or sets the type of the wrapped message.
        /// </summary>
        [JsonProperty("type_name")]
        public string TypeName { get; set; }

        /// <summary>
        /// Gets or sets the JSON serialized version of the message itself
        /// </summary>
        [JsonProperty("message")]
        public string Message { get; set; }
    }
}
