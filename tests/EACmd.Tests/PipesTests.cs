/*
 * Checks envelope parsing and how a reply's event name is classified.
 */
using EACmd.Pipes;
using Xunit;

namespace EACmd.Tests
{
    public class PipesTests
    {
        [Fact]
        public void GetEnvelopeReadsAnEnvelopeAndNothingElse()
        {
            // The envelope's message is itself JSON carried as a string, here "{}".
            var envelope = new EnvelopeParser().GetEnvelope("{\"type_name\":\"A.B\",\"message\":\"{}\"}");

            Assert.Equal("A.B", envelope.TypeName);
            Assert.Equal("{}", envelope.Message);
            // Text that is not JSON, or malformed JSON, gives null rather than throwing.
            Assert.Null(new EnvelopeParser().GetEnvelope("not an envelope"));
            Assert.Null(new EnvelopeParser().GetEnvelope("{broken"));
        }

        [Theory]
        [InlineData("event.command.received", true, false, false)]
        [InlineData("EVENT.COMMAND.SUCCESS", false, true, false)]
        [InlineData("event.command.failure", false, false, true)]
        [InlineData("event.other", false, false, false)]
        public void EventNameTellsTheKindOfReply(string eventName, bool received, bool success, bool failure)
        {
            var reply = new CommandContextWithResults { Json = "{\"event_name\":\"" + eventName + "\"}" };

            Assert.Equal(received, reply.IsReceivedMessage());
            Assert.Equal(success, reply.IsSuccessMessage());
            Assert.Equal(failure, reply.IsFailureMessage());
        }
    }
}
