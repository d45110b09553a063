// Stands in for UnityEngine's animation types: AnimationCurve (evaluates its keys: Hermite with tangents), Keyframe, Gradient (evaluates),
// and Animator/Animation/AnimationClip as plain holders of the values set (nothing is posed; Animation runs its states' time).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }

    [Serializable]
    public struct Keyframe
    {
        public float time, value, inTangent, outTangent, inWeight, outWeight;
        public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = outTangent = 0; inWeight = outWeight = 1f / 3f; }
        public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; inWeight = outWeight = 1f / 3f; }
    }

    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] List<Keyframe> m_Keys = new List<Keyframe>();
        public WrapMode preWrapMode = WrapMode.ClampForever, postWrapMode = WrapMode.ClampForever;
        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { if (keys != null) m_Keys.AddRange(keys); Sort(); }
        void Sort() => m_Keys.Sort((a, b) => a.time.CompareTo(b.time));
        public Keyframe[] keys { get => m_Keys.ToArray(); set { m_Keys = new List<Keyframe>(value ?? new Keyframe[0]); Sort(); } }
        public int length => m_Keys.Count;
        public Keyframe this[int index] => m_Keys[index];
        public int AddKey(float time, float value) => AddKey(new Keyframe(time, value));
        public int AddKey(Keyframe key) { if (m_Keys.Any(k => k.time == key.time)) return -1; m_Keys.Add(key); Sort(); return m_Keys.IndexOf(key); }
        public int MoveKey(int index, Keyframe key) { m_Keys[index] = key; Sort(); return m_Keys.IndexOf(key); }
        public void RemoveKey(int index) => m_Keys.RemoveAt(index);
        /// <summary>
        /// An empty body: the keys' tangents are left as they are, whereas Unity recomputes the
        /// tangents of the key at index to smooth the curve.
        /// </summary>
        public void SmoothTangents(int index, float weight) { }
        public float Evaluate(float time)
        {
            if (m_Keys.Count == 0) return 0f;
            if (m_Keys.Count == 1) return m_Keys[0].value;
            float t0 = m_Keys[0].time, t1 = m_Keys[m_Keys.Count - 1].time, len = t1 - t0;
            if (time < t0) time = Wrap(time, t0, len, preWrapMode);
            else if (time > t1) time = Wrap(time, t0, len, postWrapMode);
            if (time <= t0) return m_Keys[0].value;
            if (time >= t1) return m_Keys[m_Keys.Count - 1].value;
            int i = 0; while (i < m_Keys.Count - 2 && time > m_Keys[i + 1].time) i++;
            var a = m_Keys[i]; var b = m_Keys[i + 1];
            float dt = b.time - a.time; if (dt <= 0) return b.value;
            float t = (time - a.time) / dt;
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
            float t2 = t * t, t3 = t2 * t;
            return (2 * t3 - 3 * t2 + 1) * a.value + (t3 - 2 * t2 + t) * dt * a.outTangent + (-2 * t3 + 3 * t2) * b.value + (t3 - t2) * dt * b.inTangent;
        }
        static float Wrap(float time, float t0, float len, WrapMode mode)
        {
            if (len <= 0) return t0;
            if (mode == WrapMode.Loop) return t0 + Mathf.Repeat(time - t0, len);
            if (mode == WrapMode.PingPong) return t0 + Mathf.PingPong(time - t0, len);
            return time;
        }
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            float s = timeEnd == timeStart ? 0 : (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0, s), new Keyframe(timeEnd, valueEnd, s, 0));
        }
        public static AnimationCurve Constant(float timeStart, float timeEnd, float value) => new AnimationCurve(new Keyframe(timeStart, value), new Keyframe(timeEnd, value));
        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) => new AnimationCurve(new Keyframe(timeStart, valueStart, 0, 0), new Keyframe(timeEnd, valueEnd, 0, 0));
    }

    public enum GradientMode { Blend, Fixed }
    [Serializable] public struct GradientColorKey { public Color color; public float time; public GradientColorKey(Color col, float time) { color = col; this.time = time; } }
    [Serializable] public struct GradientAlphaKey { public float alpha; public float time; public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; } }
    [Serializable]
    public class Gradient
    {
        [SerializeField] GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) };
        [SerializeField] GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) };
        public GradientMode mode = GradientMode.Blend;
        public GradientColorKey[] colorKeys { get => (GradientColorKey[])m_ColorKeys.Clone(); set => m_ColorKeys = (value ?? new GradientColorKey[0]).OrderBy(k => k.time).ToArray(); }
        public GradientAlphaKey[] alphaKeys { get => (GradientAlphaKey[])m_AlphaKeys.Clone(); set => m_AlphaKeys = (value ?? new GradientAlphaKey[0]).OrderBy(k => k.time).ToArray(); }
        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys) { this.colorKeys = colorKeys; this.alphaKeys = alphaKeys; }
        public Color Evaluate(float time)
        {
            Color c = Color.white; float a = 1f;
            var ck = m_ColorKeys; var ak = m_AlphaKeys;
            if (ck.Length > 0) c = Sample(ck.Select(k => (k.time, (Vector4)k.color)).ToArray(), time);
            if (ak.Length > 0) a = Sample(ak.Select(k => (k.time, new Vector4(k.alpha, 0, 0, 0))).ToArray(), time).x;
            c.a = a; return c;
        }
        Vector4 Sample((float t, Vector4 v)[] keys, float time)
        {
            if (time <= keys[0].t) return keys[0].v;
            for (int i = 0; i < keys.Length - 1; i++)
                if (time <= keys[i + 1].t)
                {
                    if (mode == GradientMode.Fixed) return keys[i + 1].v;
                    float d = keys[i + 1].t - keys[i].t;
                    return Vector4.Lerp(keys[i].v, keys[i + 1].v, d <= 0 ? 1 : (time - keys[i].t) / d);
                }
            return keys[keys.Length - 1].v;
        }
    }

    public class Motion : Object { }
    public class AnimationClip : Motion
    {
        public float length { get; set; } = 1f;
        public float frameRate { get; set; } = 60f;
        public WrapMode wrapMode { get; set; }
        public bool legacy { get; set; }
        public bool isLooping => wrapMode == WrapMode.Loop;
        public AnimationEvent[] events { get; set; } = new AnimationEvent[0];
        /// <summary>
        /// An empty body: the GameObject is not changed, whereas Unity poses its animated
        /// properties at the given time.
        /// </summary>
        public void SampleAnimation(GameObject go, float time) { }
        /// <summary>
        /// The curve is discarded: the clip keeps no curves, whereas Unity adds the curve to the
        /// clip for the named property.
        /// </summary>
        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve) { }
        public void AddEvent(AnimationEvent evt) { events = events.Concat(new[] { evt }).ToArray(); }
    }
    public sealed class AnimationEvent { public float time; public string functionName; public string stringParameter; public float floatParameter; public int intParameter; public Object objectReferenceParameter; }
    public class RuntimeAnimatorController : Object { public AnimationClip[] animationClips { get; set; } = new AnimationClip[0]; }
    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        readonly Dictionary<string, AnimationClip> overrides = new Dictionary<string, AnimationClip>();
        public AnimatorOverrideController() { }
        public AnimatorOverrideController(RuntimeAnimatorController controller) { runtimeAnimatorController = controller; }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public AnimationClip this[string name] { get => overrides.TryGetValue(name, out var c) ? c : null; set => overrides[name] = value; }
        public AnimationClip this[AnimationClip clip] { get => clip == null ? null : this[clip.name]; set { if (clip != null) this[clip.name] = value; } }
    }
    public class Avatar : Object { }

    public enum AnimatorCullingMode { AlwaysAnimate, CullUpdateTransforms, CullCompletely }
    public enum AnimatorUpdateMode { Normal, AnimatePhysics, UnscaledTime }
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }
    public class AnimatorControllerParameter { public string name { get; set; } public AnimatorControllerParameterType type { get; set; } public int nameHash => Animator.StringToHash(name); public float defaultFloat { get; set; } public int defaultInt { get; set; } public bool defaultBool { get; set; } }
    public struct AnimatorStateInfo
    {
        internal int m_Hash; internal float m_Time; internal float m_Length;
        /// <summary>
        /// Every hash getter below returns the hash that Play stored. So fullPathHash and
        /// shortNameHash are equal here, whereas in Unity they hash the layer-qualified name and
        /// the bare state name. speed, loop and tag are fixed values.
        /// </summary>
        public bool IsName(string name) => Animator.StringToHash(name) == m_Hash || Animator.StringToHash(name.Substring(name.LastIndexOf('.') + 1)) == m_Hash;
        public int fullPathHash => m_Hash;
        public int shortNameHash => m_Hash;
        public int nameHash => m_Hash;
        public float normalizedTime => m_Length > 0 ? m_Time / m_Length : 0f;
        public float length => m_Length;
        public float speed => 1f;
        public float speedMultiplier => 1f;
        public bool loop => false;
        public int tagHash => 0;
        public bool IsTag(string tag) => false;
    }
    public struct AnimatorClipInfo { public AnimationClip clip { get; internal set; } public float weight { get; internal set; } }

    /// <summary>Keeps parameters, triggers and the last state played; no playback.</summary>
    public class Animator : Behaviour
    {
        readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        readonly Dictionary<int, int> ints = new Dictionary<int, int>();
        readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
        readonly Dictionary<int, float> layerWeights = new Dictionary<int, float>();
        readonly Dictionary<int, int> layerState = new Dictionary<int, int>();
        readonly Dictionary<int, float> layerTime = new Dictionary<int, float>();
        public static int StringToHash(string name) { unchecked { int h = (int)2166136261; foreach (char c in name ?? "") h = (h ^ c) * 16777619; return h; } }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public Avatar avatar { get; set; }
        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }
        public AnimatorCullingMode cullingMode { get; set; }
        public AnimatorUpdateMode updateMode { get; set; }
        public bool isInitialized => true;
        public bool hasBoundPlayables => runtimeAnimatorController != null;
        public bool keepAnimatorControllerStateOnDisable { get; set; }
        public int layerCount => 1;
        /// <summary>
        /// Always empty, even after Set* calls have stored values, whereas Unity lists the
        /// controller's parameters.
        /// </summary>
        public AnimatorControllerParameter[] parameters => new AnimatorControllerParameter[0];
        public int parameterCount => 0;
        public bool fireEvents { get; set; } = true;
        public Vector3 deltaPosition => Vector3.zero;
        public Quaternion deltaRotation => Quaternion.identity;
        public Vector3 velocity => Vector3.zero;
        public bool isHuman => false;
        public void SetFloat(string name, float value) => floats[StringToHash(name)] = value;
        public void SetFloat(int id, float value) => floats[id] = value;
        /// <summary>
        /// The damped overloads set the value at once and ignore dampTime and deltaTime, whereas
        /// Unity moves toward the value over time.
        /// </summary>
        public void SetFloat(string name, float value, float dampTime, float deltaTime) => SetFloat(name, value);
        public void SetFloat(int id, float value, float dampTime, float deltaTime) => SetFloat(id, value);
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => floats.TryGetValue(id, out var v) ? v : 0f;
        public void SetInteger(string name, int value) => ints[StringToHash(name)] = value;
        public void SetInteger(int id, int value) => ints[id] = value;
        public int GetInteger(string name) => GetInteger(StringToHash(name));
        public int GetInteger(int id) => ints.TryGetValue(id, out var v) ? v : 0;
        public void SetBool(string name, bool value) => bools[StringToHash(name)] = value;
        public void SetBool(int id, bool value) => bools[id] = value;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => bools.TryGetValue(id, out var v) && v;
        /// <summary>
        /// A trigger is the same stored flag as a bool of that name. It stays true until
        /// ResetTrigger or Rebind, whereas Unity clears it when a transition uses it.
        /// </summary>
        public void SetTrigger(string name) => bools[StringToHash(name)] = true;
        public void SetTrigger(int id) => bools[id] = true;
        public void ResetTrigger(string name) => bools[StringToHash(name)] = false;
        public void ResetTrigger(int id) => bools[id] = false;
        public void Play(string stateName) => Play(StringToHash(stateName), -1, 0f);
        public void Play(string stateName, int layer) => Play(StringToHash(stateName), layer, 0f);
        public void Play(string stateName, int layer, float normalizedTime) => Play(StringToHash(stateName), layer, normalizedTime);
        public void Play(int stateNameHash) => Play(stateNameHash, -1, 0f);
        public void Play(int stateNameHash, int layer) => Play(stateNameHash, layer, 0f);
        /// <summary>
        /// The state is recorded without any check that it exists, whereas Unity warns when a state
        /// is not found. A layer of -1 is stored as layer 0.
        /// </summary>
        public void Play(int stateNameHash, int layer, float normalizedTime) { int l = Math.Max(0, layer); layerState[l] = stateNameHash; layerTime[l] = float.IsNegativeInfinity(normalizedTime) ? 0 : normalizedTime; }
        /// <summary>
        /// fixedTime is ignored, so the state always starts at time 0.
        /// </summary>
        public void PlayInFixedTime(string stateName, int layer = -1, float fixedTime = 0f) => Play(stateName, layer, 0f);
        /// <summary>
        /// Every CrossFade overload switches at once with no transition, so IsInTransition is
        /// always false.
        /// </summary>
        public void CrossFade(string stateName, float duration) => Play(stateName);
        public void CrossFade(string stateName, float duration, int layer) => Play(stateName, layer);
        public void CrossFade(string stateName, float duration, int layer, float normalizedTime) => Play(stateName, layer, normalizedTime);
        public void CrossFade(int hash, float duration) => Play(hash);
        public void CrossFade(int hash, float duration, int layer) => Play(hash, layer);
        public void CrossFadeInFixedTime(string stateName, float duration) => Play(stateName);
        public void CrossFadeInFixedTime(string stateName, float duration, int layer) => Play(stateName, layer);
        /// <summary>
        /// m_Length is fixed at 1 and nothing advances the time. So normalizedTime stays at the
        /// value given to Play, for example 0.5 after Play(h, 0, 0.5f).
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { m_Hash = layerState.TryGetValue(layerIndex, out var h) ? h : 0, m_Time = layerTime.TryGetValue(layerIndex, out var t) ? t : 0, m_Length = 1f };
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => default;
        /// <summary>
        /// Always empty, whereas Unity returns the clips playing on the layer.
        /// </summary>
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex) => new AnimatorClipInfo[0];
        public bool IsInTransition(int layerIndex) => false;
        public float GetLayerWeight(int layerIndex) => layerWeights.TryGetValue(layerIndex, out var w) ? w : (layerIndex == 0 ? 1f : 0f);
        public void SetLayerWeight(int layerIndex, float weight) => layerWeights[layerIndex] = weight;
        public int GetLayerIndex(string layerName) => layerName == "Base Layer" ? 0 : -1;
        public string GetLayerName(int layerIndex) => layerIndex == 0 ? "Base Layer" : "";
        /// <summary>
        /// Always true, whereas Unity checks the controller for the state.
        /// </summary>
        public bool HasState(int layerIndex, int stateID) => true;
        public void Rebind() { floats.Clear(); ints.Clear(); bools.Clear(); layerState.Clear(); }
        /// <summary>
        /// An empty body: parameters and states do not advance, whereas Unity evaluates the
        /// animator.
        /// </summary>
        public void Update(float deltaTime) { }
        public void StopPlayback() { }
        public void StartPlayback() { }
        public Transform GetBoneTransform(HumanBodyBones humanBoneId) => null;
        public void WriteDefaultValues() { }
    }
    public enum HumanBodyBones { Hips = 0, Head = 10, LeftHand = 17, RightHand = 18, Chest = 8 }

    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
    public enum QueueMode { CompleteOthers = 0, PlayNow = 2 }
    public enum AnimationBlendMode { Blend, Additive }
    public class AnimationState : TrackedReference
    {
        public bool enabled { get; set; }
        public float weight { get; set; } = 1f;
        public WrapMode wrapMode { get; set; }
        public float time { get; set; }
        public float normalizedTime { get => length > 0 ? time / length : 0; set => time = value * length; }
        public float speed { get; set; } = 1f;
        public float normalizedSpeed { get => length > 0 ? speed / length : 0; set => speed = value * length; }
        public float length => clip != null ? clip.length : 0f;
        public int layer { get; set; }
        public AnimationClip clip { get; internal set; }
        public string name { get; set; }
        public AnimationBlendMode blendMode { get; set; }
    }
    public class TrackedReference { }

    /// <summary>Legacy Animation as a holder of its clips, declared as Unity serializes them: the default clip and the clip list, e.g.
    /// {"type": "UnityEngine.Animation", "fields": {"clip": "Anim/Idle", "clips": [{"name": "Shoot", "length": 0.3}, "Anim/Reload"],
    /// "playAutomatically": false}} (a clip is a Resources path or an AnimationClip declared in place). Each clip gives a state by
    /// its name; Play runs a state's time on at its speed each frame (nothing is posed) until a non-looping clip's length has
    /// passed, as Unity's does.</summary>
    public sealed class Animation : Behaviour, IEnumerable
    {
        [SerializeField] AnimationClip[] clips = new AnimationClip[0];
        [NonSerialized] List<AnimationState> m_States;
        public AnimationClip clip { get; set; }
        public bool playAutomatically { get; set; } = true;
        public WrapMode wrapMode { get; set; }
        public bool animatePhysics { get; set; }
        public AnimationCullingType cullingType { get; set; }
        public Bounds localBounds { get; set; }
        List<AnimationState> States
        {
            get
            {
                if (m_States == null)
                {
                    m_States = new List<AnimationState>();
                    foreach (var c in clips) if (c != null) AddState(c, c.name);
                    if (clip != null) AddState(clip, clip.name);
                }
                return m_States;
            }
        }
        AnimationState AddState(AnimationClip c, string name)
        {
            var s = States.FirstOrDefault(x => x.name == name);
            if (s != null) return s;
            s = new AnimationState { name = name, clip = c, wrapMode = c.wrapMode != WrapMode.Default ? c.wrapMode : wrapMode };
            States.Add(s);
            return s;
        }
        AnimationState State(string name) => name == null ? null : States.FirstOrDefault(x => x.name == name);
        public AnimationState this[string name] => State(name);
        public bool isPlaying => States.Any(s => s.enabled);
        public bool IsPlaying(string name) => State(name)?.enabled == true;

        internal override void StandInAwake() { if (playAutomatically && clip != null && enabled) Play(); }
        internal override bool StandInTicks => true;
        internal override void StandInTick()
        {
            foreach (var s in States)
            {
                if (!s.enabled) continue;
                s.time += Time.deltaTime * s.speed;
                var mode = s.wrapMode != WrapMode.Default ? s.wrapMode : wrapMode;
                bool once = mode == WrapMode.Once || mode == WrapMode.Default;
                if (once && (s.speed >= 0 ? s.time >= s.length : s.time <= 0)) { s.enabled = false; s.time = 0; }
            }
        }

        public bool Play() => clip != null && Play(clip.name);
        public bool Play(string animation)
        {
            var s = State(animation);
            if (s == null && clip != null && clip.name == animation) s = AddState(clip, animation);
            if (s == null) { Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!\nPlease attach an animation clip with the name '" + animation + "' to this animation."); return false; }
            // PlayMode.StopSameLayer: the others stop; a state already playing is not rewound
            foreach (var o in States) if (o != s && o.layer == s.layer && o.enabled) { o.enabled = false; o.time = 0; }
            if (!s.enabled) { s.enabled = true; s.time = s.speed < 0 ? s.length : 0; }
            s.weight = 1f;
            return true;
        }
        /// <summary>
        /// The PlayMode is ignored, so StopAll behaves like StopSameLayer and leaves states on
        /// other layers playing.
        /// </summary>
        public bool Play(PlayMode mode) => Play();
        public bool Play(string animation, PlayMode mode) => Play(animation);
        /// <summary>
        /// Every CrossFade overload plays at once with no fade, and the other states on the layer
        /// stop immediately.
        /// </summary>
        public void CrossFade(string animation) => Play(animation);
        public void CrossFade(string animation, float fadeLength) => Play(animation);
        public void CrossFade(string animation, float fadeLength, PlayMode mode) => Play(animation);
        public AnimationState PlayQueued(string animation) => PlayQueued(animation, QueueMode.CompleteOthers);
        /// <summary>
        /// Nothing is queued. With CompleteOthers while any state plays, the state is returned
        /// without being played, whereas Unity queues a copy that starts when the others finish.
        /// </summary>
        public AnimationState PlayQueued(string animation, QueueMode queue) { if (!isPlaying || queue == QueueMode.PlayNow) Play(animation); return State(animation); }
        public AnimationState CrossFadeQueued(string animation) => PlayQueued(animation);
        public void Blend(string animation) => Blend(animation, 1f);
        /// <summary>
        /// The weight is set at once and fadeLength is ignored, whereas Unity fades the weight in.
        /// </summary>
        public void Blend(string animation, float targetWeight) { var s = State(animation); if (s != null) { if (!s.enabled) { s.enabled = true; s.time = 0; } s.weight = targetWeight; } }
        public void Blend(string animation, float targetWeight, float fadeLength) => Blend(animation, targetWeight);
        public void Stop() { foreach (var s in States) { s.enabled = false; s.time = 0; } }
        public void Stop(string name) { var s = State(name); if (s != null) { s.enabled = false; s.time = 0; } }
        public void Rewind() { foreach (var s in States) s.time = 0; }
        public void Rewind(string name) { var s = State(name); if (s != null) s.time = 0; }
        /// <summary>
        /// An empty body: no properties are posed.
        /// </summary>
        public void Sample() { }
        public void AddClip(AnimationClip clip, string newName)
        {
            if (clip == null) return;
            States.RemoveAll(s => s.name == newName);
            AddState(clip, newName);
        }
        /// <summary>
        /// firstFrame and lastFrame are ignored, so the whole clip is added under newName, whereas
        /// Unity makes a clip of just that frame range.
        /// </summary>
        public void AddClip(AnimationClip clip, string newName, int firstFrame, int lastFrame) => AddClip(clip, newName);
        public void RemoveClip(string clipName) { States.RemoveAll(s => s.name == clipName); }
        public void RemoveClip(AnimationClip clip) { States.RemoveAll(s => s.clip == clip); }
        public int GetClipCount() => States.Count;
        public AnimationClip GetClip(string name) => State(name)?.clip;
        public IEnumerator GetEnumerator() => States.ToList().GetEnumerator();
    }
    public enum AnimationCullingType { AlwaysAnimate, BasedOnRenderers }
}
