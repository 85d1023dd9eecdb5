/*
 * Each method just returns its argument, so the conversion itself rests on an implicit conversion
 * between ExtendedResultTypes and ResultType.
 */
using MBEADomain;

namespace EACmd.DataContract
{
    public static class ResultTypeExtensions
    {
        public static ResultType ToResultType(this ExtendedResultTypes resultTypes)
        {
            return resultTypes;
        }

        public static ExtendedResultTypes ToExtendedResultType(this ResultType resultType)
        {
            return resultType;
        }
    }
}
