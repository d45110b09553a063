/*
 * Values are implicit by order, so None is 5 and default(PropertyTypeInfo) is Color.
 */
using System;

namespace CinemaDirector {
    public enum PropertyTypeInfo {
        Color,
        Double,
        Float,
        Int,
        Long,
        None,
        Quaternion,
        Vector2,
        Vector3,
        Vector4
    }
}
