/*
 * Value struct that groups a reflected MemberInfo, an IsField flag and a Type.
 */
using System;
using System.Reflection;

namespace LitJson {
    internal struct PropertyMetadata {
        // Fields
        public MemberInfo Info;
        public bool IsField;
        public Type Type;
    }
}
