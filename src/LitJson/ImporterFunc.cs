/*
 * Internal delegate that maps one object input to an object result.
 */
using System.Runtime.CompilerServices;

namespace LitJson {
    internal delegate object ImporterFunc(object input);
}
