/*
 * Starts an in-process Agent serving the pipes in the constructor and drives EACmd through
 * ProgramTests.Run. xUnit builds a new instance for each test, so each test gets a fresh agent
 * with account id account-7.
 */
using MBEAgent;
using System;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace EACmd.Tests
{
    public class AgentTests : IDisposable
    {
        private readonly CancellationTokenSource _stop = new CancellationTokenSource();
        private readonly Task _serving;

        public AgentTests()
        {
            _serving = new Agent("account-7").Serve(_stop.Token);
        }

        public void Dispose()
        {
            // Cancelling must end Serve with an OperationCanceledException. If serving ended with
            // any other exception, the assertion fails.
            _stop.Cancel();
            Assert.ThrowsAny<OperationCanceledException>(() => _serving.GetAwaiter().GetResult());
        }

        [Fact]
        public void GetMachineIdsShowsTheAgentsIds()
        {
            var (exitCode, output) = ProgramTests.Run("--getmachineids");

            Assert.Equal(0, exitCode);
            Assert.Contains("\"account_id\": \"account-7\"", output);
            Assert.Contains($"\"machine_id\": \"{Environment.MachineName}\"", output);
        }

        [Fact]
        public void UpdateSettingsChangesWhatGetSettingsShows()
        {
            // is_upload starts as boolean false, so "true" is stored as a boolean and getsettings
            // prints it unquoted.
            Assert.Equal(0, ProgramTests.Run("--updatesettings", "set", "is_upload=true").ExitCode);
            var (exitCode, output) = ProgramTests.Run("--getsettings");

            Assert.Equal(0, exitCode);
            Assert.Contains("\"is_upload\": true", output);
            Assert.Contains("\"show_in_folder\": false", output);
        }

        [Fact]
        public void ScheduleJobSucceedsAndABadRRuleFails()
        {
            // The same job id is reused. The first call has a valid rrule and --recover and
            // succeeds; the second has a rrule without FREQ= and must give exit code 1, with the
            // agent's message on standard error.
            Assert.Equal(0, ProgramTests.Run("--schedulejob", "nightly", "FREQ=DAILY", "getmachineids", "--recover").ExitCode);
            var (exitCode, output) = ProgramTests.Run("--schedulejob", "nightly", "DAILY", "getmachineids");

            Assert.Equal(1, exitCode);
            Assert.Contains("The agent reports failure: The rrule must start with FREQ=", output);
        }
    }
}
