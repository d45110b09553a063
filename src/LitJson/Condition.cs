/*
 * Internal five-member enum numbered 0 to 4; InArray is the default.
 */
namespace LitJson {
    internal enum Condition {
        InArray,
        InObject,
        NotAProperty,
        Property,
        Value
    }
}
