// Stands in for Unity's player loop: object registry, activation callbacks, Destroy, Start/Update/LateUpdate/FixedUpdate,
// coroutines and their yield instructions, Invoke, Time; plus the hooks the start and the tests drive it with (UnityEngine.StandIn.Runtime).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Simulates Unity's player loop in fixed 1/60-second frames. Engine keeps lists of every
    /// GameObject, MonoBehaviour and ScriptableObject, and calls Awake, OnEnable, OnDisable and
    /// OnDestroy through reflection as activation changes. Frame runs, in order: frame-start hooks,
    /// deferred actions, Start, fixed steps with physics, Update, ticking components, Invoke calls,
    /// coroutines, LateUpdate, end-of-frame coroutines, queued destroys, scene loads and visibility
    /// messages. Each coroutine keeps a stack of nested enumerators and resumes according to the
    /// yield instruction it waits on and the current phase. Only Frame advances Time, and Runtime
    /// exposes the hooks that drive and reset this shared static state.
    /// </summary>
    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { internal float m_Seconds; public WaitForSeconds(float seconds) { m_Seconds = seconds; } }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner; internal IEnumerator root; internal string methodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingOn; internal float resumeTime; internal bool done;
        internal int lastStepFrame = -1, lastStepFixed = -1;
    }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
    public sealed class WaitUntil : CustomYieldInstruction { readonly Func<bool> m_Predicate; public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; } public override bool keepWaiting => !m_Predicate(); }
    public sealed class WaitWhile : CustomYieldInstruction { readonly Func<bool> m_Predicate; public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; } public override bool keepWaiting => m_Predicate(); }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_WaitUntil = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (m_WaitUntil < 0f) m_WaitUntil = Time.realtimeSinceStartup + waitTime;
                bool wait = Time.realtimeSinceStartup < m_WaitUntil;
                if (!wait) m_WaitUntil = -1f;
                return wait;
            }
        }
        public override void Reset() { m_WaitUntil = -1f; }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal bool m_Done; internal float m_Progress; internal bool m_Allow = true;
        internal Action onAllow;
        public bool isDone => m_Done;
        public float progress => m_Done ? 1f : m_Progress;
        public int priority { get; set; }
        public bool allowSceneActivation { get => m_Allow; set { m_Allow = value; } }
        public event Action<AsyncOperation> completed { add { if (m_Done) value(this); else m_Completed += value; } remove { m_Completed -= value; } }
        Action<AsyncOperation> m_Completed;
        internal void Complete() { if (m_Done) return; m_Done = true; m_Progress = 1f; var c = m_Completed; m_Completed = null; c?.Invoke(this); }
    }

    public static class Time
    {
        internal static float s_Time, s_DeltaTime, s_UnscaledTime, s_UnscaledDeltaTime, s_FixedTime, s_FixedUnscaledTime, s_Smooth = 1f / 60f;
        internal static int s_FrameCount;
        internal static bool inFixed;
        /// <summary>
        /// Each Frame advances unscaled time by exactly this step, so the game sees a steady 60
        /// frames per second; Unity instead measures the real time between frames. Because the step
        /// is fixed, maximumDeltaTime only limits a frame when it is set below this value.
        /// </summary>
        public const float FrameStep = 1f / 60f;
        public static float time => inFixed ? s_FixedTime : s_Time;
        public static float deltaTime { get => inFixed ? fixedDeltaTime : s_DeltaTime; }
        public static float unscaledTime => s_UnscaledTime;
        public static float unscaledDeltaTime => s_UnscaledDeltaTime;
        public static float fixedTime => s_FixedTime;
        public static float fixedUnscaledTime => s_FixedUnscaledTime;
        public static float fixedUnscaledDeltaTime => fixedDeltaTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 1f / 3f;
        public static float smoothDeltaTime => s_Smooth;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount => s_FrameCount;
        public static int renderedFrameCount => s_FrameCount;
        /// <summary>
        /// Follows the frame count at 1/60 s per frame, not the wall clock Unity reads. So
        /// WaitForSecondsRealtime above also waits in frames: 0.5 s takes about 30 calls to Frame.
        /// </summary>
        public static float realtimeSinceStartup => s_UnscaledTime;
        public static float timeSinceLevelLoad => s_Time - SceneManager.s_LevelLoadTime;
        public static bool inFixedTimeStep => inFixed;
        /// <summary>
        /// Frame never reads this value; in Unity, a nonzero value makes each frame advance game
        /// time by 1/captureFramerate.
        /// </summary>
        public static int captureFramerate { get; set; }
        internal static void Reset()
        {
            s_Time = s_DeltaTime = s_UnscaledTime = s_UnscaledDeltaTime = s_FixedTime = s_FixedUnscaledTime = 0; s_Smooth = FrameStep;
            s_FrameCount = 0; timeScale = 1f; fixedDeltaTime = 0.02f; maximumDeltaTime = 1f / 3f; inFixed = false;
        }
    }
}

namespace UnityEngine.StandIn
{
    /// <summary>The hooks the start and the tests use to drive the stand-in player.</summary>
    public static class Runtime
    {
        /// <summary>Adds a scene to the scene table (build index = order of registration). <paramref name="build"/> creates the scene's root objects.</summary>
        public static void RegisterScene(string name, Action build) => SceneManager.Register(name, build);
        /// <summary>Runs one whole frame (fixed steps, Start, Update, coroutines, LateUpdate, end of frame, destroys, scene loads).</summary>
        public static void Frame() => Engine.Frame();
        /// <summary>True once Application.Quit was called.</summary>
        public static bool QuitRequested => Application.s_Quit;
        /// <summary>Ends the run as the player does when it closes (unless the game's own Application.Quit already did):
        /// OnApplicationQuit on every live behaviour, Application.quitting, then everything is destroyed.</summary>
        public static void Shutdown() => Engine.Shutdown();
        /// <summary>Folder Resources.Load reads from.</summary>
        public static string ResourcesRoot { get; set; } = System.IO.Path.Combine(AppContext.BaseDirectory, "Data", "Resources");
        /// <summary>Destroys everything and resets time, scenes, input, Random and the stand-in's statics.</summary>
        public static void Reset() => Engine.Reset();
        /// <summary>Runs the generic fill step (see Serial.Fill) on one object: a component, a ScriptableObject or all components of a GameObject tree.</summary>
        public static void Fill(Object obj) => Serial.FillTree(obj);
        /// <summary>Objects currently alive (for inspection in tests).</summary>
        public static IEnumerable<GameObject> AllGameObjects => Engine.AllGameObjects();
        /// <summary>Raised after each frame; the start uses it for the screen dump.</summary>
        public static event Action AfterFrame;
        internal static void RaiseAfterFrame() => AfterFrame?.Invoke();
        /// <summary>Runs an action at the start of the next frame (before Start/FixedUpdate/Update); used for asynchronous completions.</summary>
        public static void RunLater(Action action) { if (action != null) Engine.later.Add(action); }
        /// <summary>Extra hooks run by Reset (stand-ins in other folders register their static resets here).</summary>
        public static event Action OnReset;
        internal static void RaiseReset() => OnReset?.Invoke();
    }

    internal static class Engine
    {
        internal static readonly List<GameObject> gameObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Object> looseObjects = new List<Object>();   // ScriptableObjects for FindObjectsOfType
        internal static readonly List<Component> physicsComponents = new List<Component>();
        internal static int suspend;      // >0: no Awake/OnEnable (scene build, cloning, prefab load)
        internal static int assetMode;    // >0: new GameObjects are assets (in no scene, never active)
        static readonly List<(Object obj, float due)> destroyQueue = new List<(Object, float)>();
        internal static event Action fixedStepHooks;
        internal static event Action frameStartHooks;
        internal static bool inFrame;
        internal static readonly List<Action> later = new List<Action>();

        internal static void OnObjectCreated(Object o) { if (o is ScriptableObject) looseObjects.Add(o); }
        internal static void OnGameObjectCreated(GameObject go)
        {
            gameObjects.Add(go);
            if (assetMode > 0) { go.isAsset = true; return; }
            go.sceneData = SceneManager.CreationScene();
            SceneManager.AddRoot(go);
        }
        internal static int destroyedSinceCompact;
        internal static IEnumerable<GameObject> AllGameObjects()
        {
            if (destroyedSinceCompact > 256) { gameObjects.RemoveAll(g => g.destroyed); destroyedSinceCompact = 0; }
            foreach (var g in gameObjects.ToArray()) if (!g.destroyed && !g.IsAssetTree()) yield return g;
        }

        internal static Component AddComponent(GameObject go, Type type, bool callbacks)
        {
            if (go.destroyed) return null;
            if (type == typeof(Transform)) return go.transform;
            if (type == typeof(RectTransform))
            {
                if (go.transform is RectTransform rt0) return rt0;
                var old = go.transform; var rt = new RectTransform { m_GameObject = go };
                rt.CopyLocal(old); rt.m_Parent = old.m_Parent;
                if (old.m_Parent != null) { int i = old.m_Parent.m_Children.IndexOf(old); old.m_Parent.m_Children[i] = rt; }
                else SceneManager.ReplaceRoot(old, rt);
                foreach (var c in old.m_Children) { c.m_Parent = rt; rt.m_Children.Add(c); }
                go.components[0] = rt; old.destroyed = true;
                return rt;
            }
            if (type.IsAbstract || type.IsInterface || !typeof(Component).IsAssignableFrom(type)) { Debug.LogError("AddComponent asking for invalid type " + type); return null; }
            if (type.GetCustomAttribute<DisallowMultipleComponent>(false) != null && go.GetComponent(type) != null) return null;
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (t != null && go.GetComponent(t) == null) AddComponent(go, t, callbacks);
            var comp = (Component)Activator.CreateInstance(type, true);
            comp.m_GameObject = go;
            go.components.Add(comp);
            if (comp is MonoBehaviour mb) { behaviours.Add(mb); Visibility.Register(mb); }
            if (comp is Collider || comp is Rigidbody) physicsComponents.Add(comp);
            if (comp is Collider addedCol) PhysicsGrid.Added(addedCol);
            if (comp is MonoBehaviour && callbacks && suspend == 0) Serial.Fill(comp, false);
            if (callbacks && suspend == 0 && comp is MonoBehaviour m2) RefreshBehaviour(m2);
            else if (callbacks && suspend == 0) WakeStandIn(comp);
            return comp;
        }

        internal static IEnumerable<GameObject> Subtree(GameObject go)
        {
            yield return go;
            foreach (var c in go.transform.m_Children.ToList()) foreach (var g in Subtree(c.gameObject)) yield return g;
        }

        internal static void RefreshActivation(GameObject go)
        {
            if (suspend > 0) return;
            foreach (var g in Subtree(go).ToList())
                foreach (var c in g.components.ToList())
                {
                    if (c is MonoBehaviour mb) { if (!mb.destroyed) RefreshBehaviour(mb); }
                    else WakeStandIn(c);
                }
        }
        internal static readonly List<Component> ticking = new List<Component>();
        internal static void WakeStandIn(Component c)
        {
            if (c.standInAwoken || c.destroyed || c.m_GameObject == null || !c.m_GameObject.activeInHierarchy) return;
            c.standInAwoken = true;
            if (c.StandInTicks) ticking.Add(c);
            try { c.StandInAwake(); } catch (Exception e) { Debug.LogException(e); }
        }
        internal static void RefreshBehaviour(Behaviour b)
        {
            if (suspend > 0 || !(b is MonoBehaviour mb) || mb.destroyed || mb.m_GameObject == null) return;
            bool active = mb.m_GameObject.activeInHierarchy;
            if (active && !mb.awoken) { mb.awoken = true; CallMessage(mb, "Awake"); if (mb.destroyed) return; active = mb.m_GameObject.activeInHierarchy; }
            bool want = active && mb.m_Enabled && mb.awoken;
            if (want && !mb.enabledState) { mb.enabledState = true; CallMessage(mb, "OnEnable"); }
            else if (!want && mb.enabledState) { mb.enabledState = false; CallMessage(mb, "OnDisable"); }
            if (!active) Coroutines.StopAll(mb);
        }

        internal static void QueueDestroy(Object obj, float t) { destroyQueue.Add((obj, t <= 0 ? float.NegativeInfinity : Time.s_Time + t)); }
        internal static void ProcessDestroys()
        {
            for (int pass = 0; pass < 8 && destroyQueue.Count > 0; pass++)
            {
                var due = destroyQueue.Where(d => d.due <= Time.s_Time).ToList();
                if (due.Count == 0) break;
                destroyQueue.RemoveAll(d => d.due <= Time.s_Time);
                foreach (var d in due) if (!Object.IsNull(d.obj)) DestroyNow(d.obj);
            }
        }
        internal static void DestroyNow(Object obj)
        {
            if (Object.IsNull(obj)) return;
            if (obj is GameObject go)
            {
                var all = Subtree(go).ToList();
                var monos = all.SelectMany(g => g.components).OfType<MonoBehaviour>().ToList();
                foreach (var mb in monos) if (mb.enabledState && !mb.destroyed) { mb.enabledState = false; CallMessage(mb, "OnDisable"); }
                foreach (var mb in monos) if (mb.awoken && !mb.destroyed) { mb.awoken = false; CallMessage(mb, "OnDestroy"); }
                var tr = go.transform;
                if (tr.m_Parent != null) tr.m_Parent.m_Children.Remove(tr); else SceneManager.RemoveRoot(go);
                foreach (var g in all)
                {
                    foreach (var c in g.components) { Coroutines.StopAll(c as MonoBehaviour); Invoker.Cancel(c as MonoBehaviour, null); c.destroyed = true; }
                    g.destroyed = true; destroyedSinceCompact++;
                }
                return;
            }
            if (obj is Component comp)
            {
                if (comp is Transform) { Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); return; }
                if (comp is MonoBehaviour mb)
                {
                    if (mb.enabledState) { mb.enabledState = false; CallMessage(mb, "OnDisable"); }
                    if (mb.awoken) { mb.awoken = false; CallMessage(mb, "OnDestroy"); }
                    Coroutines.StopAll(mb); Invoker.Cancel(mb, null);
                }
                comp.m_GameObject?.components.Remove(comp);
                comp.destroyed = true;
                return;
            }
            if (obj is ScriptableObject so) { CallMessage(so, "OnDisable"); CallMessage(so, "OnDestroy"); looseObjects.Remove(so); }
            obj.destroyed = true;
        }

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            if (type == typeof(GameObject))
            {
                foreach (var g in AllGameObjects()) if (includeInactive || g.activeInHierarchy) yield return g;
                yield break;
            }
            foreach (var g in AllGameObjects())
            {
                if (!includeInactive && !g.activeInHierarchy) continue;
                foreach (var c in g.components.ToList())
                    if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
            }
            foreach (var o in looseObjects.ToList()) if (!o.destroyed && type.IsInstanceOfType(o)) yield return o;
        }
        /// <summary>Active for GetComponent(s)InChildren/InParent: in a scene, activeInHierarchy; in a prefab asset (never active in a
        /// scene), its own active flags up to the prefab's root, as Unity looks components up on prefab assets.</summary>
        internal static bool ActiveForLookup(GameObject g)
        {
            if (g.destroyed) return false;
            if (!g.IsAssetTree()) return g.activeInHierarchy;
            for (var t = g.transform; t != null; t = t.m_Parent) if (!t.gameObject.m_ActiveSelf) return false;
            return true;
        }
        /// <summary>As Unity's: the object it is called on is always searched; includeInactive decides which children are.</summary>
        internal static IEnumerable<Component> InChildren(GameObject go, Type type, bool includeInactive)
        {
            foreach (var g in Subtree(go))
            {
                if (!includeInactive && g != go && !ActiveForLookup(g)) continue;
                foreach (var c in g.components) if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }
        internal static IEnumerable<Component> InParent(GameObject go, Type type, bool includeInactive)
        {
            for (var t = go.transform; t != null; t = t.m_Parent)
            {
                if (!includeInactive && !ActiveForLookup(t.gameObject)) continue;
                foreach (var c in t.gameObject.components) if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }
        internal static GameObject FindGameObject(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (name.Contains('/'))
            {
                bool rooted = name.StartsWith("/");
                var parts = name.Trim('/').Split(new[] { '/' }, 2);
                foreach (var g in AllGameObjects())
                {
                    if (!g.activeInHierarchy || g.name != parts[0]) continue;
                    if (rooted && g.transform.m_Parent != null) continue;
                    if (parts.Length == 1) return g;
                    var t = g.transform.Find(parts[1]);
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return AllGameObjects().FirstOrDefault(g => g.activeInHierarchy && g.name == name);
        }

        // ---- reflection helpers ----
        static readonly Dictionary<(Type, string, int), MethodInfo> methodCache = new Dictionary<(Type, string, int), MethodInfo>();
        internal static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            var key = (type, name, argCount);
            if (methodCache.TryGetValue(key, out var m)) return m;
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (mi.Name == name && mi.GetParameters().Length == argCount && !mi.IsGenericMethodDefinition) { m = mi; break; }
                if (m != null) break;
            }
            methodCache[key] = m;
            return m;
        }
        /// <summary>A one-parameter method of that name whose parameter takes the value (overloads resolved on the value's type).</summary>
        internal static MethodInfo FindMethodFor(Type type, string name, object value)
        {
            var first = FindMethod(type, name, 1);
            if (first == null) return null;
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (mi.Name != name || mi.IsGenericMethodDefinition) continue;
                    var ps = mi.GetParameters(); if (ps.Length != 1) continue;
                    var pt = ps[0].ParameterType;
                    if (value == null ? !pt.IsValueType || Nullable.GetUnderlyingType(pt) != null : pt.IsInstanceOfType(value)) return mi;
                }
            return first;
        }
        internal static object Call(object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
            return null;
        }
        /// <summary>Calls a Unity message (Awake, Start, OnDestroy ...) when the type defines it; an IEnumerator result runs as a coroutine.</summary>
        internal static void CallMessage(Object target, string name)
        {
            var m = FindMethod(target.GetType(), name, 0);
            if (m == null) return;
            var r = Call(target, m, null);
            if (r is IEnumerator e && target is MonoBehaviour mb && !mb.destroyed) Coroutines.Start(mb, e, name);
        }
        internal static bool SendMessage(GameObject go, string method, object value, bool hasValue, SendMessageOptions options)
        {
            bool any = false;
            foreach (var c in go.components.ToList())
            {
                if (c.destroyed || !(c is MonoBehaviour)) continue;
                var m = (hasValue ? FindMethodFor(c.GetType(), method, value) : FindMethod(c.GetType(), method, 0)) ?? (hasValue ? FindMethod(c.GetType(), method, 0) : FindMethod(c.GetType(), method, 1));
                if (m == null) continue;
                any = true;
                var ps = m.GetParameters();
                object[] args = ps.Length == 0 ? null : new[] { hasValue ? value : (ps[0].HasDefaultValue ? ps[0].DefaultValue : null) };
                var r = Call(c, m, args);
                if (r is IEnumerator e) Coroutines.Start((MonoBehaviour)c, e, method);
            }
            if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + method + " has no receiver!");
            return any;
        }
        internal static Type FindType(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            Type found = null;
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                var t = asm.GetType(name, false);
                if (t != null) return t;
            }
            if (!AppDomain.CurrentDomain.GetAssemblies().Any(a => a.GetName().Name == "Game")) { try { Assembly.Load("Game"); } catch { } }
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (asm.IsDynamic) continue;
                Type[] types; try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(x => x != null).ToArray(); }
                foreach (var t in types) if (t.Name == name) { if (asm.GetName().Name == "Game") return t; found ??= t; }
            }
            return found;
        }
        internal static void ParentChanged(Transform t) { }

        // ---- the frame ----
        static readonly Dictionary<Type, (MethodInfo start, MethodInfo update, MethodInfo late, MethodInfo fixedU)> loopMethods = new Dictionary<Type, (MethodInfo, MethodInfo, MethodInfo, MethodInfo)>();
        static (MethodInfo start, MethodInfo update, MethodInfo late, MethodInfo fixedU) LoopMethods(Type t)
        {
            if (!loopMethods.TryGetValue(t, out var r))
                loopMethods[t] = r = (FindMethod(t, "Start", 0), FindMethod(t, "Update", 0), FindMethod(t, "LateUpdate", 0), FindMethod(t, "FixedUpdate", 0));
            return r;
        }
        static List<MonoBehaviour> LiveBehaviours()
        {
            behaviours.RemoveAll(b => b.destroyed);
            return behaviours.Where(b => b.enabledState).ToList();
        }
        static void RunStarts()
        {
            foreach (var b in LiveBehaviours()) RunStart(b);
        }
        static void RunStart(MonoBehaviour b)
        {
            if (b.started || b.destroyed || !b.enabledState) return;
            b.started = true;
            var m = LoopMethods(b.GetType()).start;
            if (m == null) return;
            var r = Call(b, m, null);
            if (r is IEnumerator e && !b.destroyed) Coroutines.Start(b, e, "Start");
        }

        internal static void Frame()
        {
            inFrame = true;
            try
            {
                float udt = Time.FrameStep;
                float dt = Math.Min(udt, Time.maximumDeltaTime) * Time.timeScale;
                Time.s_UnscaledDeltaTime = udt; Time.s_UnscaledTime += udt;
                Time.s_DeltaTime = dt; Time.s_Time += dt;
                Time.s_Smooth = Time.s_Smooth * 0.8f + dt * 0.2f;
                Time.s_FrameCount++;
                frameStartHooks?.Invoke();
                var due = later.ToList(); later.Clear();
                foreach (var a in due) { try { a(); } catch (Exception e) { Debug.LogException(e); } }
                RunStarts();
                // fixed steps
                while (Time.s_FixedTime + Time.fixedDeltaTime <= Time.s_Time + 1e-5f && Time.fixedDeltaTime > 0)
                {
                    Time.s_FixedTime += Time.fixedDeltaTime; Time.s_FixedUnscaledTime += Time.fixedDeltaTime;
                    Time.inFixed = true;
                    try
                    {
                        foreach (var b in LiveBehaviours())
                        {
                            if (b.destroyed || !b.enabledState) continue;
                            RunStart(b);
                            var m = LoopMethods(b.GetType()).fixedU; if (m != null) Call(b, m, null);
                        }
                        fixedStepHooks?.Invoke();
                        if (Physics.autoSimulation) Physics.Step(Time.fixedDeltaTime);
                        Coroutines.fixedSteps++;
                        Coroutines.Resume(Coroutines.Phase.FixedUpdate);
                    }
                    finally { Time.inFixed = false; }
                }
                // Update
                foreach (var b in LiveBehaviours())
                {
                    if (b.destroyed || !b.enabledState) continue;
                    RunStart(b);
                    if (b.destroyed || !b.enabledState) continue;
                    var m = LoopMethods(b.GetType()).update; if (m != null) Call(b, m, null);
                }
                ticking.RemoveAll(c => c.destroyed);
                foreach (var c in ticking.ToList())
                    if (c.m_GameObject.activeInHierarchy && (!(c is Behaviour bh) || bh.m_Enabled)) { try { c.StandInTick(); } catch (Exception e) { Debug.LogException(e); } }
                Invoker.Run();
                Coroutines.Resume(Coroutines.Phase.Update);
                foreach (var b in LiveBehaviours())
                {
                    if (b.destroyed || !b.enabledState || !b.started) continue;
                    var m = LoopMethods(b.GetType()).late; if (m != null) Call(b, m, null);
                }
                Coroutines.Resume(Coroutines.Phase.EndOfFrame);
                ProcessDestroys();
                SceneManager.EndOfFrame();
                ProcessDestroys();
                if (destroyedSinceCompact > 256) { gameObjects.RemoveAll(g => g.destroyed); destroyedSinceCompact = 0; }
                Visibility.Update();
                if (Application.s_Quit && !quitHandled) Quit();
            }
            finally { inFrame = false; }
            Runtime.RaiseAfterFrame();
        }

        static bool quitHandled;
        internal static void Shutdown() { if (!quitHandled) Quit(); }
        /// <summary>As Unity does when the player quits: OnApplicationQuit on every live behaviour, Application.quitting, then everything is destroyed.</summary>
        static void Quit()
        {
            quitHandled = true;
            foreach (var b in behaviours.ToList()) if (!b.destroyed && b.gameObject.activeInHierarchy) CallMessage(b, "OnApplicationQuit");
            Application.RaiseQuitting();
            foreach (var g in gameObjects.ToList()) if (!g.destroyed && g.transform.m_Parent == null && !g.isAsset) { try { DestroyNow(g); } catch (Exception e) { Debug.LogException(e); } }
        }

        internal static void Reset()
        {
            suspend = 0; assetMode = 0; quitHandled = false; Visibility.Reset();
            foreach (var g in gameObjects.ToList()) if (!g.destroyed && g.transform.m_Parent == null) { try { DestroyNow(g); } catch (Exception e) { Debug.LogException(e); } }
            foreach (var o in looseObjects.ToList()) o.destroyed = true;
            gameObjects.Clear(); behaviours.Clear(); looseObjects.Clear(); physicsComponents.Clear(); destroyQueue.Clear(); later.Clear(); ticking.Clear();
            Coroutines.ResetAll(); Invoker.ResetAll();
            Time.Reset(); SceneManager.Reset(); Random.Reset(); Application.Reset(); Input.Reset(); Resources.Reset(); Physics.Reset(); Screen.Reset();
            EventSystems.EventSystem.ResetAll(); UI.Selectable.ResetAll(); Joysticks.Reset();
            Runtime.RaiseReset();
        }
        internal static void AddFixedHook(Action a) { fixedStepHooks += a; }
        internal static void AddFrameStartHook(Action a) { frameStartHooks += a; }
    }

    /// <summary>OnBecameVisible/OnBecameInvisible and Renderer.isVisible: a renderer is visible when its bounds reach into an enabled camera's view.</summary>
    internal static class Visibility
    {
        static readonly Dictionary<Renderer, bool> state = new Dictionary<Renderer, bool>();
        static readonly HashSet<GameObject> watched = new HashSet<GameObject>();
        internal static void Register(MonoBehaviour mb) { if (mb.m_GameObject != null && Wants(mb.m_GameObject)) watched.Add(mb.m_GameObject); }
        static readonly Dictionary<Type, bool> interested = new Dictionary<Type, bool>();
        static bool Wants(GameObject g)
        {
            foreach (var c in g.components)
            {
                if (!(c is MonoBehaviour)) continue;
                var t = c.GetType();
                if (!interested.TryGetValue(t, out var w)) interested[t] = w = Engine.FindMethod(t, "OnBecameVisible", 0) != null || Engine.FindMethod(t, "OnBecameInvisible", 0) != null;
                if (w) return true;
            }
            return false;
        }
        internal static bool IsVisible(Renderer r) => state.TryGetValue(r, out var v) && v;
        /// <summary>
        /// Tests only the eight corners and the centre of the bounds against each camera's viewport
        /// and clip range. Bounds that cross the view with all nine points outside count as unseen,
        /// whereas Unity culls against the whole frustum.
        /// </summary>
        internal static bool Seen(Renderer r, Camera[] cams)
        {
            if (!r.enabled || !r.gameObject.activeInHierarchy) return false;
            var b = r.bounds; var c = b.center; var e = b.extents;
            foreach (var cam in cams)
                for (int i = 0; i < 9; i++)
                {
                    var p = i == 8 ? c : c + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
                    var v = cam.WorldToViewportPoint(p);
                    if (v.z >= cam.nearClipPlane && v.z <= cam.farClipPlane && v.x >= 0 && v.x <= 1 && v.y >= 0 && v.y <= 1) return true;
                }
            return false;
        }
        internal static void Update()
        {
            if (watched.Count == 0) return;
            watched.RemoveWhere(g => g.destroyed);
            var cams = Camera.allCameras;
            foreach (var g in watched.ToArray())
            {
                if (!g.activeInHierarchy) continue;
                Renderer r = null; foreach (var c in g.components) if (c is Renderer rr && !rr.destroyed) { r = rr; break; }
                if (r == null) continue;
                bool was = IsVisible(r);
                bool now = Seen(r, cams);
                if (now == was) continue;
                state[r] = now;
                Engine.SendMessage(g, now ? "OnBecameVisible" : "OnBecameInvisible", null, false, SendMessageOptions.DontRequireReceiver);
            }
            foreach (var k in state.Keys.Where(k => k.destroyed).ToList()) state.Remove(k);
        }
        internal static void Reset() { state.Clear(); watched.Clear(); }
    }

    internal static class Coroutines
    {
        internal enum Phase { Update, FixedUpdate, EndOfFrame }
        static readonly List<Coroutine> running = new List<Coroutine>();
        internal static int fixedSteps;

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) { Debug.LogError("StartCoroutine: routine is null"); return null; }
            if (Object.IsNull(owner)) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner, root = routine, methodName = methodName };
            co.stack.Push(routine);
            running.Add(co);
            Step(co);
            return co;
        }
        static bool Alive(Coroutine co) => !co.done && !Object.IsNull(co.owner) && co.owner.gameObject != null && co.owner.gameObject.activeInHierarchy;

        // Runs the coroutine until it yields something that has to wait.
        static void Step(Coroutine co)
        {
            co.lastStepFrame = Time.s_FrameCount; co.lastStepFixed = fixedSteps;
            while (true)
            {
                if (!Alive(co)) { Finish(co); return; }
                if (co.stack.Count == 0) { Finish(co); return; }
                var top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(co); return; }
                if (co.done) return;
                if (!more) { co.stack.Pop(); if (co.stack.Count == 0) { Finish(co); return; } continue; }
                var y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { co.stack.Push(nested); continue; }
                co.waitingOn = y;
                if (y is WaitForSeconds w) co.resumeTime = Time.s_Time + w.m_Seconds;
                return;
            }
        }
        static void Finish(Coroutine co) { co.done = true; running.Remove(co); }

        internal static void Resume(Phase phase)
        {
            foreach (var co in running.ToList())
            {
                if (co.done) continue;
                if (!Alive(co)) { Finish(co); continue; }
                var y = co.waitingOn;
                bool ready;
                bool later = co.lastStepFrame < Time.s_FrameCount;
                switch (y)
                {
                    case WaitForFixedUpdate _: ready = phase == Phase.FixedUpdate && co.lastStepFixed < fixedSteps; break;
                    case WaitForEndOfFrame _: ready = phase == Phase.EndOfFrame; break;
                    case WaitForSeconds _: ready = phase == Phase.Update && later && Time.s_Time >= co.resumeTime; break;
                    case CustomYieldInstruction c: ready = phase == Phase.Update && later && !SafeKeepWaiting(c); break;
                    case Coroutine other: ready = phase == Phase.Update && later && other.done; break;
                    case AsyncOperation op: ready = phase == Phase.Update && later && op.isDone; break;
                    default: ready = phase == Phase.Update && later; break;
                }
                if (!ready) continue;
                co.waitingOn = null;
                Step(co);
            }
        }
        static bool SafeKeepWaiting(CustomYieldInstruction c) { try { return c.keepWaiting; } catch (Exception e) { Debug.LogException(e); return false; } }

        internal static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var co in running.ToList()) if (co.owner == (object)owner && (co.root == routine || co.stack.Contains(routine))) Finish(co);
        }
        internal static void Stop(MonoBehaviour owner, Coroutine routine) { if (routine != null && routine.owner == (object)owner) Finish(routine); }
        internal static void Stop(MonoBehaviour owner, string methodName)
        {
            foreach (var co in running.ToList()) if (co.owner == (object)owner && co.methodName == methodName) Finish(co);
        }
        internal static void StopAll(MonoBehaviour owner)
        {
            if (ReferenceEquals(owner, null)) return;
            foreach (var co in running.ToList()) if (ReferenceEquals(co.owner, owner)) Finish(co);
        }
        internal static void ResetAll() { running.Clear(); fixedSteps = 0; }
    }

    internal static class Invoker
    {
        class Entry { public MonoBehaviour target; public string method; public float due; public float repeat; public bool cancelled; }
        static readonly List<Entry> entries = new List<Entry>();
        internal static void Add(MonoBehaviour target, string method, float time, float repeat)
        {
            if (Engine.FindMethod(target.GetType(), method, 0) == null) { Debug.LogError("Trying to Invoke method: " + target.GetType().Name + "." + method + " couldn't be called."); return; }
            entries.Add(new Entry { target = target, method = method, due = Time.s_Time + Math.Max(0f, time), repeat = repeat });
        }
        internal static void Cancel(MonoBehaviour target, string method)
        {
            if (ReferenceEquals(target, null)) return;
            foreach (var e in entries) if (ReferenceEquals(e.target, target) && (method == null || e.method == method)) e.cancelled = true;
            entries.RemoveAll(e => e.cancelled);
        }
        internal static bool IsInvoking(MonoBehaviour target, string method) => entries.Any(e => !e.cancelled && ReferenceEquals(e.target, target) && (method == null || e.method == method));
        internal static void Run()
        {
            foreach (var e in entries.OrderBy(x => x.due).ToList())
            {
                if (e.cancelled || e.due > Time.s_Time) continue;
                if (Object.IsNull(e.target)) { e.cancelled = true; continue; }
                if (e.repeat > 0) e.due += e.repeat; else e.cancelled = true;
                if (e.target.gameObject.activeInHierarchy || e.repeat <= 0)
                {
                    var m = Engine.FindMethod(e.target.GetType(), e.method, 0);
                    var r = Engine.Call(e.target, m, null);
                    if (r is IEnumerator en && !e.target.destroyed && e.target.gameObject.activeInHierarchy) Coroutines.Start(e.target, en, e.method);
                }
            }
            entries.RemoveAll(e => e.cancelled);
        }
        internal static void ResetAll() { entries.Clear(); }
    }
}
