// A stand-in for the agent service, which is not had here: it serves the pipes MBEA2_R and MBEA2_W,
// one client at a time, and answers each request from its own state.
using EACmd.DataContract;
using EACmd.Pipes;
using MBEADomain;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;

namespace MBEAgent
{
    public class Agent
    {
        private readonly JObject _settings;
        private readonly Dictionary<string, ScheduleUserJob> _jobs = new Dictionary<string, ScheduleUserJob>();

        public Agent(string accountId)
        {
            _settings = new JObject
            {
                ["account_id"] = accountId,
                ["machine_id"] = Environment.MachineName,
                ["nebula_machine_id"] = Guid.NewGuid().ToString(),
                ["is_upload"] = false,
                ["show_in_folder"] = false
            };
        }

        public static void Main(string[] args)
        {
            Console.WriteLine("MBEAgent stand-in serving MBEA2_R and MBEA2_W; Ctrl+C stops it");
            new Agent(args.Length > 0 ? args[0] : "").Serve(CancellationToken.None).Wait();
        }

        public async Task Serve(CancellationToken cancellationToken)
        {
            while (true)
            {
                using (var replies = new NamedPipeServerStream("MBEA2_R", PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
                using (var requests = new NamedPipeServerStream("MBEA2_W", PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
                {
                    await replies.WaitForConnectionAsync(cancellationToken);
                    await requests.WaitForConnectionAsync(cancellationToken);
                    var request = new EnvelopeParser().GetEnvelope(await new StreamReader(requests).ReadLineAsync(cancellationToken));
                    var context = request?.TypeName == typeof(CommandContext).FullName ? JsonConvert.DeserializeObject<CommandContext>(request.Message) : null;
                    var writer = new StreamWriter(replies) { AutoFlush = true };
                    await Reply(writer, context, new JObject { ["event_name"] = "event.command.received" });
                    JObject result;
                    try
                    {
                        result = Handle(request, context);
                        result["event_name"] = "event.command.success";
                    }
                    catch (Exception ex)
                    {
                        result = new JObject { ["event_name"] = "event.command.failure", ["message"] = ex.Message };
                    }
                    await Reply(writer, context, result);
                }
            }
        }

        private JObject Handle(Envelope request, CommandContext context)
        {
            if (context?.Command == "getmachineids")
            {
                return new JObject { ["account_id"] = _settings["account_id"], ["machine_id"] = _settings["machine_id"], ["nebula_machine_id"] = _settings["nebula_machine_id"] };
            }
            if (context?.Command == "getsettings")
            {
                return (JObject)_settings.DeepClone();
            }
            if (request?.TypeName == typeof(UpdateSettings).FullName)
            {
                var update = JsonConvert.DeserializeObject<UpdateSettings>(request.Message);
                if (update.Action != "set")
                {
                    throw new InvalidOperationException($"Unknown action: {update.Action}");
                }
                foreach (var pair in update.Settings)
                {
                    var isFlag = _settings[pair.Key]?.Type == JTokenType.Boolean;
                    _settings[pair.Key] = isFlag ? new JValue(bool.Parse(pair.Value)) : new JValue(pair.Value);
                }
                return new JObject { ["settings"] = JObject.FromObject(update.Settings) };
            }
            if (request?.TypeName == typeof(ScheduleUserJob).FullName)
            {
                var job = JsonConvert.DeserializeObject<ScheduleUserJob>(request.Message);
                if (job.RRule?.StartsWith("FREQ=") != true)
                {
                    throw new InvalidOperationException($"The rrule must start with FREQ=: {job.RRule}");
                }
                _jobs[job.Id] = job;
                return JObject.FromObject(job);
            }
            throw new InvalidOperationException($"Unknown request: {context?.Command ?? request?.TypeName}");
        }

        private static Task Reply(StreamWriter writer, CommandContext context, JObject json)
        {
            var answer = new CommandContextWithResults { CommandContext = context, Json = json.ToString(Formatting.None) };
            var envelope = new Envelope { TypeName = typeof(CommandContextWithResults).FullName, Message = JsonConvert.SerializeObject(answer) };
            return writer.WriteLineAsync(JsonConvert.SerializeObject(envelope));
        }
    }
}
