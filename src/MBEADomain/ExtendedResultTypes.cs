/*
 * Wraps a ResultType in a struct, with implicit conversions both ways so either can stand where
 * the other is expected. A default instance holds ResultType.None.
 */
namespace MBEADomain
{
    public struct ExtendedResultTypes
    {
        private readonly ResultType _resultType;

        public ExtendedResultTypes(ResultType resultType)
        {
            _resultType = resultType;
        }

        public static implicit operator ResultType(ExtendedResultTypes resultTypes)
        {
            return resultTypes._resultType;
        }

        public static implicit operator ExtendedResultTypes(ResultType resultType)
        {
            return new ExtendedResultTypes(resultType);
        }
    }
}
