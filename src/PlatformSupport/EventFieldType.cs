/*
 * Bool starts at 1, so the default value 0 has no named member.
 */
using System;

namespace PlatformSupport {
    public enum EventFieldType {
        Bool = 1,
        Byte,
        UShort,
        UInt,
        ULong,
        SByte,
        Short,
        Int,
        Long,
        Float,
        Double,
        String,
        Guid,
        Decimal
    }
}
