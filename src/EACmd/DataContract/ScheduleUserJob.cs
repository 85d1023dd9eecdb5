/*
 * JSON shape for a scheduled job: command context text, an id, an rrule string and a recover flag
 * that is nullable, so an absent value stays distinct from false.
 */
using Newtonsoft.Json;

namespace EACmd.DataContract
{
    public class ScheduleUserJob
    {
        [JsonProperty(PropertyName = "command_context")]
        public string CommandContext { get; set; }

        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "rrule")]
        public string RRule { get; set; }

        [JsonProperty(PropertyName = "recover")]
        public bool? Recover { get; set; }
    }
}
