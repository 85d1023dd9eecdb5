/*
 * Holds a command context, its result type and a raw JSON event; each Is...Message check parses
 * that JSON again on every call and compares its event_name field, ignoring case, to one fixed
 * event name.
 */
using System;
using Newtonsoft.Json;
using MBEADomain;

namespace EACmd.Pipes
{
    /// <summary>
    /// Represents a command context together with its result type and raw JSON payload.
    /// </summary>
    public class CommandContextWithResults
    {
        [JsonProperty("command_context")]
        public CommandContext CommandContext { get; set; }

        [JsonProperty("result_type")]
        public ResultType ResultType { get; set; }

        [JsonProperty("json")]
        public string Json { get; set; }


        public bool IsReceivedMessage()
        {
            dynamic message = JsonConvert.DeserializeObject(Json);
            // A missing event_name yields null, and string.Compare orders null before any string,
            // so the result is false rather than an exception.
            return string.Compare(message.event_name?.ToString(), "event.command.received", StringComparison.InvariantCultureIgnoreCase) == 0;
        }

        public bool IsSuccessMessage()
        {
            dynamic message = JsonConvert.DeserializeObject(Json);
            return string.Compare(message.event_name?.ToString(), "event.command.success", StringComparison.InvariantCultureIgnoreCase) == 0;
        }

        public bool IsFailureMessage()
        {
            dynamic message = JsonConvert.DeserializeObject(Json);
            return string.Compare(message.event_name?.ToString(), "event.command.failure", StringComparison.InvariantCultureIgnoreCase) == 0;
        }
    }

}
