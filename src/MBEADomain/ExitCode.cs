/*
 * Process exit codes: 0 success, 1 failure, 2 invalid usage.
 */
namespace MBEADomain
{
    public enum ExitCode
    {
        Success = 0,
        Failure = 1,
        InvalidUsage = 2
    }
}
