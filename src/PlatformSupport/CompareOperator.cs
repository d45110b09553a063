/*
 * Six comparisons numbered 0 to 5, identical to the global CompareOperator.
 */
namespace PlatformSupport {
    public enum CompareOperator {
        Equal,
        NotEqual,
        LessThan,
        GreaterThan,
        LessOrEqual,
        GreaterOrEqual
    }
}
