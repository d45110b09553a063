/*
 * Unknown is 0, and Bool through Guid share the same numbers as in EventFieldType.
 */
using System;

namespace PlatformSupport {
    public enum XBLType {
        Unknown,
        Bool,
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
        Guid
    }
}
