/*
 * Holds the outcome of running a command: an exit code, a message and a data string.
 */
using MBEADomain;
using Newtonsoft.Json;

namespace EACmd.Commands
{
    public struct CommandRunResult : IAmACommandRunResult
    {
        public string Data { get; set; }

        public ExitCode ExitCode { get; set; }

        public string Message { get; set; }
    }
}
