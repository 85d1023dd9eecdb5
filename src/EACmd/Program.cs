/*
 * Turns command-line arguments into a request object, sends it to the agent over a
 * PipeCommunicationService and waits up to ten seconds for a final reply. Main prints Data to
 * standard output on success and Message to standard error otherwise, and returns the ExitCode as
 * the process exit code. GetMessage returns null for any argument shape it does not accept, and
 * Run turns that into the usage text with InvalidUsage (2). WaitForAnswer skips every reply that
 * is neither a success nor a failure, and it stops waiting early by cancelling its own token.
 */
using EACmd.Commands;
using EACmd.DataContract;
using EACmd.Pipes;
using MBEADomain;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading;

namespace EACmd
{
    public static class Program
    {
        /// <summary>
        /// Returned as the message on invalid usage; tests check that the output starts with
        /// "Usage: EACmd".
        /// </summary>
        private const string Usage = "Usage: EACmd --getmachineids | --getsettings | --updatesettings <action> <key=value>... | --schedulejob <id> <rrule> <command> [--recover]";
        /// <summary>
        /// Bounds the whole wait for a final reply, and is also quoted in the timeout message.
        /// </summary>
        private static readonly TimeSpan AnswerTimeout = TimeSpan.FromSeconds(10);

        public static int Main(string[] args)
        {
            var result = Run(args);
            if (result.ExitCode == ExitCode.Success)
            {
                Console.WriteLine(result.Data);
            }
            else
            {
                Console.Error.WriteLine(result.Message);
            }
            return (int)result.ExitCode;
        }

        private static CommandRunResult Run(string[] args)
        {
            var message = GetMessage(args, out var resultType);
            if (message == null)
            {
                return new CommandRunResult { ExitCode = ExitCode.InvalidUsage, Message = Usage };
            }

            // The using disposes the service on every return path below, including the failure
            // paths.
            using (var service = new PipeCommunicationService())
            {
                if (!service.Send(message))
                {
                    return new CommandRunResult { ExitCode = ExitCode.Failure, Message = "The agent is not reachable: is the agent service running?" };
                }

                var answer = WaitForAnswer(service);
                if (answer == null)
                {
                    return new CommandRunResult { ExitCode = ExitCode.Failure, Message = $"No answer from the agent within {AnswerTimeout.TotalSeconds} seconds" };
                }

                if (!answer.IsSuccessMessage())
                {
                    // The failure reply's Json is read dynamically, and only its message property
                    // is shown.
                    dynamic failure = JsonConvert.DeserializeObject(answer.Json);
                    return new CommandRunResult { ExitCode = ExitCode.Failure, Message = $"The agent reports failure: {failure.message}" };
                }

                // For getmachineids and getsettings, the reply is parsed into resultType and
                // written back out indented, so "account_id":"account-7" prints as "account_id":
                // "account-7". For schedulejob and updatesettings, resultType stays null, so the
                // raw JSON is printed as received.
                var data = resultType == null ? answer.Json : JsonConvert.SerializeObject(JsonConvert.DeserializeObject(answer.Json, resultType), Formatting.Indented);
                return new CommandRunResult { ExitCode = ExitCode.Success, Data = data };
            }
        }

        private static object GetMessage(string[] args, out Type resultType)
        {
            resultType = null;
            var command = args.Length > 0 ? args[0] : null;
            if (command == "--getmachineids" && args.Length == 1)
            {
                resultType = typeof(GetMachineIdsResult);
                return new CommandContext { Command = "getmachineids" };
            }
            if (command == "--getsettings" && args.Length == 1)
            {
                resultType = typeof(DiagSettings);
                return new CommandContext { Command = "getsettings" };
            }
            // Accepts exactly four arguments, or five when the fifth is --recover. Recover is then
            // true; otherwise it is null rather than false.
            if (command == "--schedulejob" && (args.Length == 4 || (args.Length == 5 && args[4] == "--recover")))
            {
                return new ScheduleUserJob
                {
                    Id = args[1],
                    RRule = args[2],
                    CommandContext = JsonConvert.SerializeObject(new CommandContext { Command = args[3] }),
                    Recover = args.Length == 5 ? true : null
                };
            }
            // Update needs an action plus at least one key=value argument, so a total of three or
            // more arguments.
            if (command != "--updatesettings" || args.Length < 3)
            {
                return null;
            }

            var settings = new Dictionary<string, string>();
            for (var i = 2; i < args.Length; i++)
            {
                // Splits only at the first '=', so "a=b=c" gives key "a" and value "b=c". Any
                // argument without '=' rejects the whole command.
                var pair = args[i].Split('=', 2);
                if (pair.Length < 2)
                {
                    return null;
                }
                // A repeated key keeps its last value.
                settings[pair[0]] = pair[1];
            }
            return new UpdateSettings { Action = args[1], Settings = settings };
        }

        private static CommandContextWithResults WaitForAnswer(PipeCommunicationService service)
        {
            var parser = new EnvelopeParser();
            CommandContextWithResults answer = null;
            // The source cancels itself after AnswerTimeout; the callback also cancels it once an
            // answer arrives.
            using (var timeout = new CancellationTokenSource(AnswerTimeout))
            {
                try
                {
                    service.WaitForMessages(message =>
                    {
                        var envelope = parser.GetEnvelope(message);
                        // Lines that fail to parse give a null envelope and are skipped, along
                        // with envelopes of any other type.
                        if (envelope?.TypeName != typeof(CommandContextWithResults).FullName)
                        {
                            return;
                        }

                        var reply = JsonConvert.DeserializeObject<CommandContextWithResults>(envelope.Message);
                        if (reply.IsSuccessMessage() || reply.IsFailureMessage())
                        {
                            answer = reply;
                            // Cancelling ends the wait. The OperationCanceledException that
                            // follows is swallowed, so a null answer is what tells a timeout apart
                            // from a reply.
                            timeout.Cancel();
                        }
                    }, timeout.Token).GetAwaiter().GetResult();
                }
                catch (OperationCanceledException)
                {
                }
            }
            return answer;
        }
    }
}
