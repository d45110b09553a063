/*
 * Debug-only helpers and a base type for debug modules. Module exposes lifecycle hooks and the set
 * of platforms a module supports, which can be compared with currentPlatform. The static methods
 * carry Conditional attributes, so calls to them are removed unless ENABLE_DEBUG is defined where
 * they are called.
 */
using System;
using UnityEngine;

public class DSys : MonoBehaviour
{
    public class Module
    {
        [Flags]
        public enum Platform
        {
            Xbox = 1 << 0,
            PC = 1 << 1,
            Editor = 1 << 2,
            WSA = 1 << 3,
            PS4 = 1 << 4,
            Switch = 1 << 5,
        }

        public static Platform currentPlatform
        {
            get
            {
                switch (Application.platform)
                {
                    case RuntimePlatform.Switch:
                        return Platform.Switch;
                    case RuntimePlatform.XboxOne:
                        return Platform.Xbox;
                    case RuntimePlatform.WindowsPlayer:
                        return Platform.PC;
                    case RuntimePlatform.WindowsEditor:
                        return Platform.Editor;
                    case RuntimePlatform.WSAPlayerX64:
                    case RuntimePlatform.WSAPlayerX86:
                        return Platform.WSA;
                    case RuntimePlatform.PS4:
                        return Platform.PS4;
                    // Any other runtime, such as a macOS or Linux player, maps to 0, which has no
                    // platform bit set and so matches no module's platforms mask.
                    default:
                        return default(Platform);
                }
            }
        }

        public virtual string name { get { return GetType().ToString(); } }

        /// <summary>
        /// All six platforms by default; a module overrides this to narrow where it applies.
        /// </summary>
        public virtual Platform platforms { get { return Platform.Xbox | Platform.PC | Platform.Editor | Platform.WSA | Platform.PS4 | Platform.Switch; } }
        public virtual void Initialize(GameObject go) { }
        public virtual void LateInitialize() { }
        public virtual void Update() { }
        public virtual void Draw() { }
        public virtual bool replaceMenu { get { return false; } }
    }

    /// <summary>
    /// With ENABLE_DEBUG undefined, a call here is dropped entirely, including evaluation of its
    /// arguments.
    /// </summary>
    [System.Diagnostics.Conditional("ENABLE_DEBUG")]
    public static void Initialize(GameObject go)
    {

    }

    [System.Diagnostics.Conditional("ENABLE_DEBUG")]
    public static void Log(object obj)
    {
        Debug.Log(obj);
    }

    [System.Diagnostics.Conditional("ENABLE_DEBUG")]
    public static void Log(object obj, params object[] args)
    {
    }
}
