/*
 * Keeps the chosen fullscreen and windowed resolutions, builds the list of sizes offered for the
 * current mode, and applies mode, monitor and resolution changes. It uses user32 calls to read
 * monitor bounds and to move the game window. Initialize creates the component, then defers
 * reading the stored Settings strings to Core.CallAfterInit and fills the list. SetResolution runs
 * a coroutine that writes both selections back to Settings, switches mode through Unity, waits a
 * frame, centres a windowed game on its monitor, refreshes the list and calls back. The monitor
 * choice persists in PlayerPrefs through Preferences, and monitor bounds are cached in displays.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rewired;
using Rewired.Integration.UnityUI;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.UI;

public class ScreenManager : MonoBehaviour
{
    private static ScreenManager instance_;
    /// <summary>
    /// The first read calls Initialize(null), which creates the manager, so later reads return that
    /// same component. Calling Initialize again adds another component and replaces the cached one.
    /// </summary>
    public static ScreenManager instance
    {
        get
        {
            if (null == instance_)
                Initialize(null);
            return instance_;
        }
    }

    /// <summary>
    /// This class sets only width and height here, except when Initialize copies
    /// Screen.currentResolution.
    /// </summary>
    public Resolution selectedFullscreenResolution;
    public Resolution selectedWindowedResolution;

    /// <summary>
    /// Rebuilt by FillResolutions. selectedResolutionIndex points at the entry equal to the current
    /// screen size, or is 0 when none matches, including when the list is empty.
    /// </summary>
    public List<Resolution> resolutions;
    public int     selectedResolutionIndex;

    /// <summary>
    /// Must stay in ascending order, because maxWindowedResolution scans from the end for the
    /// largest width that fits.
    /// </summary>
    private static int[] horizontalResolutions = new int[] {800, 1024, 1280, 1400, 1600, 1680, 1920, 2048, 2560, 3840};

    /// <summary>
    /// With no GameObject given, a new one named ScreenManager is made and kept across scene loads.
    /// A passed-in object's lifetime is left to its owner.
    /// </summary>
    public static void Initialize(GameObject gameObject = null)
    {
        if (null == gameObject)
        {
            gameObject = new GameObject("ScreenManager");
            DontDestroyOnLoad(gameObject);
        }

        instance_                           = gameObject.AddComponent<ScreenManager>();
        // Only Fullscreen or Windowed is chosen here; WindowedBorderless is set only by
        // SetResolutionCoroutine.
        ScreenManager.windowMode            = Screen.fullScreen ? WindowMode.Fullscreen : WindowMode.Windowed;

        // The callback reaches the component through instance, which is already set above, so it
        // does not create a second manager.
        Core.CallAfterInit(() => {
            // In fullscreen the live mode gives the fullscreen choice and the windowed choice
            // comes from Settings. In a window it is the other way round, and the windowed choice
            // is the live window size.
            if (Screen.fullScreen)
            {
                instance.selectedFullscreenResolution   = Screen.currentResolution;

                // An empty stored value falls back to the largest preset window that fits the
                // monitor.
                if (string.IsNullOrEmpty(Settings.current.windowedResolution))
                    instance.selectedWindowedResolution = maxWindowedResolution;
                else
                {
                    // Stored strings use the width x height form written by
                    // SetResolutionCoroutine, so "1280x720" gives 1280 by 720. A string with no
                    // 'x' or with non-digits throws from the index or from int.Parse.
                    var wr                                  = Settings.current.windowedResolution.Split('x');
                    instance.selectedWindowedResolution     = new Resolution {width=int.Parse(wr[0]), height=int.Parse(wr[1])};
                }
            }
            else
            {
                // An empty stored value falls back to the selected monitor's desktop size.
                if (string.IsNullOrEmpty(Settings.current.fullscreenResolution))
                    instance.selectedFullscreenResolution   = nativeResolution;
                else
                {
                    var fr                                  = Settings.current.fullscreenResolution.Split('x');
                    instance.selectedFullscreenResolution   = new Resolution {width=int.Parse(fr[0]), height=int.Parse(fr[1])};
                }
                instance.selectedWindowedResolution     = new Resolution {width = UnityEngine.Screen.width, height = UnityEngine.Screen.height};
            }
            // Runs last so the offered list matches the mode just read.
            instance.FillResolutions();
        });
    }

    /// <summary>
    /// The stored preference is capped at the last Unity display index: stored 2 with two displays
    /// gives 1. The setter stores the value as given; SetResolutionCoroutine clamps it before
    /// setting.
    /// </summary>
    public static int monitorIndex
    {
        get
        {
            return Mathf.Min(Preferences.selectMonitor, UnityEngine.Display.displays.Length - 1);
        }
        set
        {
            Preferences.selectMonitor = value;
        }
    }
    /// <summary>
    /// Written by Initialize and SetResolutionCoroutine.
    /// </summary>
    public static WindowMode windowMode { get; private set; }
    
    /// <summary>
    /// The desktop size of the selected monitor. When Unity reports no displays, the current screen
    /// size is used instead.
    /// </summary>
    public static Resolution nativeResolution
    {
        get
        {
            if (UnityEngine.Display.displays.Length == 0)
                return new Resolution { width = UnityEngine.Screen.width , height = UnityEngine.Screen.height };

            return new Resolution { width = UnityEngine.Display.displays[monitorIndex].systemWidth
                                  , height = UnityEngine.Display.displays[monitorIndex].systemHeight
                                  };
        }
    }

    /// <summary>
    /// Returns the largest preset width below 90% of native width, with the height taken from the
    /// native aspect ratio. For native 1920x1080 the cut-off is 1728, so 1920 fails, 1680 passes
    /// and the result is 1680x945. The loop stops before index 0, so 800 is reached only through
    /// the fallback below, which is also used when nothing fits.
    /// </summary>
    public static Resolution maxWindowedResolution
    {
        get
        {
            var nativeResolution    = ScreenManager.nativeResolution;
            var targetAspectRatio   = (float)nativeResolution.width / nativeResolution.height;

            for (int i = ScreenManager.horizontalResolutions.Length - 1; i > 0; i--)
            {
                if (ScreenManager.horizontalResolutions[i] < nativeResolution.width * 0.90f)
                {
                    return new Resolution   { width  = ScreenManager.horizontalResolutions[i]
                                            , height = Mathf.RoundToInt(ScreenManager.horizontalResolutions[i] / targetAspectRatio)
                                            };
                }   
            }

            return new Resolution   { width  = ScreenManager.horizontalResolutions[0]
                                    , height = Mathf.RoundToInt(ScreenManager.horizontalResolutions[0] / targetAspectRatio)
                                    };
        }
    }
    void Update()
    {
    }

    /// <summary>
    /// Runs as a coroutine, so the switch completes a frame later and callback runs only then.
    /// </summary>
    public void SetResolution(int monitor, int w, int h, WindowMode mode, int refreshRate, Action callback)
    {
        StartCoroutine(SetResolutionCoroutine(monitor, w, h, mode, refreshRate, callback));
    }
    /// <summary>
    /// w and h go into the selection for the mode active before the switch, not the requested one;
    /// from borderless, neither selection changes.
    /// </summary>
    private IEnumerator SetResolutionCoroutine(int monitor, int w, int h, WindowMode mode, int preferredRefreshRate, Action callback)
    {
        if (ScreenManager.windowMode == WindowMode.Fullscreen)
            selectedFullscreenResolution    = new Resolution { width = w, height = h };
        else if (ScreenManager.windowMode == WindowMode.Windowed)
            selectedWindowedResolution      = new Resolution { width = w, height = h };

        // Both selections are saved in the form that Initialize parses back.
        Settings.current.fullscreenResolution   = selectedFullscreenResolution.width + "x" + selectedFullscreenResolution.height;
        Settings.current.windowedResolution     = selectedWindowedResolution.width   + "x" + selectedWindowedResolution.height;

        // Keeps the index within Unity's display list before it is persisted.
        monitor         = Mathf.Clamp(monitor, 0, UnityEngine.Display.displays.Length - 1);
        monitorIndex    = monitor;
        windowMode      = mode;

        // Windowed uses the windowed selection, Fullscreen the fullscreen selection, and
        // borderless the native size of the monitor just chosen.
        Resolution res = selectedWindowedResolution;
        if (mode == WindowMode.Fullscreen)
            res         = selectedFullscreenResolution;
        else if (mode == WindowMode.WindowedBorderless)
            res         = nativeResolution;

        bool fullScreen             = (mode == WindowMode.Fullscreen);

        // On several monitors, a non-windowed switch first moves the active window over the target
        // monitor's bounds, so the mode change lands there. displays comes from user32 while
        // monitorIndex is clamped to Unity's list.
        try {
            var display             = ScreenManager.displays[monitorIndex];
            if (mode != WindowMode.Windowed && ScreenManager.displays.Count > 1)
                ScreenManager.WindowsAPI.MoveWindow(display.left, display.top, display.width, display.height, false);
            if (mode == WindowMode.WindowedBorderless)
                UnityEngine.Screen.SetResolution(res.width, res.height, FullScreenMode.FullScreenWindow, preferredRefreshRate);
            else
                UnityEngine.Screen.SetResolution(res.width, res.height, fullScreen, preferredRefreshRate);
        } catch {
            if (mode == WindowMode.WindowedBorderless)
                UnityEngine.Screen.SetResolution(res.width, res.height, FullScreenMode.FullScreenWindow, preferredRefreshRate);
            else
                UnityEngine.Screen.SetResolution(res.width, res.height, fullScreen, preferredRefreshRate);
        }

        
        // Unity applies a resolution change at the end of the frame, so the window rectangle is
        // read only after one frame.
        yield return null;

        // Centres the window on the chosen monitor. For a monitor at left 1920, 1920 wide, and a
        // window 1280 wide, x = 1920 + 960 − 640 = 2240. Any error leaves the window where it is.
        if (mode == WindowMode.Windowed && ScreenManager.displays.Count > 1)
        {
            try {
                var display = ScreenManager.displays[monitorIndex];
                var rect    = ScreenManager.WindowsAPI.GetWindowRect();
                ScreenManager.WindowsAPI.MoveWindow((int)(display.left + display.width * 0.5f - rect.width * 0.5f), (int)(display.top + display.height * 0.5f - rect.height * 0.5f), rect.width, rect.height, false);
            } catch {
            }
        }

        // Refreshed after the switch, so the list and index reflect the new mode before callback
        // sees them.
        FillResolutions();
        if (callback != null)
            callback();
    }

    /// <summary>
    /// Replaces resolutions with the sizes offered for the current mode and picks the index of the
    /// current size.
    /// </summary>
    public void FillResolutions()
    {
        resolutions         = new List<Resolution>();
        if (Screen.fullScreen)
        {
            for (var i = 0; i < Screen.resolutions.Length; i++)
            {
                // Only sizes whose aspect ratio is approximately 16:9 or 16:10 are kept.
                // Mathf.Approximately's tolerance is tight, so 1366x768 (about 1.7786 against
                // 1.7778) is dropped.
                var res         = (float)Screen.resolutions[i].width / (float)Screen.resolutions[i].height;
                bool add        = Mathf.Approximately(res, 16.0f/9.0f) || Mathf.Approximately(res, 16.0f/10.0f);

                if (add)
                {
                    bool exists     = false;
                    // Skips sizes already listed, for example the same size at another refresh
                    // rate, keeping the first one found.
                    for (int j = 0; j < resolutions.Count; j++)
                    {
                        if (resolutions[j].width == Screen.resolutions[i].width && resolutions[j].height == Screen.resolutions[i].height)
                        {
                            exists = true;
                            break;
                        }
                    }
                    if (!exists)
                        resolutions.Add(Screen.resolutions[i]);
                }
            }
        
            selectedResolutionIndex = 0;
            for (int i = 0; i < resolutions.Count; i++)
            {
                if (resolutions[i].width == Screen.width && resolutions[i].height == Screen.height)
                {
                    selectedResolutionIndex = i;
                    break;
                }
            }
        }
        else
        {
            // Offers a 16:9 and a 16:10 height for each preset width below 90% of native, each
            // only if its height is below 90% of native. For native 1920x1080: 1680 gives 945
            // (under 972, kept) and 1050 (dropped), and 1600 gives 900 (kept) and 1000 (dropped).
            foreach (int w in ScreenManager.horizontalResolutions)
            {
                if (w < nativeResolution.width * 0.90f)
                {
                    var resolution      = new Resolution { width = w, height = Mathf.RoundToInt(w / (16.0f/9.0f)) };
                    
                    if (resolution.height < nativeResolution.height * 0.9f)
                        resolutions.Add(resolution);

                    resolution          = new Resolution { width = w, height = Mathf.RoundToInt(w / (16.0f/10.0f)) };

                    if (resolution.height < nativeResolution.height * 0.9f)
                        resolutions.Add(resolution);
                }   
            }

            selectedResolutionIndex     = 0;
            for (int i = 0; i < resolutions.Count; i++)
            {
                if (resolutions[i].width == Screen.width && resolutions[i].height == Screen.height)
                {
                    selectedResolutionIndex = i;
                    break;
                }
            }
        }

        
    }

#region HELPER_CLASSES

    /// <summary>
    /// Wraps PlayerPrefs under fixed keys. A missing key reads as 0, so selectMonitor defaults to
    /// the first monitor and useNativeResolution to false.
    /// </summary>
    public static class Preferences
    {
        public static FullScreenMode fullscreenMode
        {
            get { return ((FullScreenMode)PlayerPrefs.GetInt(FULLSCREENMODE)); }
            set { PlayerPrefs.SetInt(FULLSCREENMODE, (int)value); }
        }
        public static bool useNativeResolution
        {
            get { return PlayerPrefs.GetInt(USENATIVERESOLUTION) != 0; }
            set { PlayerPrefs.SetInt(USENATIVERESOLUTION, value ? 1 : 0); }
        }
        public static int resolutionWidth
        {
            get { return PlayerPrefs.GetInt(RESOLUTIONWIDTH); }
            set { PlayerPrefs.SetInt(RESOLUTIONWIDTH, value); }
        }
        public static int resolutionHeight
        {
            get { return PlayerPrefs.GetInt(RESOLUTIONHEIGHT); }
            set { PlayerPrefs.SetInt(RESOLUTIONHEIGHT, value); }
        }
        public static int selectMonitor
        {
            get { return PlayerPrefs.GetInt(SELECTMONITOR); }
            set { PlayerPrefs.SetInt(SELECTMONITOR, value); }
        }

        private const string    FULLSCREENMODE      = "Screenmanager Fullscreen mode";
        private const string    USENATIVERESOLUTION = "Screenmanager Resolution Use Native";
        private const string    RESOLUTIONWIDTH     = "Screenmanager Resolution Width";
        private const string    RESOLUTIONHEIGHT    = "Screenmanager Resolution Height";
        private const string    SELECTMONITOR       = "UnitySelectMonitor";

    }

    /// <summary>
    /// Monitor bounds in desktop coordinates, with width and height taken from the rectangle edges.
    /// isPrimary is true when the monitor flags equal 1, the primary-monitor flag.
    /// </summary>
    public struct DisplayInfo
    {
        public int  left;
        public int  top;
        public int  width;
        public int  height;
        public bool isPrimary;
    }
    private static List<DisplayInfo> displays_;
    /// <summary>
    /// Filled on first read and then reused until UpdateDisplayData is called again, so monitors
    /// attached later are not seen before that.
    /// </summary>
    public static List<DisplayInfo> displays
    {
        get
        {
            if (null == displays_)
                UpdateDisplayData();
            return displays_;
        }
    }

    /// <summary>
    /// Reuses and clears the list, then fills it in the order user32 enumerates the monitors. With
    /// a null device context and no clip rectangle, EnumDisplayMonitors visits every monitor.
    /// </summary>
    public static void UpdateDisplayData()
    {
        if (null == displays_)
            displays_ = new List<DisplayInfo>(2);
        displays_.Clear();

        ScreenManager.WindowsAPI.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero,
            delegate(IntPtr hMonitor, IntPtr hdcMonitor, ref ScreenManager.WindowsAPI.Rect lprcMonitor, IntPtr dwDat)
            {
                var mi          = ScreenManager.WindowsAPI.MonitorInfo.New();
                // A monitor whose info cannot be read is skipped. Returning true asks Windows to
                // continue to the next monitor.
                if (ScreenManager.WindowsAPI.GetMonitorInfo(hMonitor, ref mi))
                    displays_.Add(new DisplayInfo { left = mi.monitor.left, top = mi.monitor.top, width = mi.monitor.right - mi.monitor.left, height = mi.monitor.bottom - mi.monitor.top, isPrimary = mi.flags == 1 });

                return true;
            }, IntPtr.Zero);
    }

    /// <summary>
    /// P/Invoke wrappers over user32. The window helpers act on GetActiveWindow, which is the
    /// calling thread's active window.
    /// </summary>
    public static class WindowsAPI
    {
        [DllImport("user32.dll")]
        public static extern bool EnumDisplayMonitors(IntPtr hdc, IntPtr lprcClip, MonitorEnumDelegate lpfnEnum, IntPtr dwData);

        public delegate bool MonitorEnumDelegate(IntPtr hMonitor, IntPtr hdcMonitor, ref Rect lprcMonitor, IntPtr dwData);

        /// <summary>
        /// The field order matches the Win32 RECT layout of left, top, right and bottom edges.
        /// </summary>
        public struct Rect
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        [DllImport("user32.dll")]
        public static extern bool GetMonitorInfo(IntPtr hMonitor, ref MonitorInfo lpmi);

        [DllImport("user32.dll")]
        static extern IntPtr GetActiveWindow();

        /// <summary>
        /// The sequential layout matches MONITORINFO: size, monitor rectangle, work area and flags.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct MonitorInfo
        {
            public int  size;
            public Rect monitor;
            public Rect workArea;
            public uint flags;

            /// <summary>
            /// GetMonitorInfo requires the size field to hold the struct's byte size, which is why
            /// instances come from this helper.
            /// </summary>
            public static MonitorInfo New() { var mi = new MonitorInfo(); mi.size = Marshal.SizeOf(mi); return mi; }
        }

        [DllImport("user32.dll")]
        static extern void MoveWindow(IntPtr hwnd, int X, int Y, int nWidth, int nHeight, bool bRepaint);

        [DllImport("user32.dll")]
        static extern bool GetWindowRect(IntPtr hWnd, ref Rect rect);

        /// <summary>
        /// x and y are screen coordinates of the window's top-left corner.
        /// </summary>
        public static void MoveWindow(int x, int y, int width, int height, bool repaint)
        {
            var hwnd    = GetActiveWindow();
            MoveWindow(hwnd, x, y, width, height, repaint);
        }

        /// <summary>
        /// Converts edges to position and size. On failure it returns an all-zero RectInt, so the
        /// centring step would then treat the window as 0 by 0.
        /// </summary>
        public static RectInt GetWindowRect()
        {
            var hwnd    = GetActiveWindow();
            Rect rect   = new Rect();

            if (GetWindowRect(hwnd, ref rect))
                return new RectInt(rect.left, rect.top, rect.right - rect.left, rect.bottom - rect.top);

            return new RectInt();
        }
    }
#endregion
}

/// <summary>
/// A width and height pair whose ToString gives the same "1280x720" form that Settings stores. A
/// height of 0 makes aspectRatio infinite, or NaN when width is also 0.
/// </summary>
public struct ResolutionItem
{
    public float    aspectRatio { get { return (float)width / (float)height; } }

    public int width;
    public int height;

    public ResolutionItem(int w, int h)
    {
        width   = w;
        height  = h;
    }

    public ResolutionItem(Resolution resolution)
    {
        width   = resolution.width;
        height  = resolution.height;
    }

    public override string ToString()
    {
        return width + "x" + height;
    }
}
