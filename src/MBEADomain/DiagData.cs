/*
 * Declares a class with no members, fields or behavior.
 */
namespace MBEADomain
{
    public class DiagData
    {
    }
}
