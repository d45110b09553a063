// Stands in for UnityEngine.ParticleSystem (with its modules, MinMaxCurve/MinMaxGradient, Burst, Particle) and ParticleSystemRenderer
// as plain holders: modules write through to the system; Play/Stop/Pause/Clear keep the playing state and time, Emit keeps particles
// alive for their start lifetime. Nothing is simulated or drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ParticleSystemCurveMode { Constant, Curve, TwoCurves, TwoConstants }
    public enum ParticleSystemGradientMode { Color, Gradient, TwoColors, TwoGradients, RandomColor }
    public enum ParticleSystemSimulationSpace { Local, World, Custom }
    public enum ParticleSystemScalingMode { Hierarchy, Local, Shape }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Mesh = 6, ConeVolume = 7, Circle = 10, SingleSidedEdge = 12, MeshRenderer = 13, SkinnedMeshRenderer = 14, BoxShell = 15, BoxEdge = 16, Donut = 17, Rectangle = 18, Sprite = 19, SpriteRenderer = 20 }
    public enum ParticleSystemRenderMode { Billboard, Stretch, HorizontalBillboard, VerticalBillboard, Mesh, None }
    public enum ParticleSystemStopAction { None, Disable, Destroy, Callback }
    public enum ParticleSystemCullingMode { Automatic, PauseAndCatchup, Pause, AlwaysSimulate }
    public enum ParticleSystemEmitterVelocityMode { Transform, Rigidbody }

    public sealed class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; }
        public Mesh mesh { get; set; }
        public Material trailMaterial { get; set; }
        public float lengthScale { get; set; } = 2f;
        public float velocityScale { get; set; }
        public float cameraVelocityScale { get; set; }
        public float maxParticleSize { get; set; } = 0.5f;
        public float minParticleSize { get; set; }
        public float sortingFudge { get; set; }
        public Vector3 pivot { get; set; }
    }

    public sealed class ParticleSystem : Component
    {
        [Serializable]
        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode; public float constant, constantMin, constantMax, curveMultiplier; public AnimationCurve curve, curveMin, curveMax;
            public MinMaxCurve(float constant) { mode = ParticleSystemCurveMode.Constant; this.constant = constant; constantMin = constantMax = constant; curveMultiplier = 1; curve = curveMin = curveMax = null; }
            public MinMaxCurve(float min, float max) { mode = ParticleSystemCurveMode.TwoConstants; constant = max; constantMin = min; constantMax = max; curveMultiplier = 1; curve = curveMin = curveMax = null; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) { mode = ParticleSystemCurveMode.Curve; constant = constantMin = constantMax = 0; curveMultiplier = multiplier; this.curve = curve; curveMin = null; curveMax = curve; }
            public MinMaxCurve(float multiplier, AnimationCurve min, AnimationCurve max) { mode = ParticleSystemCurveMode.TwoCurves; constant = constantMin = constantMax = 0; curveMultiplier = multiplier; curve = max; curveMin = min; curveMax = max; }
            public float Evaluate(float time) => Evaluate(time, 1f);
            public float Evaluate(float time, float lerpFactor)
            {
                switch (mode)
                {
                    case ParticleSystemCurveMode.Constant: return constant;
                    case ParticleSystemCurveMode.TwoConstants: return Mathf.Lerp(constantMin, constantMax, lerpFactor);
                    case ParticleSystemCurveMode.Curve: return (curve?.Evaluate(time) ?? 0f) * curveMultiplier;
                    default: return Mathf.Lerp(curveMin?.Evaluate(time) ?? 0f, curveMax?.Evaluate(time) ?? 0f, lerpFactor) * curveMultiplier;
                }
            }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }
        [Serializable]
        public struct MinMaxGradient
        {
            public ParticleSystemGradientMode mode; public Color color, colorMin, colorMax; public Gradient gradient, gradientMin, gradientMax;
            public MinMaxGradient(Color color) { mode = ParticleSystemGradientMode.Color; this.color = color; colorMin = colorMax = color; gradient = gradientMin = gradientMax = null; }
            public MinMaxGradient(Color min, Color max) { mode = ParticleSystemGradientMode.TwoColors; color = max; colorMin = min; colorMax = max; gradient = gradientMin = gradientMax = null; }
            public MinMaxGradient(Gradient gradient) { mode = ParticleSystemGradientMode.Gradient; color = colorMin = colorMax = Color.white; this.gradient = gradient; gradientMin = null; gradientMax = gradient; }
            public MinMaxGradient(Gradient min, Gradient max) { mode = ParticleSystemGradientMode.TwoGradients; color = colorMin = colorMax = Color.white; gradient = max; gradientMin = min; gradientMax = max; }
            public Color Evaluate(float time) => Evaluate(time, 1f);
            public Color Evaluate(float time, float lerpFactor)
            {
                switch (mode)
                {
                    case ParticleSystemGradientMode.Color: return color;
                    case ParticleSystemGradientMode.TwoColors: return Color.Lerp(colorMin, colorMax, lerpFactor);
                    case ParticleSystemGradientMode.Gradient: return gradient?.Evaluate(time) ?? Color.white;
                    default: return Color.Lerp(gradientMin?.Evaluate(time) ?? Color.white, gradientMax?.Evaluate(time) ?? Color.white, lerpFactor);
                }
            }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }
        [Serializable]
        public struct Burst
        {
            public float time; public MinMaxCurve count; public int cycleCount; public float repeatInterval; public float probability;
            public Burst(float time, short count) : this(time, new MinMaxCurve(count)) { }
            public Burst(float time, short minCount, short maxCount) : this(time, new MinMaxCurve(minCount, maxCount)) { }
            public Burst(float time, float count) : this(time, new MinMaxCurve(count)) { }
            public Burst(float time, MinMaxCurve count) { this.time = time; this.count = count; cycleCount = 1; repeatInterval = 0.01f; probability = 1; }
            public short minCount { get => (short)count.constantMin; set => count.constantMin = value; }
            public short maxCount { get => (short)count.constantMax; set => count.constantMax = value; }
        }
        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public Vector3 angularVelocity3D { get; set; }
            public float angularVelocity { get; set; }
            public Vector3 rotation3D { get; set; }
            public float rotation { get; set; }
            public float startSize { get; set; }
            public Vector3 startSize3D { get; set; }
            public Color32 startColor { get; set; }
            public float remainingLifetime { get; set; }
            public float startLifetime { get; set; }
            public uint randomSeed { get; set; }
            public Vector3 axisOfRotation { get; set; }
            /// <summary>
            /// These return the start values unchanged; Unity applies the over-lifetime and
            /// by-speed modules to give the current color and size.
            /// </summary>
            public Color32 GetCurrentColor(ParticleSystem system) => startColor;
            public float GetCurrentSize(ParticleSystem system) => startSize;
            public Vector3 GetCurrentSize3D(ParticleSystem system) => startSize3D;
        }
        public struct EmitParams
        {
            public Vector3? m_Position;
            public Vector3 position { get => m_Position ?? Vector3.zero; set => m_Position = value; }
            public Vector3 velocity { get; set; }
            public float startLifetime { get; set; }
            public float startSize { get; set; }
            public Color32 startColor { get; set; }
            public bool applyShapeToPosition { get; set; }
        }

        // ---- module data (class, so the module structs write through) ----
        [Serializable] internal sealed class Data
        {
            public float duration = 5f, simulationSpeed = 1f, gravityModifierMultiplier, startLifetimeMultiplier = 1, startSpeedMultiplier = 1, startSizeMultiplier = 1;
            public bool loop = true, playOnAwake = true, prewarm, startSize3D, startRotation3D, emissionEnabled = true, shapeEnabled = true, useUnscaledTime;
            public MinMaxCurve startDelay, startLifetime = 5f, startSpeed = 5f, startSize = 1f, startRotation, gravityModifier, rateOverTime = 10f, rateOverDistance;
            public MinMaxCurve startSizeX = 1f, startSizeY = 1f, startSizeZ = 1f;
            public MinMaxGradient startColor = Color.white;
            public int maxParticles = 1000;
            public ParticleSystemSimulationSpace simulationSpace;
            public ParticleSystemScalingMode scalingMode = ParticleSystemScalingMode.Local;
            public ParticleSystemStopAction stopAction;
            public ParticleSystemCullingMode cullingMode;
            public Transform customSimulationSpace;
            public List<Burst> bursts = new List<Burst>();
            public ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
            public float radius = 1f, angle = 25f, arc = 360f, radiusThickness = 1f, length = 5f, randomDirectionAmount, sphericalDirectionAmount;
            public Vector3 shapePosition, shapeRotation, shapeScale = Vector3.one, boxThickness;
            public Mesh mesh; public MeshRenderer meshRenderer; public SkinnedMeshRenderer skinnedMeshRenderer;
            public Dictionary<string, object> extra = new Dictionary<string, object>();
        }
        internal Data d = new Data();
        public struct MainModule
        {
            internal Data d;
            public bool enabled { get => true; set { } }
            public float duration { get => d.duration; set => d.duration = value; }
            public bool loop { get => d.loop; set => d.loop = value; }
            public bool prewarm { get => d.prewarm; set => d.prewarm = value; }
            public bool playOnAwake { get => d.playOnAwake; set => d.playOnAwake = value; }
            public MinMaxCurve startDelay { get => d.startDelay; set => d.startDelay = value; }
            /// <summary>
            /// Reads and writes the constant field whatever the curve mode; in Unity the multiplier
            /// scales the curve in every mode and equals the constant only in Constant mode.
            /// </summary>
            public float startDelayMultiplier { get => d.startDelay.constant; set => d.startDelay.constant = value; }
            public MinMaxCurve startLifetime { get => d.startLifetime; set => d.startLifetime = value; }
            public float startLifetimeMultiplier { get => d.startLifetimeMultiplier; set => d.startLifetimeMultiplier = value; }
            public MinMaxCurve startSpeed { get => d.startSpeed; set => d.startSpeed = value; }
            public float startSpeedMultiplier { get => d.startSpeedMultiplier; set => d.startSpeedMultiplier = value; }
            public bool startSize3D { get => d.startSize3D; set => d.startSize3D = value; }
            public MinMaxCurve startSize { get => d.startSize; set => d.startSize = value; }
            public float startSizeMultiplier { get => d.startSizeMultiplier; set => d.startSizeMultiplier = value; }
            public MinMaxCurve startSizeX { get => d.startSizeX; set => d.startSizeX = value; }
            public MinMaxCurve startSizeY { get => d.startSizeY; set => d.startSizeY = value; }
            public MinMaxCurve startSizeZ { get => d.startSizeZ; set => d.startSizeZ = value; }
            public bool startRotation3D { get => d.startRotation3D; set => d.startRotation3D = value; }
            public MinMaxCurve startRotation { get => d.startRotation; set => d.startRotation = value; }
            public MinMaxGradient startColor { get => d.startColor; set => d.startColor = value; }
            public MinMaxCurve gravityModifier { get => d.gravityModifier; set => d.gravityModifier = value; }
            public float gravityModifierMultiplier { get => d.gravityModifierMultiplier; set => d.gravityModifierMultiplier = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => d.simulationSpace; set => d.simulationSpace = value; }
            public Transform customSimulationSpace { get => d.customSimulationSpace; set => d.customSimulationSpace = value; }
            public float simulationSpeed { get => d.simulationSpeed; set => d.simulationSpeed = value; }
            public bool useUnscaledTime { get => d.useUnscaledTime; set => d.useUnscaledTime = value; }
            public ParticleSystemScalingMode scalingMode { get => d.scalingMode; set => d.scalingMode = value; }
            public int maxParticles { get => d.maxParticles; set => d.maxParticles = value; }
            public ParticleSystemStopAction stopAction { get => d.stopAction; set => d.stopAction = value; }
            public ParticleSystemCullingMode cullingMode { get => d.cullingMode; set => d.cullingMode = value; }
        }
        public struct EmissionModule
        {
            internal Data d;
            public bool enabled { get => d.emissionEnabled; set => d.emissionEnabled = value; }
            public MinMaxCurve rateOverTime { get => d.rateOverTime; set => d.rateOverTime = value; }
            /// <summary>
            /// As with startDelayMultiplier, this is the constant field itself, not a scale applied
            /// to curves as in Unity.
            /// </summary>
            public float rateOverTimeMultiplier { get => d.rateOverTime.constant; set => d.rateOverTime.constant = value; }
            public MinMaxCurve rateOverDistance { get => d.rateOverDistance; set => d.rateOverDistance = value; }
            public float rateOverDistanceMultiplier { get => d.rateOverDistance.constant; set => d.rateOverDistance.constant = value; }
            public MinMaxCurve rate { get => d.rateOverTime; set => d.rateOverTime = value; }
            public int burstCount { get => d.bursts.Count; set { while (d.bursts.Count > value) d.bursts.RemoveAt(d.bursts.Count - 1); while (d.bursts.Count < value) d.bursts.Add(new Burst(0, 30f)); } }
            public void SetBursts(Burst[] bursts) { d.bursts = bursts.ToList(); }
            public void SetBursts(Burst[] bursts, int size) { d.bursts = bursts.Take(size).ToList(); }
            public int GetBursts(Burst[] bursts) { int n = Math.Min(bursts.Length, d.bursts.Count); for (int i = 0; i < n; i++) bursts[i] = d.bursts[i]; return n; }
            public Burst GetBurst(int index) => d.bursts[index];
            public void SetBurst(int index, Burst burst) { d.bursts[index] = burst; }
        }
        public struct ShapeModule
        {
            internal Data d;
            public bool enabled { get => d.shapeEnabled; set => d.shapeEnabled = value; }
            public ParticleSystemShapeType shapeType { get => d.shapeType; set => d.shapeType = value; }
            public float radius { get => d.radius; set => d.radius = value; }
            public float radiusThickness { get => d.radiusThickness; set => d.radiusThickness = value; }
            public float angle { get => d.angle; set => d.angle = value; }
            public float arc { get => d.arc; set => d.arc = value; }
            public float length { get => d.length; set => d.length = value; }
            public Vector3 position { get => d.shapePosition; set => d.shapePosition = value; }
            public Vector3 rotation { get => d.shapeRotation; set => d.shapeRotation = value; }
            public Vector3 scale { get => d.shapeScale; set => d.shapeScale = value; }
            public Vector3 boxThickness { get => d.boxThickness; set => d.boxThickness = value; }
            public Mesh mesh { get => d.mesh; set => d.mesh = value; }
            public MeshRenderer meshRenderer { get => d.meshRenderer; set => d.meshRenderer = value; }
            public SkinnedMeshRenderer skinnedMeshRenderer { get => d.skinnedMeshRenderer; set => d.skinnedMeshRenderer = value; }
            public float randomDirectionAmount { get => d.randomDirectionAmount; set => d.randomDirectionAmount = value; }
            public float sphericalDirectionAmount { get => d.sphericalDirectionAmount; set => d.sphericalDirectionAmount = value; }
        }
        /// <summary>Modules without state the game reads back keep their values in one bag, by name.</summary>
        public struct GenericModule
        {
            internal Data d; internal string prefix;
            T G<T>(string n, T def) => d.extra.TryGetValue(prefix + n, out var v) && v is T t ? t : def;
            void S(string n, object v) => d.extra[prefix + n] = v;
            public bool enabled { get => G("enabled", false); set => S("enabled", value); }
            public MinMaxGradient color { get => G("color", new MinMaxGradient(Color.white)); set => S("color", value); }
            public MinMaxCurve size { get => G("size", new MinMaxCurve(1f)); set => S("size", value); }
            public float sizeMultiplier { get => G("sizeMultiplier", 1f); set => S("sizeMultiplier", value); }
            public MinMaxCurve x { get => G("x", new MinMaxCurve(0f)); set => S("x", value); }
            public MinMaxCurve y { get => G("y", new MinMaxCurve(0f)); set => S("y", value); }
            public MinMaxCurve z { get => G("z", new MinMaxCurve(0f)); set => S("z", value); }
            public float xMultiplier { get => G("xMultiplier", 1f); set => S("xMultiplier", value); }
            public float yMultiplier { get => G("yMultiplier", 1f); set => S("yMultiplier", value); }
            public float zMultiplier { get => G("zMultiplier", 1f); set => S("zMultiplier", value); }
            public ParticleSystemSimulationSpace space { get => G("space", ParticleSystemSimulationSpace.Local); set => S("space", value); }
            public MinMaxCurve strength { get => G("strength", new MinMaxCurve(1f)); set => S("strength", value); }
            public float strengthMultiplier { get => G("strengthMultiplier", 1f); set => S("strengthMultiplier", value); }
            public MinMaxCurve frequency { get => G("frequency", new MinMaxCurve(0.5f)); set => S("frequency", value); }
            public MinMaxCurve lifetime { get => G("lifetime", new MinMaxCurve(1f)); set => S("lifetime", value); }
            public float ratio { get => G("ratio", 1f); set => S("ratio", value); }
            public MinMaxCurve widthOverTrail { get => G("widthOverTrail", new MinMaxCurve(1f)); set => S("widthOverTrail", value); }
            public MinMaxGradient colorOverLifetime { get => G("colorOverLifetime", new MinMaxGradient(Color.white)); set => S("colorOverLifetime", value); }
            public MinMaxGradient colorOverTrail { get => G("colorOverTrail", new MinMaxGradient(Color.white)); set => S("colorOverTrail", value); }
            public int numTilesX { get => G("numTilesX", 1); set => S("numTilesX", value); }
            public int numTilesY { get => G("numTilesY", 1); set => S("numTilesY", value); }
            public MinMaxCurve frameOverTime { get => G("frameOverTime", new MinMaxCurve(0f)); set => S("frameOverTime", value); }
            public MinMaxCurve limit { get => G("limit", new MinMaxCurve(1f)); set => S("limit", value); }
            public float dampen { get => G("dampen", 0f); set => S("dampen", value); }
            public MinMaxCurve bounce { get => G("bounce", new MinMaxCurve(0f)); set => S("bounce", value); }
            public LayerMask collidesWith { get => G("collidesWith", (LayerMask)(-1)); set => S("collidesWith", value); }
            public float multiplier { get => G("multiplier", 1f); set => S("multiplier", value); }
        }
        public MainModule main => new MainModule { d = d };
        public EmissionModule emission => new EmissionModule { d = d };
        public ShapeModule shape => new ShapeModule { d = d };
        public GenericModule colorOverLifetime => new GenericModule { d = d, prefix = "col." };
        public GenericModule sizeOverLifetime => new GenericModule { d = d, prefix = "sol." };
        public GenericModule velocityOverLifetime => new GenericModule { d = d, prefix = "vol." };
        public GenericModule limitVelocityOverLifetime => new GenericModule { d = d, prefix = "lvol." };
        public GenericModule forceOverLifetime => new GenericModule { d = d, prefix = "fol." };
        public GenericModule rotationOverLifetime => new GenericModule { d = d, prefix = "rol." };
        public GenericModule colorBySpeed => new GenericModule { d = d, prefix = "cbs." };
        public GenericModule sizeBySpeed => new GenericModule { d = d, prefix = "sbs." };
        public GenericModule noise => new GenericModule { d = d, prefix = "noise." };
        public GenericModule trails => new GenericModule { d = d, prefix = "trails." };
        public GenericModule textureSheetAnimation => new GenericModule { d = d, prefix = "tsa." };
        public GenericModule collision => new GenericModule { d = d, prefix = "collision." };
        public GenericModule lights => new GenericModule { d = d, prefix = "lights." };
        public GenericModule inheritVelocity => new GenericModule { d = d, prefix = "iv." };
        public GenericModule externalForces => new GenericModule { d = d, prefix = "ef." };
        public GenericModule subEmitters => new GenericModule { d = d, prefix = "sub." };

        // ---- legacy properties ----
        public float duration => d.duration;
        public bool loop { get => d.loop; set => d.loop = value; }
        public bool playOnAwake { get => d.playOnAwake; set => d.playOnAwake = value; }
        public float startDelay { get => d.startDelay.constant; set => d.startDelay = value; }
        public float startLifetime { get => d.startLifetime.constant; set => d.startLifetime = value; }
        public float startSpeed { get => d.startSpeed.constant; set => d.startSpeed = value; }
        public float startSize { get => d.startSize.constant; set => d.startSize = value; }
        public Color startColor { get => d.startColor.color; set => d.startColor = value; }
        public float startRotation { get => d.startRotation.constant; set => d.startRotation = value; }
        public float gravityModifier { get => d.gravityModifier.constant; set => d.gravityModifier = value; }
        public float emissionRate { get => d.rateOverTime.constant; set => d.rateOverTime = value; }
        public bool enableEmission { get => d.emissionEnabled; set => d.emissionEnabled = value; }
        public int maxParticles { get => d.maxParticles; set => d.maxParticles = value; }
        public float playbackSpeed { get => d.simulationSpeed; set => d.simulationSpeed = value; }
        public ParticleSystemSimulationSpace simulationSpace { get => d.simulationSpace; set => d.simulationSpace = value; }
        public uint randomSeed { get; set; }
        public bool useAutoRandomSeed { get; set; } = true;

        // ---- state ----
        [NonSerialized] bool m_Playing, m_Paused, m_Emitting; [NonSerialized] float m_Start, m_PausedAt;
        [NonSerialized] readonly List<Particle> m_Particles = new List<Particle>(); [NonSerialized] float m_ParticlesAt;
        float Now => d.useUnscaledTime ? Time.unscaledTime : Time.time;
        float Elapsed => (m_Paused ? m_PausedAt : Now - m_Start) * d.simulationSpeed;
        float MaxLife => d.startLifetime.mode == ParticleSystemCurveMode.TwoConstants ? d.startLifetime.constantMax : d.startLifetime.constant;
        public float time { get => m_Playing || m_Paused ? (d.loop ? Mathf.Repeat(Elapsed, Math.Max(1e-4f, d.duration)) : Math.Min(Elapsed, d.duration)) : 0f; set { m_Start = Now - value / Math.Max(1e-4f, d.simulationSpeed); } }
        public bool isPlaying => m_Playing && !m_Paused && (d.loop && m_Emitting || Elapsed < (m_Emitting ? d.duration : 0f) + MaxLife || particleCount > 0) && gameObject.activeInHierarchy;
        public bool isEmitting => m_Playing && m_Emitting && !m_Paused && (d.loop || Elapsed < d.duration);
        public bool isStopped => !m_Playing && !m_Paused;
        public bool isPaused => m_Paused;
        public int particleCount { get { Age(); return m_Particles.Count; } }
        void Age()
        {
            float now = Now, dt = now - m_ParticlesAt; m_ParticlesAt = now;
            if (dt <= 0 || m_Paused) return;
            for (int i = m_Particles.Count - 1; i >= 0; i--) { var p = m_Particles[i]; p.remainingLifetime -= dt * d.simulationSpeed; if (p.remainingLifetime <= 0) m_Particles.RemoveAt(i); else m_Particles[i] = p; }
        }
        IEnumerable<ParticleSystem> Family(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        internal override void StandInAwake() { if (d.playOnAwake) PlaySelf(); }
        void PlaySelf() { if (m_Paused) { m_Start = Now - m_PausedAt; m_Paused = false; return; } if (!m_Playing || !m_Emitting) { m_Start = Now; } m_Playing = true; m_Emitting = true; }
        public void Play() => Play(true);
        public void Play(bool withChildren) { foreach (var p in Family(withChildren)) p.PlaySelf(); }
        public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool withChildren) => Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (var p in Family(withChildren))
            {
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) { p.m_Particles.Clear(); p.m_Playing = false; }
                p.m_Emitting = false; p.m_Paused = false;
                if (p.m_Particles.Count == 0) p.m_Playing = false;
            }
        }
        public void Pause() => Pause(true);
        public void Pause(bool withChildren) { foreach (var p in Family(withChildren)) if (p.m_Playing && !p.m_Paused) { p.m_PausedAt = p.Now - p.m_Start; p.m_Paused = true; } }
        public void Clear() => Clear(true);
        public void Clear(bool withChildren) { foreach (var p in Family(withChildren)) p.m_Particles.Clear(); }
        public bool IsAlive() => IsAlive(true);
        public bool IsAlive(bool withChildren) => Family(withChildren).Any(p => p.isPlaying || p.particleCount > 0);
        public void Simulate(float t) => Simulate(t, true, true, true);
        public void Simulate(float t, bool withChildren) => Simulate(t, withChildren, true, true);
        public void Simulate(float t, bool withChildren, bool restart) => Simulate(t, withChildren, restart, true);
        /// <summary>
        /// Nothing is simulated here: each system is marked playing and paused with t as its
        /// elapsed time, and restart only decides whether particles are cleared; with restart false
        /// Unity advances from the current time by t rather than setting the time to t.
        /// </summary>
        public void Simulate(float t, bool withChildren, bool restart, bool fixedTimeStep) { foreach (var p in Family(withChildren)) { if (restart) { p.m_Particles.Clear(); } p.m_Playing = true; p.m_Paused = true; p.m_PausedAt = t; } }
        public void Emit(int count)
        {
            Age();
            for (int i = 0; i < count && m_Particles.Count < d.maxParticles; i++)
                m_Particles.Add(new Particle { position = transform.position, startLifetime = d.startLifetime.Evaluate(0, Random.value), remainingLifetime = d.startLifetime.Evaluate(0, Random.value), startSize = d.startSize.Evaluate(0, Random.value), startColor = d.startColor.Evaluate(0, Random.value) });
            if (!m_Playing) { m_Playing = true; m_Emitting = false; m_Start = Now; }
        }
        public void Emit(EmitParams emitParams, int count)
        {
            Age();
            for (int i = 0; i < count && m_Particles.Count < d.maxParticles; i++)
                m_Particles.Add(new Particle { position = emitParams.m_Position ?? transform.position, velocity = emitParams.velocity, startLifetime = emitParams.startLifetime > 0 ? emitParams.startLifetime : d.startLifetime.constant, remainingLifetime = emitParams.startLifetime > 0 ? emitParams.startLifetime : d.startLifetime.constant, startSize = emitParams.startSize > 0 ? emitParams.startSize : d.startSize.constant, startColor = emitParams.startColor });
            if (!m_Playing) { m_Playing = true; m_Emitting = false; m_Start = Now; }
        }
        public void Emit(Vector3 position, Vector3 velocity, float size, float lifetime, Color32 color) => Emit(new EmitParams { position = position, velocity = velocity, startSize = size, startLifetime = lifetime, startColor = color }, 1);
        public int GetParticles(Particle[] particles) { Age(); int n = Math.Min(particles.Length, m_Particles.Count); for (int i = 0; i < n; i++) particles[i] = m_Particles[i]; return n; }
        public int GetParticles(Particle[] particles, int size) { Age(); int n = Math.Min(Math.Min(size, particles.Length), m_Particles.Count); for (int i = 0; i < n; i++) particles[i] = m_Particles[i]; return n; }
        public void SetParticles(Particle[] particles) => SetParticles(particles, particles.Length);
        public void SetParticles(Particle[] particles, int size) { m_Particles.Clear(); for (int i = 0; i < Math.Min(size, particles.Length); i++) if (particles[i].remainingLifetime > 0) m_Particles.Add(particles[i]); m_ParticlesAt = Now; }
        /// <summary>
        /// Does nothing in this stub; Unity emits from the sub-emitter at that index.
        /// </summary>
        public void TriggerSubEmitter(int subEmitterIndex) { }
    }

    public sealed class ParticleSystemForceField : Behaviour { public float startRange { get; set; } public float endRange { get; set; } = 1f; }
}
