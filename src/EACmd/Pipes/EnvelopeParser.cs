/*
 * Turns one text line from the pipe into an Envelope, returning null for empty input, text not
 * starting with '{', or JSON that fails to parse.
 */
using log4net;
using Newtonsoft.Json;
using System;

namespace EACmd.Pipes
{
    public class EnvelopeParser
    {
        private static readonly ILog _logger = LogManager.GetLogger("EnvelopeParser");

        public Envelope GetEnvelope(string json)
        {
            // Test for the single message/envelope case
            if (!string.IsNullOrEmpty(json) && json.StartsWith("{"))
            {
                try
                {
                    return JsonConvert.DeserializeObject<Envelope>(json);
                }
                catch (Exception ex)
                {
                    // Parse failures are logged at Info level and swallowed, so callers only see
                    // null.
                    _logger.Info("Could not parse envelope: " + json, ex);
                }
            }

            return null;
        }
    }
}
