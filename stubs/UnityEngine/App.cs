// Stands in for UnityEngine's application services: Application, Debug, PlayerPrefs, Screen, Input (keys from UnityEngine.StandIn.Keys),
// KeyCode, Cursor, SystemInfo, QualitySettings, Display, LayerMask (one table of layer names), Gizmos/GUI (no-ops), RenderSettings.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16,
        WebGLPlayer = 17, WSAPlayerX86 = 18, WSAPlayerX64 = 19, WSAPlayerARM = 20, PS4 = 25, XboxOne = 27, tvOS = 31, Switch = 32, Stadia = 34, PS5 = 44
    }
    public enum SystemLanguage { Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown, Hungarian = 18 }
    public enum LogType { Error, Assert, Warning, Log, Exception }
    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }
    public enum CursorLockMode { None, Locked, Confined }
    public enum CursorMode { Auto, ForceSoftware }
    public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation, Landscape = 3 }

    public static class Application
    {
        internal static bool s_Quit;
        static string s_Persistent;
        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static bool isFocused => true;
        public static bool isBatchMode => false;
        public static bool isMobilePlatform => false;
        public static bool isConsolePlatform => false;
        /// <summary>
        /// Always LinuxPlayer, whatever system the program runs on. isEditor is always false.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static string version { get; set; } = "1.0";
        public static string productName => "Game";
        public static string companyName => "Company";
        public static string identifier => "com.company.game";
        public static string unityVersion => "2019.4.0f1";
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; } = true;
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;
        /// <summary>
        /// Always NotReachable, even when the machine is online.
        /// </summary>
        public static NetworkReachability internetReachability => NetworkReachability.NotReachable;
        public static string persistentDataPath
        {
            get
            {
                if (s_Persistent == null)
                {
                    // A non-empty GAME_DATA_PATH environment variable replaces the path. Otherwise
                    // a fixed folder under the user profile is used, unlike Unity's per-company
                    // and per-product folder. The folder is created on first read and cached until
                    // Application.Reset.
                    var env = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                    s_Persistent = !string.IsNullOrEmpty(env) ? env : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "standin-game");
                    Directory.CreateDirectory(s_Persistent);
                }
                return s_Persistent;
            }
        }
        public static string dataPath => Path.Combine(AppContext.BaseDirectory, "Data");
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");
        public static string temporaryCachePath => Path.Combine(Path.GetTempPath(), "standin-game");
        /// <summary>
        /// Only a flag is set and a line is logged: the process keeps running, and the quitting
        /// event is not raised here.
        /// </summary>
        public static void Quit() { s_Quit = true; Debug.Log("Application.Quit"); }
        public static void Quit(int exitCode) => Quit();
        /// <summary>
        /// Only logs the URL, whereas Unity opens it.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);
        public static void LoadLevel(string name) => SceneManagement.SceneManager.LoadScene(name);
        public static void LoadLevel(int index) => SceneManagement.SceneManager.LoadScene(index);
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        internal static void RaiseLog(string msg, string stack, LogType t) => logMessageReceived?.Invoke(msg, stack, t);
        public static event Action quitting;
        internal static void RaiseQuitting() => quitting?.Invoke();
        public static event Action<bool> focusChanged;
        internal static void Reset() { s_Quit = false; s_Persistent = null; targetFrameRate = -1; PlayerPrefs.Reset(); }
    }
    public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Debug
    {
        public static bool isDebugBuild => false;
        public static ILogger unityLogger { get; } = new Logger();
        static string Str(object m) => m == null ? "Null" : m is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : m.ToString();
        static void Out(string prefix, object message, LogType t)
        {
            var s = Str(message);
            // Every message goes to standard output with its prefix. Listeners of
            // logMessageReceived get an empty stack trace, whereas Unity passes one.
            Console.Out.WriteLine(prefix + s);
            Application.RaiseLog(s, "", t);
        }
        public static void Log(object message) => Out("", message, LogType.Log);
        public static void Log(object message, Object context) => Log(message);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(CultureInfo.InvariantCulture, format, args));
        public static void LogFormat(Object context, string format, params object[] args) => LogFormat(format, args);
        public static void LogWarning(object message) => Out("Warning: ", message, LogType.Warning);
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(CultureInfo.InvariantCulture, format, args));
        public static void LogWarningFormat(Object context, string format, params object[] args) => LogWarningFormat(format, args);
        public static void LogError(object message) => Out("Error: ", message, LogType.Error);
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(CultureInfo.InvariantCulture, format, args));
        public static void LogErrorFormat(Object context, string format, params object[] args) => LogErrorFormat(format, args);
        public static void LogException(Exception exception) => Out("Exception: ", Trim(exception), LogType.Exception);
        // The stack without the stand-in's reflection frames (the message loop calls the game through reflection).
        static string Trim(Exception e)
        {
            if (e == null) return "Null";
            var lines = e.ToString().Split('\n');
            return string.Join("\n", lines.Where(l => !(l.Contains(" System.Reflection.") || l.Contains("InvokeStub_") || l.Contains(" UnityEngine.StandIn.Engine.") || l.Contains("System.RuntimeMethodHandle"))).Select(l => l.TrimEnd('\r')));
        }
        public static void LogException(Exception exception, Object context) => LogException(exception);
        public static void LogAssertion(object message) => Out("Assertion failed: ", message, LogType.Assert);
        public static void Assert(bool condition) { if (!condition) LogAssertion("Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) LogAssertion(message); }
        public static void Assert(bool condition, string message) { if (!condition) LogAssertion(message); }
        public static void Assert(bool condition, object message, Object context) { if (!condition) LogAssertion(message); }
        public static void AssertFormat(bool condition, string format, params object[] args) { if (!condition) LogAssertion(string.Format(format, args)); }
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration, bool depthTest) { }
        /// <summary>
        /// An empty body, whereas Unity pauses the editor.
        /// </summary>
        public static void Break() { }
    }
    public interface ILogger { bool logEnabled { get; set; } void Log(object message); }
    public class Logger : ILogger { public bool logEnabled { get; set; } = true; public void Log(object message) { if (logEnabled) Debug.Log(message); } }

    /// <summary>Kept in PlayerPrefs.txt under persistentDataPath (one "key\ttype\tvalue" per line), written on each change.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, (char type, string value)> data;
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");
        static Dictionary<string, (char type, string value)> Data
        {
            get
            {
                if (data != null) return data;
                data = new Dictionary<string, (char type, string value)>();
                try
                {
                    if (File.Exists(FilePath))
                        foreach (var line in File.ReadAllLines(FilePath))
                        {
                            var parts = line.Split('\t');
                            // Lines that do not split into exactly three tab-separated parts are
                            // skipped. The type is the first character of the middle part.
                            if (parts.Length == 3) data[Unescape(parts[0])] = (parts[1][0], Unescape(parts[2]));
                        }
                }
                catch (Exception e) { Debug.LogException(e); }
                return data;
            }
        }
        static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n");
        static string Unescape(string s) => s.Replace("\\n", "\n").Replace("\\t", "\t").Replace("\\\\", "\\");
        /// <summary>
        /// The file is rewritten on every set, whereas Unity writes on Save or on quit.
        /// </summary>
        static void Set(string key, char t, string v) { Data[key] = (t, v); Save(); }
        public static void SetInt(string key, int value) => Set(key, 'i', value.ToString(CultureInfo.InvariantCulture));
        public static void SetFloat(string key, float value) => Set(key, 'f', value.ToString("R", CultureInfo.InvariantCulture));
        public static void SetString(string key, string value) => Set(key, 's', value ?? "");
        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => Data.TryGetValue(key, out var v) && v.type == 'i' && int.TryParse(v.value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var r) ? r : defaultValue;
        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue) => Data.TryGetValue(key, out var v) && v.type == 'f' && float.TryParse(v.value, NumberStyles.Float, CultureInfo.InvariantCulture, out var r) ? r : defaultValue;
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => Data.TryGetValue(key, out var v) && v.type == 's' ? v.value : defaultValue;
        public static bool HasKey(string key) => Data.ContainsKey(key);
        public static void DeleteKey(string key) { if (Data.Remove(key)) Save(); }
        public static void DeleteAll() { Data.Clear(); Save(); }
        public static void Save()
        {
            try { File.WriteAllLines(FilePath, Data.Select(kv => Escape(kv.Key) + "\t" + kv.Value.type + "\t" + Escape(kv.Value.value))); }
            catch (Exception e) { Debug.LogException(e); }
        }
        /// <summary>
        /// Only the cache is dropped, so the next read loads PlayerPrefs.txt again.
        /// </summary>
        internal static void Reset() { data = null; }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080 until SetResolution, whereas Unity reports the real window size.
        /// dpi is a fixed 96.
        /// </summary>
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static float dpi => 96f;
        public static bool fullScreen { get; set; } = true;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
        public static Resolution[] resolutions => new[] { new Resolution { width = 1280, height = 720, refreshRate = 60 }, new Resolution { width = 1920, height = 1080, refreshRate = 60 } };
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Landscape;
        public static int sleepTimeout { get; set; }
        public static Rect safeArea => new Rect(0, 0, width, height);
        public static void SetResolution(int w, int h, bool fullscreen) { width = w; height = h; fullScreen = fullscreen; }
        /// <summary>
        /// The preferred refresh rate is ignored, and currentResolution always reports 60 Hz.
        /// </summary>
        public static void SetResolution(int w, int h, bool fullscreen, int preferredRefreshRate) => SetResolution(w, h, fullscreen);
        public static void SetResolution(int w, int h, FullScreenMode mode) { width = w; height = h; fullScreenMode = mode; fullScreen = mode != FullScreenMode.Windowed; }
        public static void SetResolution(int w, int h, FullScreenMode mode, int preferredRefreshRate) => SetResolution(w, h, mode);
        internal static void Reset() { width = 1920; height = 1080; fullScreen = true; }
    }

    public class Display
    {
        public static Display[] displays { get; } = { new Display() };
        public static Display main => displays[0];
        public int renderingWidth => Screen.width;
        public int renderingHeight => Screen.height;
        public int systemWidth => Screen.width;
        public int systemHeight => Screen.height;
        public bool active => true;
        /// <summary>
        /// Activate and SetRenderingResolution have empty bodies. The rendering and system sizes
        /// always mirror Screen.
        /// </summary>
        public void Activate() { }
        public void Activate(int width, int height, int refreshRate) { }
        public void SetRenderingResolution(int w, int h) { }
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier => "standin-device";
        public static string deviceName => "standin";
        public static string deviceModel => "standin";
        public static string operatingSystem => "Linux";
        /// <summary>
        /// Fixed values stand in for the device, except processorCount, which reads the real
        /// machine.
        /// </summary>
        public static int systemMemorySize => 8192;
        public static int graphicsMemorySize => 1024;
        public static int processorCount => Environment.ProcessorCount;
        public static string graphicsDeviceName => "none";
        public static bool supportsComputeShaders => false;
        /// <summary>
        /// Always true, whatever the format.
        /// </summary>
        public static bool SupportsRenderTextureFormat(RenderTextureFormat format) => true;
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
        public static int antiAliasing { get; set; }
        public static string[] names { get; } = { "Low", "Medium", "High" };
        static int level = 2;
        public static int GetQualityLevel() => level;
        /// <summary>
        /// Only the index is stored, with no range check. The other settings here, such as shadows,
        /// do not change with it, unlike in Unity, which applies the level's settings.
        /// </summary>
        public static void SetQualityLevel(int index) { level = index; }
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) { level = index; }
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
        public static float shadowDistance { get; set; } = 50;
        public static float lodBias { get; set; } = 1;
        public static int masterTextureLimit { get; set; }
        public static AnisotropicFiltering anisotropicFiltering { get; set; }
    }
    public enum ShadowQuality { Disable, HardOnly, All }
    public enum AnisotropicFiltering { Disable, Enable, ForceEnable }

    /// <summary>Layer numbers from one table: Unity's built-in layers, then the game's layers, numbered so that the literal masks
    /// and layer numbers in the game code mean what the code means by them:
    ///   0 Default, 1 TransparentFX, 2 Ignore Raycast, 4 Water, 5 UI (Unity's built-ins; projectiles sit on 2 and every weapon ray skips it)
    ///   8 Ground                  - the beam casts skip it (~4356 = not 2, 8, 12: Weapon.cs:510, SewerTurret.cs:571), so a wide beam fired
    ///                               at weapon height does not end on the floor; bullets and grenades still meet it
    ///   9 BuildingCollider        - the decoy's walk stops at it (8397312 = 9, 13, 23: HoloPlayer.cs:123)
    ///  10 AIPathfindingAgent      - enemies: every weapon ray hits it
    ///  11 PlayerCharacter         - every weapon ray hits it
    ///  12 Collectible             - pickups and planted mines (triggers): every weapon ray skips it (Projectile.cs:739/988, Weapon.cs:510/1824,
    ///                               LaserSight.cs:12/268, SewerTurret.cs:571)
    ///  13 AIPathfindingBlock      - decoy obstacle (HoloPlayer.cs:123)
    ///  14 PropSpacer              - placement spheres: the laser sights and the muzzle check skip it (LaserSight.cs:12/268, Weapon.cs:1824)
    ///  15 Gate                    - projectiles with ignoreGates skip it (Projectile.cs:991, 32768)
    ///  16 BuildingProp            - doors, arcs, props: every weapon ray hits it
    ///  17 RoofProp
    ///  18 Minimap                 - the minimap's road mesh (no name in the code): the minimap camera draws it in large mode only
    ///                               (4456448 = 18, 22: Minimap.cs:135)
    ///  19 InsideBuildingTeleporter - teleport triggers on building faces: the projectile sweep (Projectile.cs:739) and the laser sight
    ///                               (LaserSight.cs:268) pass them to reach the wall behind
    ///  20 AIPathfindingWalkable
    ///  21 InvisibleLevelGeometry
    ///  22 MinimapIcons            - the minimap camera's layer in small mode (4194304: Minimap.cs:109)
    ///  23 LevelCollider           - decoy obstacle (HoloPlayer.cs:123)
    ///  24 HoloMap
    ///  25 Debris                  - dropped parts: only the laser sight passes them (LaserSight.cs:268)
    /// Every other layer name the code uses goes by name (NameToLayer/GetMask), so only the numbers above are pinned.</summary>
    [Serializable]
    public struct LayerMask
    {
        internal static readonly string[] names = BuildNames();
        static string[] BuildNames()
        {
            var n = new string[32];
            n[0] = "Default"; n[1] = "TransparentFX"; n[2] = "Ignore Raycast"; n[4] = "Water"; n[5] = "UI";
            string[] user = { "Ground", "BuildingCollider", "AIPathfindingAgent", "PlayerCharacter", "Collectible", "AIPathfindingBlock", "PropSpacer", "Gate",
                "BuildingProp", "RoofProp", "Minimap", "InsideBuildingTeleporter", "AIPathfindingWalkable", "InvisibleLevelGeometry", "MinimapIcons", "LevelCollider",
                "HoloMap", "Debris" };
            for (int i = 0; i < user.Length; i++) n[8 + i] = user[i];
            return n;
        }
        int m_Mask;
        public int value { get => m_Mask; set => m_Mask = value; }
        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };
        public static int NameToLayer(string layerName) { int i = Array.IndexOf(names, layerName); return i; }
        public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? names[layer] ?? "" : "";
        public static int GetMask(params string[] layerNames) { int m = 0; foreach (var n in layerNames) { int l = NameToLayer(n); if (l >= 0) m |= 1 << l; } return m; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32, Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Percent = 37,
        Ampersand = 38, Quote = 39, LeftParen = 40, RightParen = 41, Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9, Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
        LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9, KeypadPeriod = 266, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15, Numlock = 300, CapsLock = 301, ScrollLock = 302,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308, RightCommand = 309, RightApple = 309, LeftCommand = 310, LeftApple = 310, LeftWindows = 311, RightWindows = 312,
        AltGr = 313, Help = 315, Print = 316, SysReq = 317, Break = 318, Menu = 319,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
        JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4, JoystickButton5, JoystickButton6, JoystickButton7, JoystickButton8, JoystickButton9,
        JoystickButton10, JoystickButton11, JoystickButton12, JoystickButton13, JoystickButton14, JoystickButton15, JoystickButton16, JoystickButton17, JoystickButton18, JoystickButton19,
        PrintScreen = 316
    }

    public static class Input
    {
        public static Vector3 mousePosition => StandIn.Keys.mousePosition;
        /// <summary>
        /// Always zero: no scroll input ever arrives.
        /// </summary>
        public static Vector2 mouseScrollDelta => Vector2.zero;
        public static bool mousePresent => true;
        public static bool anyKey => StandIn.Keys.AnyHeld();
        public static bool anyKeyDown => StandIn.Keys.AnyDown();
        /// <summary>
        /// Always empty, so typed text never arrives.
        /// </summary>
        public static string inputString => "";
        public static int touchCount => 0;
        public static bool GetKey(KeyCode key) => StandIn.Keys.Held(key);
        public static bool GetKeyDown(KeyCode key) => StandIn.Keys.Down(key);
        public static bool GetKeyUp(KeyCode key) => StandIn.Keys.Up(key);
        /// <summary>
        /// Names go through Keys.TryParse, so enum names such as "Space" and aliases such as "Esc"
        /// work. An unknown name gives false, whereas Unity throws an ArgumentException for a key
        /// name it does not know.
        /// </summary>
        public static bool GetKey(string name) => StandIn.Keys.TryParse(name, out var k) && GetKey(k);
        public static bool GetKeyDown(string name) => StandIn.Keys.TryParse(name, out var k) && GetKeyDown(k);
        public static bool GetKeyUp(string name) => StandIn.Keys.TryParse(name, out var k) && GetKeyUp(k);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
        /// <summary>
        /// Axes are always 0 and buttons always false, for any name. Unity instead throws for an
        /// axis or button that is not set up.
        /// </summary>
        public static float GetAxis(string axisName) => 0f;
        public static float GetAxisRaw(string axisName) => 0f;
        public static bool GetButton(string buttonName) => false;
        public static bool GetButtonDown(string buttonName) => false;
        public static bool GetButtonUp(string buttonName) => false;
        public static string[] GetJoystickNames() => new string[0];
        internal static void Reset() { StandIn.Keys.Reset(); }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawRay(Ray r) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Vector3 scale) { }
        public static void DrawWireMesh(Mesh mesh, Vector3 position, Quaternion rotation, Vector3 scale) { }
        public static void DrawIcon(Vector3 center, string name) { }
        public static void DrawIcon(Vector3 center, string name, bool allowScaling) { }
        public static void DrawFrustum(Vector3 center, float fov, float maxRange, float minRange, float aspect) { }
    }

    public class GUIContent { public string text; public Texture image; public string tooltip; public GUIContent() { } public GUIContent(string text) { this.text = text; } public static GUIContent none => new GUIContent(""); }
    public class GUIStyle { public int fontSize; public FontStyle fontStyle; public TextAnchor alignment; public GUIStyle() { } public GUIStyle(GUIStyle other) { } public GUIStyleState normal = new GUIStyleState(); public bool richText; public bool wordWrap; }
    public class GUIStyleState { public Color textColor; public Texture2D background; }
    public class GUISkin : ScriptableObject { public GUIStyle label = new GUIStyle(), box = new GUIStyle(), button = new GUIStyle(); }
    public static class GUI
    {
        public static Color color { get; set; } = Color.white;
        public static Color contentColor { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static int depth { get; set; }
        public static bool enabled { get; set; } = true;
        public static GUISkin skin { get; set; }
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static void Label(Rect position, string text) { }
        public static void Label(Rect position, string text, GUIStyle style) { }
        public static void Label(Rect position, GUIContent content) { }
        public static void Label(Rect position, GUIContent content, GUIStyle style) { }
        public static void Box(Rect position, string text) { }
        public static void Box(Rect position, string text, GUIStyle style) { }
        public static void Box(Rect position, GUIContent content) { }
        /// <summary>
        /// Nothing is drawn, and buttons always return false, so GUI click handlers never run.
        /// </summary>
        public static bool Button(Rect position, string text) => false;
        public static void DrawTexture(Rect position, Texture image) { }
        public static void BeginGroup(Rect position) { }
        public static void EndGroup() { }
    }
    public static class GUILayout
    {
        public static void Label(string text, params GUILayoutOption[] options) { }
        public static bool Button(string text, params GUILayoutOption[] options) => false;
        public static void BeginArea(Rect r) { }
        public static void EndArea() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
    }
    public class GUILayoutOption { }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public enum FogMode { Linear = 1, Exponential = 2, ExponentialSquared = 3 }
    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static Color fogColor { get; set; } = Color.gray;
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static float fogDensity { get; set; } = 0.01f;
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
        public static Color ambientLight { get; set; } = Color.gray;
        public static Color ambientSkyColor { get; set; } = Color.gray;
        public static Color ambientEquatorColor { get; set; } = Color.gray;
        public static Color ambientGroundColor { get; set; } = Color.gray;
        public static float ambientIntensity { get; set; } = 1f;
        public static UnityEngine.Rendering.AmbientMode ambientMode { get; set; }
        public static Material skybox { get; set; }
        public static Light sun { get; set; }
    }
}

namespace UnityEngine.StandIn
{
    /// <summary>The stand-in keyboard and mouse buttons. Press(key) holds a key for one frame: down that frame, up the next.
    /// UnityEngine.Input and the Rewired keyboard/mouse read from here.</summary>
    public static class Keys
    {
        class State { public int downFrame = -10, upFrame = -10, releaseFrame = int.MaxValue; }
        static readonly Dictionary<KeyCode, State> states = new Dictionary<KeyCode, State>();
        public static Vector3 mousePosition { get; set; } = new Vector3(960, 540, 0);
        static int Frame => Time.frameCount;
        static readonly Dictionary<string, KeyCode> aliases = new Dictionary<string, KeyCode>(StringComparer.OrdinalIgnoreCase)
        {
            { "Enter", KeyCode.Return }, { "Esc", KeyCode.Escape }, { "Up", KeyCode.UpArrow }, { "Down", KeyCode.DownArrow }, { "Left", KeyCode.LeftArrow }, { "Right", KeyCode.RightArrow },
            { "0", KeyCode.Alpha0 }, { "1", KeyCode.Alpha1 }, { "2", KeyCode.Alpha2 }, { "3", KeyCode.Alpha3 }, { "4", KeyCode.Alpha4 }, { "5", KeyCode.Alpha5 }, { "6", KeyCode.Alpha6 }, { "7", KeyCode.Alpha7 }, { "8", KeyCode.Alpha8 }, { "9", KeyCode.Alpha9 },
            { "Shift", KeyCode.LeftShift }, { "Ctrl", KeyCode.LeftControl }, { "Control", KeyCode.LeftControl }, { "Alt", KeyCode.LeftAlt }, { "LeftMouse", KeyCode.Mouse0 }, { "RightMouse", KeyCode.Mouse1 },
        };
        public static bool TryParse(string name, out KeyCode key)
        {
            key = KeyCode.None;
            if (string.IsNullOrWhiteSpace(name)) return false;
            name = name.Trim();
            if (aliases.TryGetValue(name, out key)) return true;
            if (Enum.TryParse(name, true, out key) && !int.TryParse(name, out _)) return true;
            if (name.Length == 1 && char.IsLetter(name[0])) { key = KeyCode.A + (char.ToLowerInvariant(name[0]) - 'a'); return true; }
            return false;
        }
        /// <summary>Holds the named key for one frame: the next frame to run (down in it, up in the one after).</summary>
        public static void Press(string keyName) { if (TryParse(keyName, out var k)) Press(k); else Debug.LogWarning("Keys.Press: unknown key '" + keyName + "'"); }
        public static void Press(KeyCode key) => Hold(key, 1);
        /// <summary>Holds a key for the given number of frames.</summary>
        public static void Hold(KeyCode key, int frames)
        {
            int start = Frame + 1;
            states[key] = new State { downFrame = start, releaseFrame = start + Math.Max(1, frames), upFrame = start + Math.Max(1, frames) };
        }
        public static void Hold(string keyName, int frames) { if (TryParse(keyName, out var k)) Hold(k, frames); }
        public static bool Held(KeyCode key) => HeldAt(key, Frame);
        /// <summary>Whether the key is held at the given frame (the Rewired stand-in reads past frames for Down/Up).</summary>
        public static bool HeldAt(KeyCode key, int frame) => states.TryGetValue(key, out var s) && frame >= s.downFrame && frame < s.releaseFrame;
        public static bool Down(KeyCode key) => states.TryGetValue(key, out var s) && Frame == s.downFrame;
        public static bool Up(KeyCode key) => states.TryGetValue(key, out var s) && Frame == s.upFrame;
        /// <summary>Latest frame (up to the current one) at which one of the keys went down (-1: none); changes also count releases.</summary>
        public static int LastDownFrame(Func<KeyCode, bool> which, bool changes = false)
        {
            int f = Frame, best = -1;
            foreach (var kv in states)
            {
                if (!which(kv.Key)) continue;
                if (kv.Value.downFrame <= f && kv.Value.downFrame > best) best = kv.Value.downFrame;
                if (changes && kv.Value.releaseFrame <= f && kv.Value.releaseFrame > best) best = kv.Value.releaseFrame;
            }
            return best;
        }
        public static bool AnyHeld() => states.Keys.Any(Held);
        public static bool AnyDown() => states.Keys.Any(Down);
        public static IEnumerable<KeyCode> HeldKeys() => states.Keys.Where(Held).ToList();
        public static IEnumerable<KeyCode> DownKeys() => states.Keys.Where(Down).ToList();
        internal static void Reset() { states.Clear(); mousePosition = new Vector3(960, 540, 0); }
    }
}
