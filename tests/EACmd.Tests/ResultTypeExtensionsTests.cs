/*
 * Checks that converting a ResultType to its extended form and back leaves it unchanged.
 */
using EACmd.DataContract;
using MBEADomain;
using Xunit;

namespace EACmd.Tests
{
    public class ResultTypeExtensionsTests
    {
        [Fact]
        public void ResultTypeComesBackUnchanged()
        {
            Assert.Equal(ResultType.Failure, ResultType.Failure.ToExtendedResultType().ToResultType());
        }
    }
}
