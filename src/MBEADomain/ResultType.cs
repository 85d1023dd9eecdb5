/*
 * Three outcomes; None is zero and so is the default value.
 */
namespace MBEADomain
{
    public enum ResultType
    {
        None = 0,
        Success = 1,
        Failure = 2
    }
}
