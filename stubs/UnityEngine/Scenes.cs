// Stands in for UnityEngine.SceneManagement (SceneManager, Scene, LoadSceneMode): the scene table comes from UnityEngine.StandIn.Runtime.RegisterScene.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.StandIn;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }
    public enum UnloadSceneOptions { None = 0, UnloadAllEmbeddedSceneObjects = 1 }
    public struct LoadSceneParameters { public LoadSceneMode loadSceneMode; public LoadSceneParameters(LoadSceneMode mode) { loadSceneMode = mode; } }

    internal sealed class SceneData
    {
        public string name; public int buildIndex = -1; public int handle; public bool isLoaded;
        public readonly List<Transform> roots = new List<Transform>();
    }

    public struct Scene : IEquatable<Scene>
    {
        readonly int m_Handle;
        internal Scene(SceneData d) { m_Handle = d?.handle ?? 0; }
        internal SceneData data => SceneManager.ByHandle(m_Handle);
        public int handle => m_Handle;
        public string name => data?.name;
        public string path => data == null ? null : "Assets/Scenes/" + data.name + ".unity";
        public int buildIndex => data?.buildIndex ?? -1;
        public bool isLoaded => data != null && data.isLoaded;
        public bool isDirty => false;
        public int rootCount => data == null ? 0 : data.roots.Count(t => !t.destroyed);
        public bool IsValid() => data != null;
        public GameObject[] GetRootGameObjects() => data == null ? new GameObject[0] : data.roots.Where(t => !t.destroyed).Select(t => t.gameObject).ToArray();
        public void GetRootGameObjects(List<GameObject> rootGameObjects) { rootGameObjects.Clear(); rootGameObjects.AddRange(GetRootGameObjects()); }
        public static bool operator ==(Scene a, Scene b) => a.m_Handle == b.m_Handle;
        public static bool operator !=(Scene a, Scene b) => a.m_Handle != b.m_Handle;
        public bool Equals(Scene o) => m_Handle == o.m_Handle;
        public override bool Equals(object o) => o is Scene s && Equals(s);
        public override int GetHashCode() => m_Handle;
    }

    public static class SceneManager
    {
        class Entry { public string name; public int index; public Action build; }
        class Request { public Entry entry; public LoadSceneMode mode; public AsyncOperation op; public int readyFrame; public SceneData unload; }
        static readonly List<Entry> table = new List<Entry>();
        static readonly Dictionary<int, SceneData> all = new Dictionary<int, SceneData>();
        static readonly List<SceneData> loaded = new List<SceneData>();
        static readonly List<Request> requests = new List<Request>();
        static SceneData active, dontDestroy, building;
        static int nextHandle = 1;
        internal static float s_LevelLoadTime;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        public static int sceneCount => loaded.Count;
        public static int sceneCountInBuildSettings => table.Count;
        public static Scene GetActiveScene() => new Scene(ActiveOrDefault());
        public static bool SetActiveScene(Scene scene)
        {
            var d = scene.data; if (d == null || !d.isLoaded || d == dontDestroy) return false;
            var old = active; active = d;
            if (old != d) activeSceneChanged?.Invoke(new Scene(old), scene);
            return true;
        }
        public static Scene GetSceneAt(int index) => new Scene(loaded[index]);
        public static Scene GetSceneByName(string name) => new Scene(loaded.FirstOrDefault(s => s.name == name || s.name == System.IO.Path.GetFileNameWithoutExtension(name ?? "")));
        public static Scene GetSceneByBuildIndex(int index) => new Scene(loaded.FirstOrDefault(s => s.buildIndex == index));
        public static Scene GetSceneByPath(string path) => GetSceneByName(System.IO.Path.GetFileNameWithoutExtension(path ?? ""));
        public static Scene CreateScene(string name) { var d = NewScene(name, -1); d.isLoaded = true; loaded.Add(d); return new Scene(d); }
        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            var d = scene.data; if (go == null || d == null || go.transform.parent != null) return;
            RemoveRoot(go); go.sceneData = d; AddRoot(go);
        }

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => Queue(Lookup(sceneName), mode, false);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => Queue(Lookup(sceneBuildIndex), mode, false);
        public static Scene LoadScene(string sceneName, LoadSceneParameters p) { Queue(Lookup(sceneName), p.loadSceneMode, false); return default; }
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Queue(Lookup(sceneName), mode, true);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) => Queue(Lookup(sceneBuildIndex), mode, true);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneParameters p) => Queue(Lookup(sceneName), p.loadSceneMode, true);
        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));
        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) => UnloadSceneAsync(GetSceneByBuildIndex(sceneBuildIndex));
        public static AsyncOperation UnloadSceneAsync(Scene scene, UnloadSceneOptions options) => UnloadSceneAsync(scene);
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            var d = scene.data;
            if (d == null || !d.isLoaded || d == dontDestroy) { Debug.LogError("Scene to unload is invalid"); return null; }
            var op = new AsyncOperation();
            requests.Add(new Request { unload = d, op = op, readyFrame = Time.frameCount + 1 });
            return op;
        }
        public static bool UnloadScene(string sceneName) { var s = GetSceneByName(sceneName); if (!s.IsValid()) return false; Unload(s.data); return true; }
        public static bool UnloadScene(Scene scene) { if (!scene.IsValid()) return false; Unload(scene.data); return true; }

        static Entry Lookup(string name)
        {
            var n = System.IO.Path.GetFileNameWithoutExtension(name ?? "");
            var e = table.FirstOrDefault(t => t.name == n);
            if (e == null) Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
            return e;
        }
        static Entry Lookup(int index)
        {
            var e = index >= 0 && index < table.Count ? table[index] : null;
            if (e == null) Debug.LogError("Cannot load scene: Invalid scene with build index " + index);
            return e;
        }
        static AsyncOperation Queue(Entry e, LoadSceneMode mode, bool async)
        {
            if (e == null) return null;
            var op = new AsyncOperation { m_Progress = 0f };
            requests.Add(new Request { entry = e, mode = mode, op = op, readyFrame = Time.frameCount + (async ? 1 : 0) });
            return async ? op : null;
        }

        internal static void Register(string name, Action build)
        {
            var e = table.FirstOrDefault(t => t.name == name);
            if (e != null) { e.build = build; return; }
            table.Add(new Entry { name = name, index = table.Count, build = build });
        }

        /// <summary>Runs at the end of each frame: due loads and unloads happen here.</summary>
        internal static void EndOfFrame()
        {
            foreach (var r in requests.ToList())
            {
                if (Time.frameCount < r.readyFrame) continue;
                if (r.unload != null) { requests.Remove(r); Unload(r.unload); r.op.Complete(); continue; }
                if (!r.op.allowSceneActivation) { r.op.m_Progress = 0.9f; continue; }
                // loads run in request order; a later one waits while an earlier one is held back
                if (requests.IndexOf(r) != requests.FindIndex(x => x.unload == null)) continue;
                requests.Remove(r);
                Load(r.entry, r.mode);
                r.op.Complete();
            }
        }

        static void Load(Entry e, LoadSceneMode mode)
        {
            var old = active;
            if (mode == LoadSceneMode.Single)
            {
                foreach (var s in loaded.ToList()) Unload(s);
                active = null;
            }
            var d = NewScene(e.name, e.index);
            loaded.Add(d);
            if (mode == LoadSceneMode.Single || active == null) active = d;
            building = d; Engine.suspend++;
            try { e.build?.Invoke(); }
            catch (Exception ex) { Debug.LogException(ex); }
            finally { Engine.suspend--; building = null; }
            var roots = d.roots.Where(t => !t.destroyed).Select(t => t.gameObject).ToList();
            foreach (var g in roots) Serial.FillTree(g);
            d.isLoaded = true;
            foreach (var g in roots) if (!g.destroyed) Engine.RefreshActivation(g);
            s_LevelLoadTime = Time.s_Time;
            sceneLoaded?.Invoke(new Scene(d), mode);
            if (active != old) activeSceneChanged?.Invoke(new Scene(old), new Scene(active));
        }
        static void Unload(SceneData s)
        {
            foreach (var t in s.roots.ToList()) if (!t.destroyed) Engine.DestroyNow(t.gameObject);
            s.roots.Clear();
            s.isLoaded = false;
            loaded.Remove(s);
            if (active == s) active = loaded.FirstOrDefault();
            sceneUnloaded?.Invoke(new Scene(s));
        }
        static SceneData NewScene(string name, int index) { var d = new SceneData { name = name, buildIndex = index, handle = nextHandle++ }; all[d.handle] = d; return d; }
        static SceneData ActiveOrDefault()
        {
            if (active == null) { active = NewScene("Untitled", -1); active.isLoaded = true; loaded.Add(active); }
            return active;
        }

        internal static SceneData ByHandle(int h) => h != 0 && all.TryGetValue(h, out var d) ? d : null;
        internal static SceneData CreationScene() => building ?? ActiveOrDefault();
        internal static void AddRoot(GameObject go) { var d = go.sceneData; if (d != null && !d.roots.Contains(go.transform)) d.roots.Add(go.transform); }
        internal static void RemoveRoot(GameObject go) { go.sceneData?.roots.Remove(go.transform); }
        internal static void ReplaceRoot(Transform old, Transform now) { var d = old.gameObject.sceneData; if (d == null) return; int i = d.roots.IndexOf(old); if (i >= 0) d.roots[i] = now; }
        internal static int RootIndex(GameObject go) => go.sceneData?.roots.IndexOf(go.transform) ?? 0;
        internal static List<Transform> RootList(GameObject go) => go.sceneData?.roots;
        internal static void MoveToDontDestroy(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            if (go.transform.parent != null) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects."); return; }
            if (go.isAsset) return;
            if (dontDestroy == null) { dontDestroy = NewScene("DontDestroyOnLoad", -1); dontDestroy.isLoaded = true; }
            RemoveRoot(go); go.sceneData = dontDestroy; go.dontDestroy = true; AddRoot(go);
        }
        internal static void Reset()
        {
            loaded.Clear(); all.Clear(); requests.Clear(); active = dontDestroy = building = null; s_LevelLoadTime = 0;
            sceneLoaded = null; sceneUnloaded = null; activeSceneChanged = null;
        }
    }

    public static class SceneUtility
    {
        public static int GetBuildIndexByScenePath(string scenePath) => SceneManager.GetSceneByPath(scenePath).buildIndex;
    }
}
