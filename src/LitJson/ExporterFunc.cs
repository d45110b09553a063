/*
 * Internal non-generic delegate that takes an object and a JsonWriter and returns nothing.
 */
using System.Runtime.CompilerServices;

namespace LitJson {
    internal delegate void ExporterFunc(object obj, JsonWriter writer);
}
