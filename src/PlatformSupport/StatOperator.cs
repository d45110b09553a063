/*
 * Five operators numbered 0 to 4; Add is the default.
 */
namespace PlatformSupport {
    public enum StatOperator {
        Add,
        Subtract,
        Max,
        Min,
        Set
    }
}
