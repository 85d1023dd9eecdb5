/*
 * A read-only outcome of a command: output data, exit code and message.
 */
namespace MBEADomain
{
    public interface IAmACommandRunResult
    {
        string Data { get; }

        ExitCode ExitCode { get; }

        string Message { get; }
    }
}
