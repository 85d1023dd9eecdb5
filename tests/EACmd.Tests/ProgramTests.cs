/*
 * Calls Program.Main in-process with standard output and standard error both redirected to one
 * StringWriter, so assertions see the combined text. Parallel runs are disabled for the whole
 * assembly because tests swap the global Console writers and share fixed pipe names.
 */
using System;
using System.IO;
using System.IO.Pipes;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EACmd.Tests
{
    public class ProgramTests
    {
        internal static (int ExitCode, string Output) Run(params string[] args)
        {
            var output = new StringWriter();
            Console.SetOut(output);
            Console.SetError(output);
            return (Program.Main(args), output.ToString());
        }

        [Theory]
        [InlineData("--unknown")]
        [InlineData("--schedulejob", "nightly", "FREQ=DAILY")]
        [InlineData("--updatesettings", "set", "is_upload")]
        public void WrongUsagePrintsTheUsage(params string[] args)
        {
            var (exitCode, output) = Run(args);

            Assert.Equal(2, exitCode);
            Assert.StartsWith("Usage: EACmd", output);
        }

        [Fact]
        public void NoAgentRunningIsAFailure()
        {
            // With no agent serving the pipes, Send fails before any wait starts.
            var (exitCode, output) = Run("--getmachineids");

            Assert.Equal(1, exitCode);
            Assert.Contains("not reachable", output);
        }

        [Fact]
        public void NoAnswerInTimeIsAFailure()
        {
            // Opens server pipes that never read or write, so no reply comes and the test lasts
            // the full ten-second wait.
            using (new NamedPipeServerStream("MBEA2_R"))
            using (new NamedPipeServerStream("MBEA2_W"))
            {
                var (exitCode, output) = Run("--getsettings");

                Assert.Equal(1, exitCode);
                Assert.Contains("No answer from the agent", output);
            }
        }
    }
}
