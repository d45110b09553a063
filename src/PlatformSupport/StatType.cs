/*
 * Two kinds; Int is 0 and the default, Float is 1.
 */
namespace PlatformSupport {
    public enum StatType {
        Int,
        Float
    }
}
