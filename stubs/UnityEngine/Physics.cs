// Stands in for UnityEngine's 3D physics, plainly (no solver): colliders as world-space shapes (sphere, box, capsule; a mesh
// collider as its triangles, PhysicsMesh.cs, or its bounds box when convex), Physics queries with layer masks and trigger handling,
// Rigidbody integration in the fixed step, and trigger/collision messages between overlapping colliders.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
    /// <summary>
    /// Colliders turn their components into cached world-space Shape values and recompute one only
    /// when its transform chain signature, its own settings or its mesh version changes.
    /// PhysicsGrid files each live collider into the cells of its layer's uniform grid and applies
    /// queued moves, edits and mesh changes only when the next query flushes it. Each Physics query
    /// takes candidates from the grid, filters them by layer mask, trigger rule and liveness, and
    /// then runs the collider's own Cast or Overlaps. Step moves every active Rigidbody first, then
    /// finds overlapping pairs in which at least one collider belongs to a body. It compares these
    /// pairs with the previous step's set to choose between Enter, Stay and Exit messages.
    /// </summary>
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }
    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }
    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }
    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
        FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
    }
    public enum PhysicMaterialCombine { Average, Minimum = 2, Multiply = 1, Maximum = 3 }
    public class PhysicMaterial : Object
    {
        public PhysicMaterial() { }
        public PhysicMaterial(string name) { this.name = name; }
        public float dynamicFriction { get; set; } = 0.6f;
        public float staticFriction { get; set; } = 0.6f;
        public float bounciness { get; set; }
        public PhysicMaterialCombine frictionCombine { get; set; }
        public PhysicMaterialCombine bounceCombine { get; set; }
    }

    public struct RaycastHit
    {
        internal Collider m_Collider; internal Vector3 m_Point, m_Normal; internal float m_Distance; internal int m_FaceID1;   // triangle index + 1 (0: none)
        public Vector3 point { get => m_Point; set => m_Point = value; }
        public Vector3 normal { get => m_Normal; set => m_Normal = value; }
        public float distance { get => m_Distance; set => m_Distance = value; }
        public Collider collider => m_Collider;
        public Rigidbody rigidbody => m_Collider != null ? m_Collider.attachedRigidbody : null;
        public Transform transform { get { var rb = rigidbody; return rb != null ? rb.transform : m_Collider != null ? m_Collider.transform : null; } }
        public Vector3 barycentricCoordinate { get; set; }
        public int triangleIndex => m_FaceID1 - 1;
        /// <summary>
        /// This and lightmapCoord are always zero in this stub, even for mesh collider hits, while
        /// Unity interpolates the hit triangle's texture or lightmap coordinates.
        /// </summary>
        public Vector2 textureCoord => Vector2.zero;
        public Vector2 lightmapCoord => Vector2.zero;
    }

    public struct ContactPoint
    {
        internal Vector3 m_Point, m_Normal; internal Collider m_This, m_Other; internal float m_Separation;
        public Vector3 point => m_Point;
        public Vector3 normal => m_Normal;
        public Collider thisCollider => m_This;
        public Collider otherCollider => m_Other;
        public float separation => m_Separation;
    }

    public class Collision
    {
        internal Collider m_Collider; internal Rigidbody m_Rigidbody; internal Vector3 m_RelativeVelocity; internal ContactPoint[] m_Contacts = new ContactPoint[0]; internal Vector3 m_Impulse;
        public Collider collider => m_Collider;
        public Rigidbody rigidbody => m_Rigidbody;
        public GameObject gameObject => m_Rigidbody != null ? m_Rigidbody.gameObject : m_Collider?.gameObject;
        public Transform transform => gameObject?.transform;
        public Vector3 relativeVelocity => m_RelativeVelocity;
        public ContactPoint[] contacts => m_Contacts;
        public int contactCount => m_Contacts.Length;
        public ContactPoint GetContact(int index) => m_Contacts[index];
        public int GetContacts(ContactPoint[] contacts) { int n = Math.Min(contacts.Length, m_Contacts.Length); Array.Copy(m_Contacts, contacts, n); return n; }
        public int GetContacts(List<ContactPoint> contacts) { contacts.Clear(); contacts.AddRange(m_Contacts); return m_Contacts.Length; }
        /// <summary>
        /// Nothing in this stub sets m_Impulse, so this is always zero, while Unity reports the
        /// total impulse applied to resolve the contact.
        /// </summary>
        public Vector3 impulse => m_Impulse;
    }

    /// <summary>A collider's shape in world space: a sphere, a capsule (segment a-b with radius) or an oriented box.</summary>
    internal struct Shape
    {
        public enum Kind { None, Sphere, Capsule, Box }
        public Kind kind; public Vector3 c, a, b; public float r; public Vector3 u0, u1, u2, e;
        public Bounds bounds;
        public Vector3 Axis(int i) => i == 0 ? u0 : i == 1 ? u1 : u2;
        public static Shape Sphere(Vector3 c, float r) => new Shape { kind = Kind.Sphere, c = c, r = r, bounds = new Bounds(c, Vector3.one * 2 * r) };
        public static Shape Capsule(Vector3 a, Vector3 b, float r)
        {
            var bd = new Bounds(a, Vector3.one * 2 * r); bd.Encapsulate(new Bounds(b, Vector3.one * 2 * r));
            return new Shape { kind = Kind.Capsule, a = a, b = b, c = (a + b) * 0.5f, r = r, bounds = bd };
        }
        public static Shape Box(Vector3 c, Vector3 u0, Vector3 u1, Vector3 u2, Vector3 e)
        {
            var ext = new Vector3(Math.Abs(u0.x) * e.x + Math.Abs(u1.x) * e.y + Math.Abs(u2.x) * e.z, Math.Abs(u0.y) * e.x + Math.Abs(u1.y) * e.y + Math.Abs(u2.y) * e.z, Math.Abs(u0.z) * e.x + Math.Abs(u1.z) * e.y + Math.Abs(u2.z) * e.z);
            return new Shape { kind = Kind.Box, c = c, u0 = u0, u1 = u1, u2 = u2, e = e, bounds = new Bounds(c, ext * 2) };
        }
        public static Shape FromMatrix(Matrix4x4 m, Vector3 center, Vector3 size)
        {
            Vector3 c0 = m.GetColumn(0), c1 = m.GetColumn(1), c2 = m.GetColumn(2);
            float s0 = c0.magnitude, s1 = c1.magnitude, s2 = c2.magnitude;
            return Box(m.MultiplyPoint3x4(center), s0 > 0 ? c0 / s0 : Vector3.right, s1 > 0 ? c1 / s1 : Vector3.up, s2 > 0 ? c2 / s2 : Vector3.forward,
                new Vector3(Math.Abs(size.x) * 0.5f * s0, Math.Abs(size.y) * 0.5f * s1, Math.Abs(size.z) * 0.5f * s2));
        }
        internal static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            var ab = b - a; float l = Vector3.Dot(ab, ab); if (l < 1e-12f) return a;
            return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / l);
        }
        public Vector3 Closest(Vector3 p)
        {
            switch (kind)
            {
                case Kind.Sphere: { var d = p - c; float m = d.magnitude; return m <= r ? p : c + d / m * r; }
                case Kind.Capsule: { var q = ClosestOnSegment(a, b, p); var d = p - q; float m = d.magnitude; return m <= r ? p : q + d / m * r; }
                case Kind.Box:
                    {
                        var d = p - c;
                        return c + u0 * Mathf.Clamp(Vector3.Dot(d, u0), -e.x, e.x) + u1 * Mathf.Clamp(Vector3.Dot(d, u1), -e.y, e.y) + u2 * Mathf.Clamp(Vector3.Dot(d, u2), -e.z, e.z);
                    }
            }
            return p;
        }
        public float Distance(Vector3 p) => (Closest(p) - p).magnitude;
        public bool Contains(Vector3 p) => kind != Kind.None && (Closest(p) - p).sqrMagnitude < 1e-10f;

        /// <summary>Ray against the shape grown by <paramref name="grow"/> (sphere casts); no hit when the ray starts inside.</summary>
        public bool Raycast(Vector3 o, Vector3 d, float maxDist, float grow, out float t, out Vector3 normal)
        {
            t = 0; normal = Vector3.zero;
            switch (kind)
            {
                case Kind.Sphere:
                    {
                        float R = r + grow; var oc = o - c; float B = Vector3.Dot(oc, d), C = Vector3.Dot(oc, oc) - R * R;
                        if (C < 0) return false;
                        float h = B * B - C; if (h < 0) return false;
                        t = -B - (float)Math.Sqrt(h); if (t < 0 || t > maxDist) return false;
                        normal = (o + d * t - c).normalized; return true;
                    }
                case Kind.Capsule:
                    {
                        float R = r + grow;
                        if ((ClosestOnSegment(a, b, o) - o).sqrMagnitude < R * R) return false;
                        var ba = b - a; var oa = o - a;
                        float baba = Vector3.Dot(ba, ba), bard = Vector3.Dot(ba, d), baoa = Vector3.Dot(ba, oa), rdoa = Vector3.Dot(d, oa), oaoa = Vector3.Dot(oa, oa);
                        float A = baba - bard * bard, B = baba * rdoa - baoa * bard, C = baba * oaoa - baoa * baoa - R * R * baba;
                        float h = B * B - A * C; float tt = -1;
                        if (h >= 0 && A > 1e-9f)
                        {
                            tt = (-B - (float)Math.Sqrt(h)) / A; float y = baoa + tt * bard;
                            if (!(y > 0 && y < baba)) tt = -1;
                        }
                        if (tt < 0)
                        {
                            float best = float.MaxValue;
                            foreach (var cc in new[] { a, b })
                            {
                                var oc = o - cc; float Bs = Vector3.Dot(d, oc), Cs = Vector3.Dot(oc, oc) - R * R, hs = Bs * Bs - Cs;
                                if (hs >= 0) { float ts = -Bs - (float)Math.Sqrt(hs); if (ts >= 0 && ts < best) best = ts; }
                            }
                            if (best == float.MaxValue) return false;
                            tt = best;
                        }
                        if (tt < 0 || tt > maxDist) return false;
                        t = tt; var p = o + d * t; normal = (p - ClosestOnSegment(a, b, p)).normalized; return true;
                    }
                case Kind.Box:
                    {
                        var rel = o - c; float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity; int axis = -1; float sign = 1;
                        bool inside = true;
                        for (int i = 0; i < 3; i++)
                        {
                            var u = Axis(i); float ext = e[i] + grow, ro = Vector3.Dot(rel, u), rd = Vector3.Dot(d, u);
                            if (Math.Abs(ro) > ext) inside = false;
                            if (Math.Abs(rd) < 1e-9f) { if (Math.Abs(ro) > ext) return false; continue; }
                            float t1 = (-ext - ro) / rd, t2 = (ext - ro) / rd; float s = -1;
                            if (t1 > t2) { var tmp = t1; t1 = t2; t2 = tmp; s = 1; }
                            if (t1 > tmin) { tmin = t1; axis = i; sign = s; }
                            if (t2 < tmax) tmax = t2;
                            if (tmin > tmax) return false;
                        }
                        if (inside || axis < 0 || tmin < 0 || tmin > maxDist) return false;
                        t = tmin; normal = Axis(axis) * sign; return true;
                    }
            }
            return false;
        }

        public static bool Overlap(in Shape A, in Shape B)
        {
            if (A.kind == Kind.None || B.kind == Kind.None) return false;
            if (!A.bounds.Intersects(B.bounds)) return false;
            if (A.kind == Kind.Sphere) return B.Distance(A.c) <= A.r;
            if (B.kind == Kind.Sphere) return A.Distance(B.c) <= B.r;
            if (A.kind == Kind.Capsule) return SegmentDistance(A.a, A.b, B) <= A.r;
            if (B.kind == Kind.Capsule) return SegmentDistance(B.a, B.b, A) <= B.r;
            return BoxBox(A, B);
        }
        static float SegmentDistance(Vector3 a, Vector3 b, in Shape s)
        {
            float best = float.MaxValue, bestT = 0;
            for (int i = 0; i <= 8; i++) { float t = i / 8f; float d = s.Distance(Vector3.Lerp(a, b, t)); if (d < best) { best = d; bestT = t; } }
            float lo = Math.Max(0, bestT - 0.125f), hi = Math.Min(1, bestT + 0.125f);
            for (int k = 0; k < 20; k++)
            {
                float m1 = lo + (hi - lo) / 3, m2 = hi - (hi - lo) / 3;
                if (s.Distance(Vector3.Lerp(a, b, m1)) < s.Distance(Vector3.Lerp(a, b, m2))) hi = m2; else lo = m1;
            }
            return Math.Min(best, s.Distance(Vector3.Lerp(a, b, (lo + hi) / 2)));
        }
        static bool BoxBox(in Shape A, in Shape B)
        {
            var axes = new List<Vector3> { A.u0, A.u1, A.u2, B.u0, B.u1, B.u2 };
            for (int i = 0; i < 3; i++) for (int j = 0; j < 3; j++) { var x = Vector3.Cross(A.Axis(i), B.Axis(j)); if (x.sqrMagnitude > 1e-8f) axes.Add(x.normalized); }
            var d = B.c - A.c;
            foreach (var ax in axes)
            {
                float ra = A.e.x * Math.Abs(Vector3.Dot(A.u0, ax)) + A.e.y * Math.Abs(Vector3.Dot(A.u1, ax)) + A.e.z * Math.Abs(Vector3.Dot(A.u2, ax));
                float rb = B.e.x * Math.Abs(Vector3.Dot(B.u0, ax)) + B.e.y * Math.Abs(Vector3.Dot(B.u1, ax)) + B.e.z * Math.Abs(Vector3.Dot(B.u2, ax));
                if (Math.Abs(Vector3.Dot(d, ax)) > ra + rb) return false;
            }
            return true;
        }
    }


    /// <summary>Broadphase: colliders bucketed by their world bounds in a uniform grid. Transforms and colliders that change are
    /// re-bucketed lazily before the next query; liveness, layers and the exact shape tests are checked per candidate.</summary>
    internal static class PhysicsGrid
    {
        const float Cell = 10f;
        const int MaxCellsPerCollider = 512;
        // One grid per layer (a query walks only the layers of its mask); a collider sits in the grid of its layer as of insertion,
        // and a layer change re-buckets it (LayerChanged).
        static readonly Dictionary<long, List<Collider>>[] layerCells = new Dictionary<long, List<Collider>>[32];
        static int usedLayers;
        static readonly HashSet<Collider> big = new HashSet<Collider>();
        static readonly HashSet<Collider> dirty = new HashSet<Collider>();
        static readonly HashSet<Transform> moved = new HashSet<Transform>();
        static int stamp;
        static Vector3Int worldMin = new Vector3Int(int.MaxValue, int.MaxValue, int.MaxValue), worldMax = new Vector3Int(int.MinValue, int.MinValue, int.MinValue);
        internal static int colliderCount;
        static long Key(int x, int y, int z) => ((long)(x & 0x1FFFFF)) | ((long)(y & 0x1FFFFF) << 21) | ((long)(z & 0x1FFFFF) << 42);
        static int C(float v) => (int)Math.Floor(v / Cell);
        internal static void Added(Collider c) { colliderCount++; dirty.Add(c); }
        internal static void Changed(Collider c) { if (c.m_Cells != null || c.m_InBig || colliderCount > 0) dirty.Add(c); }
        internal static int moves;   // bumped on every transform change: a collider whose cache saw the current count skips its chain walk
        internal static void LayerChanged(GameObject go)
        {
            if (colliderCount == 0) return;
            foreach (var comp in go.components) if (comp is Collider c && (c.m_Cells != null || c.m_InBig)) dirty.Add(c);
        }
        internal static void Moved(Transform t) { moves++; if (colliderCount > 0) moved.Add(t); }
        internal static void Reset() { foreach (var d in layerCells) d?.Clear(); usedLayers = 0; big.Clear(); dirty.Clear(); moved.Clear(); colliderCount = 0; MeshCollider.all.Clear(); worldMin = new Vector3Int(int.MaxValue, int.MaxValue, int.MaxValue); worldMax = new Vector3Int(int.MinValue, int.MinValue, int.MinValue); }
        static void Remove(Collider c)
        {
            if (c.m_InBig) { big.Remove(c); c.m_InBig = false; }
            if (c.m_Cells != null)
            {
                var cells = layerCells[c.m_GridLayer];
                foreach (var k in c.m_Cells)
                    if (cells.TryGetValue(k, out var l))
                        for (int i = 0; i < l.Count; i++) if (ReferenceEquals(l[i], c)) { l.RemoveAt(i); break; }
                c.m_Cells = null;
            }
        }
        static void Insert(Collider c)
        {
            Remove(c);
            if (c.destroyed || c.gameObject == null) return;
            var s = c.GetShape(); if (s.kind == Shape.Kind.None) { big.Add(c); c.m_InBig = true; return; }
            var mn = s.bounds.min; var mx = s.bounds.max;
            int x0 = C(mn.x), y0 = C(mn.y), z0 = C(mn.z), x1 = C(mx.x), y1 = C(mx.y), z1 = C(mx.z);
            long n = (long)(x1 - x0 + 1) * (y1 - y0 + 1) * (z1 - z0 + 1);
            if (n > MaxCellsPerCollider || n <= 0) { big.Add(c); c.m_InBig = true; return; }
            c.m_Cells = new List<long>((int)n);
            int layer = c.gameObject.layer & 31; c.m_GridLayer = layer; usedLayers |= 1 << layer;
            var cells = layerCells[layer] ??= new Dictionary<long, List<Collider>>();
            for (int x = x0; x <= x1; x++) for (int y = y0; y <= y1; y++) for (int z = z0; z <= z1; z++)
                {
                    long k = Key(x, y, z);
                    if (!cells.TryGetValue(k, out var l)) cells[k] = l = new List<Collider>();
                    l.Add(c); c.m_Cells.Add(k);
                }
            worldMin = Vector3Int.Min(worldMin, new Vector3Int(x0, y0, z0)); worldMax = Vector3Int.Max(worldMax, new Vector3Int(x1, y1, z1));
        }
        static int seenMeshVersion;
        internal static void Flush()
        {
            if (Mesh.s_Version != seenMeshVersion)
            {
                seenMeshVersion = Mesh.s_Version;
                MeshCollider.all.RemoveAll(m => m.destroyed);
                foreach (var mc in MeshCollider.all)
                {
                    if (mc.gameObject == null) continue;
                    var m = mc.CurrentMesh;
                    if (!ReferenceEquals(m, mc.m_SeenMesh) || (m != null && m.m_Version != mc.m_SeenVersion)) dirty.Add(mc);
                }
            }
            if (moved.Count > 0)
            {
                foreach (var t in moved)
                {
                    if (t.destroyed || t.gameObject == null) continue;
                    foreach (var c in Engine.InChildren(t.gameObject, typeof(Collider), true)) dirty.Add((Collider)c);
                }
                moved.Clear();
            }
            if (dirty.Count == 0) return;
            foreach (var c in dirty) { if (c.destroyed) { Remove(c); colliderCount--; } else Insert(c); }
            dirty.Clear();
        }
        static bool Take(Collider c) { if (c.m_Stamp == stamp) return false; c.m_Stamp = stamp; return true; }
        // The layer is read live at query time, so a collider whose layer changes needs no re-bucketing.
        static bool Layer(Collider c, int mask) { var g = c.m_GameObject; return !ReferenceEquals(g, null) && (mask & (1 << g.layer)) != 0; }
        static void AddCell(long key, List<Collider> res, int mask)
        {
            for (int m = mask & usedLayers; m != 0; m &= m - 1)
            {
                if (!layerCells[System.Numerics.BitOperations.TrailingZeroCount(m)].TryGetValue(key, out var l)) continue;
                for (int i = 0; i < l.Count; i++) { var c = l[i]; if (c.m_Stamp != stamp) { c.m_Stamp = stamp; res.Add(c); } }
            }
        }
        static void AddBig(List<Collider> res, int mask) { foreach (var c in big) if (Layer(c, mask) && Take(c)) res.Add(c); }
        /// <summary>Colliders whose cells meet the box (plus the big ones).</summary>
        internal static List<Collider> InBox(Bounds b) => InBox(b, new List<Collider>());
        internal static List<Collider> InBox(Bounds b, List<Collider> res, int mask = -1)
        {
            Flush(); stamp++;
            res.Clear();
            AddBig(res, mask);
            var mn = b.min; var mx = b.max;
            int x0 = Math.Max(C(mn.x), worldMin.x), y0 = Math.Max(C(mn.y), worldMin.y), z0 = Math.Max(C(mn.z), worldMin.z);
            int x1 = Math.Min(C(mx.x), worldMax.x), y1 = Math.Min(C(mx.y), worldMax.y), z1 = Math.Min(C(mx.z), worldMax.z);
            if (x0 > x1 || y0 > y1 || z0 > z1) return res;
            long n = (long)(x1 - x0 + 1) * (y1 - y0 + 1) * (z1 - z0 + 1);
            long keys = 0; for (int m = mask & usedLayers; m != 0; m &= m - 1) keys += layerCells[System.Numerics.BitOperations.TrailingZeroCount(m)].Count;
            if (n > keys)
            {
                for (int m = mask & usedLayers; m != 0; m &= m - 1)
                    foreach (var kv in layerCells[System.Numerics.BitOperations.TrailingZeroCount(m)]) foreach (var c in kv.Value) if (Take(c)) res.Add(c);
                return res;
            }
            for (int x = x0; x <= x1; x++) for (int y = y0; y <= y1; y++) for (int z = z0; z <= z1; z++) AddCell(Key(x, y, z), res, mask);
            return res;
        }
        /// <summary>Colliders whose cells lie within <paramref name="grow"/> of the segment (a 3D DDA walk over the cells).</summary>
        internal static List<Collider> AlongRay(Vector3 o, Vector3 d, float len, float grow, List<Collider> res, int mask = -1)
        {
            Flush();
            res.Clear();
            if (worldMin.x > worldMax.x) { stamp++; AddBig(res, mask); return res; }
            // clip the segment to the grid's world box (grown)
            float g = grow + 0.01f;
            float t0 = 0f, tEnd = len;
            if (!Clip(worldMin.x * Cell - g, (worldMax.x + 1) * Cell + g, o.x, d.x, ref t0, ref tEnd)
                || !Clip(worldMin.y * Cell - g, (worldMax.y + 1) * Cell + g, o.y, d.y, ref t0, ref tEnd)
                || !Clip(worldMin.z * Cell - g, (worldMax.z + 1) * Cell + g, o.z, d.z, ref t0, ref tEnd))
            { stamp++; AddBig(res, mask); return res; }
            var segLen = Math.Max(0f, tEnd - t0);
            var start = o + d * t0;
            // segments within a few cells: just the box around them
            var end = start + d * segLen;
            var mn = Vector3.Min(start, end) - new Vector3(grow, grow, grow); var mx = Vector3.Max(start, end) + new Vector3(grow, grow, grow);
            if ((long)(C(mx.x) - C(mn.x) + 1) * (C(mx.y) - C(mn.y) + 1) * (C(mx.z) - C(mn.z) + 1) <= 4) { var sb = new Bounds(); sb.SetMinMax(mn, mx); return InBox(sb, res, mask); }
            stamp++;
            AddBig(res, mask);
            int k = (int)Math.Ceiling(grow / Cell);
            int x = C(start.x), y = C(start.y), z = C(start.z);
            int sx = d.x > 0 ? 1 : -1, sy = d.y > 0 ? 1 : -1, sz = d.z > 0 ? 1 : -1;
            float tx = Next(start.x, d.x, x), ty = Next(start.y, d.y, y), tz = Next(start.z, d.z, z);
            float dx = Math.Abs(d.x) < 1e-12f ? float.PositiveInfinity : Cell / Math.Abs(d.x), dy = Math.Abs(d.y) < 1e-12f ? float.PositiveInfinity : Cell / Math.Abs(d.y), dz = Math.Abs(d.z) < 1e-12f ? float.PositiveInfinity : Cell / Math.Abs(d.z);
            for (int guard = 0; guard < 100000; guard++)
            {
                if (k == 0) AddCell(Key(x, y, z), res, mask);
                else for (int ix = -k; ix <= k; ix++) for (int iy = -k; iy <= k; iy++) for (int iz = -k; iz <= k; iz++) AddCell(Key(x + ix, y + iy, z + iz), res, mask);
                float tn = Math.Min(tx, Math.Min(ty, tz));
                if (tn > segLen) break;
                if (tx <= ty && tx <= tz) { x += sx; tx += dx; } else if (ty <= tz) { y += sy; ty += dy; } else { z += sz; tz += dz; }
            }
            return res;
        }
        static float Next(float p, float dir, int cell) => Math.Abs(dir) < 1e-12f ? float.PositiveInfinity : (((dir > 0 ? cell + 1 : cell) * Cell) - p) / dir;
        static bool Clip(float mn, float mx, float o, float d, ref float t0, ref float t1)
        {
            if (Math.Abs(d) < 1e-12f) return o >= mn && o <= mx;
            float ta = (mn - o) / d, tb = (mx - o) / d;
            if (ta > tb) { var t = ta; ta = tb; tb = t; }
            if (ta > t0) t0 = ta; if (tb < t1) t1 = tb;
            return t0 <= t1;
        }
    }

    public class Collider : Component
    {
        bool m_Enabled = true;
        [NonSerialized] long m_CacheVersion = long.MinValue; [NonSerialized] internal Shape m_Cache;
        [NonSerialized] internal List<long> m_Cells; [NonSerialized] internal int m_GridLayer; [NonSerialized] internal bool m_InBig; [NonSerialized] internal int m_Stamp;
        protected void Changed() { m_CacheVersion = long.MinValue; PhysicsGrid.Changed(this); }
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isTrigger { get; set; }
        public float contactOffset { get; set; } = 0.01f;
        public PhysicMaterial sharedMaterial { get; set; }
        /// <summary>
        /// This stub returns the shared material itself and creates one only when none is set.
        /// Unity instead clones a shared material on first access, so later edits through this
        /// property touch only this collider.
        /// </summary>
        public PhysicMaterial material { get => sharedMaterial ??= new PhysicMaterial(); set => sharedMaterial = value; }
        public Rigidbody attachedRigidbody
        {
            get { for (var t = transform; t != null; t = t.parent) { var rb = t.gameObject.GetComponent<Rigidbody>(); if (rb != null) return rb; } return null; }
        }
        public Bounds bounds => IsLive ? GetShape().bounds : new Bounds(transform.position, Vector3.zero);
        public Vector3 ClosestPoint(Vector3 position) => GetShape().Closest(position);
        public Vector3 ClosestPointOnBounds(Vector3 position) => bounds.ClosestPoint(position);
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) => Cast(ray.origin, ray.direction, maxDistance, 0, out hitInfo);
        /// <summary>A ray (radius 0) or sphere cast along unit <paramref name="d"/> against this collider alone. A ray that starts inside
        /// a solid shape misses it; a sphere cast misses what the sphere overlaps at the start.</summary>
        internal virtual bool Cast(Vector3 o, Vector3 d, float maxDist, float radius, out RaycastHit hit)
        {
            hit = default;
            ref readonly var s = ref GetShape();
            if (s.kind == Shape.Kind.None || !Physics.AabbRay(s.bounds, o, d, maxDist, radius)) return false;
            if (radius > 0 && Shape.Overlap(Shape.Sphere(o, radius), s)) return false;
            if (!s.Raycast(o, d, maxDist, radius, out var t, out var n)) return false;
            var center = o + d * t;
            var p = radius > 0 ? s.Closest(center) : center;
            if (radius > 0) { var nn = center - p; if (nn.sqrMagnitude > 1e-10f) n = nn.normalized; }
            hit = new RaycastHit { m_Collider = this, m_Distance = t, m_Point = p, m_Normal = n };
            return true;
        }
        /// <summary>Whether the world-space shape meets this collider.</summary>
        internal virtual bool Overlaps(in Shape s) => Shape.Overlap(s, GetShape());
        internal bool IsLive => !destroyed && m_Enabled && !ReferenceEquals(m_GameObject, null) && m_GameObject.ActiveFast;
        [NonSerialized] int m_SeenMoves = -1, m_SeenMeshes = -1;
        internal ref readonly Shape GetShape()
        {
            if (m_CacheVersion != long.MinValue && m_SeenMoves == PhysicsGrid.moves && m_SeenMeshes == Mesh.s_Version) return ref m_Cache;
            long sig = unchecked(transform.ChainSignature() * 31 + Salt());
            if (m_CacheVersion != sig) { m_Cache = ComputeShape(); m_CacheVersion = sig; }
            m_SeenMoves = PhysicsGrid.moves; m_SeenMeshes = Mesh.s_Version;
            return ref m_Cache;
        }
        internal virtual Shape ComputeShape() => Shape.Sphere(transform.position, 0);
        internal virtual long Salt() => 0;
    }

    public class SphereCollider : Collider
    {
        Vector3 m_Center; float m_Radius = 0.5f;
        public Vector3 center { get => m_Center; set { m_Center = value; Changed(); } }
        public float radius { get => m_Radius; set { m_Radius = value; Changed(); } }
        internal override Shape ComputeShape()
        {
            var s = transform.lossyScale;
            return Shape.Sphere(transform.TransformPoint(m_Center), m_Radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z))));
        }
    }
    public class BoxCollider : Collider
    {
        Vector3 m_Center, m_Size = Vector3.one;
        public Vector3 center { get => m_Center; set { m_Center = value; Changed(); } }
        public Vector3 size { get => m_Size; set { m_Size = value; Changed(); } }
        internal override Shape ComputeShape() => Shape.FromMatrix(transform.localToWorldMatrix, m_Center, m_Size);
    }
    public class CapsuleCollider : Collider
    {
        Vector3 m_Center; float m_Radius = 0.5f, m_Height = 2f; int m_Direction = 1;
        public Vector3 center { get => m_Center; set { m_Center = value; Changed(); } }
        public float radius { get => m_Radius; set { m_Radius = value; Changed(); } }
        public float height { get => m_Height; set { m_Height = value; Changed(); } }
        public int direction { get => m_Direction; set { m_Direction = value; Changed(); } }
        internal override Shape ComputeShape()
        {
            var s = transform.lossyScale; float sa = Math.Abs(s[m_Direction]);
            float sr = 0; for (int i = 0; i < 3; i++) if (i != m_Direction) sr = Math.Max(sr, Math.Abs(s[i]));
            float r = m_Radius * sr, half = Math.Max(0, m_Height * sa * 0.5f - r);
            var axis = Vector3.zero; axis[m_Direction] = 1;
            var c = transform.TransformPoint(m_Center); var dir = transform.TransformDirection(axis).normalized;
            return Shape.Capsule(c - dir * half, c + dir * half, r);
        }
    }
    /// <summary>A mesh collider: a convex one is its mesh's bounds box; otherwise its mesh's triangles in world space (TriMesh, rebuilt
    /// when the mesh or the transform chain changes), with their world box as the broad phase.</summary>
    public class MeshCollider : Collider
    {
        Mesh m_Mesh;
        internal static readonly List<MeshCollider> all = new List<MeshCollider>();
        [NonSerialized] internal Mesh m_SeenMesh; [NonSerialized] internal int m_SeenVersion = -1;
        public MeshCollider() { all.Add(this); }
        internal Mesh CurrentMesh => m_Mesh ?? GetComponent<MeshFilter>()?.sharedMesh;
        internal override long Salt() { var m = CurrentMesh; return m == null ? 0 : unchecked(m.GetInstanceID() * 7919L + m.m_Version); }
        public Mesh sharedMesh { get => m_Mesh; set { m_Mesh = value; Changed(); } }
        internal void MeshChanged() => Changed();
        bool m_Convex;
        [NonSerialized] TriMesh m_Tris;
        public bool convex { get => m_Convex; set { m_Convex = value; Changed(); } }
        public MeshColliderCookingOptions cookingOptions { get; set; }
        internal override Shape ComputeShape()
        {
            var mesh = CurrentMesh;
            m_SeenMesh = mesh; m_SeenVersion = mesh == null ? -1 : mesh.m_Version;
            m_Tris = null;
            if (mesh == null) return default;
            if (m_Convex) return Shape.FromMatrix(transform.localToWorldMatrix, mesh.bounds.center, mesh.bounds.size);
            m_Tris = TriMesh.Build(mesh, transform.localToWorldMatrix);
            if (m_Tris.count == 0)
            {   // no triangles: the stand-in's primitive meshes carry only their bounds' corners; those keep the bounds box
                m_Tris = null;
                return mesh.vertexCount > 0 ? Shape.FromMatrix(transform.localToWorldMatrix, mesh.bounds.center, mesh.bounds.size) : default;
            }
            var b = m_Tris.bounds;
            return Shape.Box(b.center, Vector3.right, Vector3.up, Vector3.forward, b.extents);
        }
        internal override bool Cast(Vector3 o, Vector3 d, float maxDist, float radius, out RaycastHit hit)
        {
            ref readonly var s = ref GetShape(); var tm = m_Tris;
            if (tm == null) return base.Cast(o, d, maxDist, radius, out hit);
            hit = default;
            if (!Physics.AabbRay(s.bounds, o, d, maxDist, radius)) return false;
            bool back = Physics.queriesHitBackfaces;
            if (radius <= 0)
            {
                if (!tm.Raycast(o, d, maxDist, back, out var t, out var n, out int tri, out var bary)) return false;
                hit = new RaycastHit { m_Collider = this, m_Distance = t, m_Point = o + d * t, m_Normal = n, m_FaceID1 = tri + 1, barycentricCoordinate = bary };
                return true;
            }
            if (tm.OverlapSphere(o, radius)) return false;
            if (!tm.SphereCast(o, d, radius, maxDist, back, out var st, out var sn, out var sp, out int stri)) return false;
            hit = new RaycastHit { m_Collider = this, m_Distance = st, m_Point = sp, m_Normal = sn, m_FaceID1 = stri + 1 };
            return true;
        }
        internal override bool Overlaps(in Shape s)
        {
            ref readonly var own = ref GetShape(); var tm = m_Tris;
            if (tm == null) return Shape.Overlap(s, own);
            if (s.kind == Shape.Kind.None || !s.bounds.Intersects(own.bounds)) return false;
            switch (s.kind)
            {
                case Shape.Kind.Sphere: return tm.OverlapSphere(s.c, s.r);
                case Shape.Kind.Capsule: return tm.OverlapCapsule(s.a, s.b, s.r);
                case Shape.Kind.Box: return tm.OverlapBox(s.c, s.u0, s.u1, s.u2, s.e, s.bounds);
            }
            return false;
        }
    }
    [Flags] public enum MeshColliderCookingOptions { None = 0, CookForFasterSimulation = 2, EnableMeshCleaning = 4, WeldColocatedVertices = 8 }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public bool detectCollisions { get; set; } = true;
        public bool freezeRotation { get => (constraints & RigidbodyConstraints.FreezeRotation) == RigidbodyConstraints.FreezeRotation; set => constraints = value ? constraints | RigidbodyConstraints.FreezeRotation : constraints & ~RigidbodyConstraints.FreezeRotation; }
        public RigidbodyConstraints constraints { get; set; }
        /// <summary>
        /// Interpolation, collisionDetectionMode, solverIterations, sleepThreshold and
        /// maxDepenetrationVelocity are only stored here. Every body moves in plain discrete steps
        /// in Integrate, whereas Unity uses these settings in its solver and in continuous
        /// collision detection.
        /// </summary>
        public RigidbodyInterpolation interpolation { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        public float maxAngularVelocity { get; set; } = 7f;
        public float maxDepenetrationVelocity { get; set; } = 1e10f;
        public float sleepThreshold { get; set; } = 0.005f;
        public int solverIterations { get; set; } = 6;
        public Vector3 centerOfMass { get; set; }
        public Vector3 worldCenterOfMass => transform.TransformPoint(centerOfMass);
        public Vector3 inertiaTensor { get; set; } = Vector3.one;
        [NonSerialized] bool m_Sleeping;
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        /// <summary>
        /// This stub writes the transform at once. In Unity, MovePosition and MoveRotation take
        /// effect during the next physics step and let interpolation and kinematic contacts see the
        /// motion.
        /// </summary>
        public void MovePosition(Vector3 position) => transform.position = position;
        public void MoveRotation(Quaternion rot) => transform.rotation = rot;
        /// <summary>
        /// Bodies in this stub fall asleep only through this call, and AddForce wakes them. Unity
        /// also puts a body to sleep on its own once its energy stays below sleepThreshold.
        /// </summary>
        public void Sleep() { m_Sleeping = true; }
        public void WakeUp() { m_Sleeping = false; }
        public bool IsSleeping() => m_Sleeping;
        /// <summary>
        /// This stub resets the centre of mass to the local origin. Unity recomputes it from the
        /// attached colliders.
        /// </summary>
        public void ResetCenterOfMass() { centerOfMass = Vector3.zero; }
        /// <summary>
        /// Empty in this stub, so inertiaTensor keeps its last value. Unity recomputes the tensor
        /// from the attached colliders.
        /// </summary>
        public void ResetInertiaTensor() { }
        public Vector3 GetPointVelocity(Vector3 worldPoint) => velocity + Vector3.Cross(angularVelocity, worldPoint - worldCenterOfMass);
        public Vector3 GetRelativePointVelocity(Vector3 relativePoint) => GetPointVelocity(transform.TransformPoint(relativePoint));
        public void AddForce(Vector3 force) => AddForce(force, ForceMode.Force);
        public void AddForce(float x, float y, float z) => AddForce(new Vector3(x, y, z), ForceMode.Force);
        public void AddForce(float x, float y, float z, ForceMode mode) => AddForce(new Vector3(x, y, z), mode);
        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (isKinematic) return;
            m_Sleeping = false;
            float dt = Time.fixedDeltaTime, m = mass > 0 ? mass : 1f;
            switch (mode)
            {
                case ForceMode.Force: velocity += force / m * dt; break;
                case ForceMode.Acceleration: velocity += force * dt; break;
                case ForceMode.Impulse: velocity += force / m; break;
                case ForceMode.VelocityChange: velocity += force; break;
            }
        }
        public void AddRelativeForce(Vector3 force) => AddForce(transform.TransformDirection(force), ForceMode.Force);
        public void AddRelativeForce(Vector3 force, ForceMode mode) => AddForce(transform.TransformDirection(force), mode);
        public void AddTorque(Vector3 torque) => AddTorque(torque, ForceMode.Force);
        public void AddTorque(float x, float y, float z) => AddTorque(new Vector3(x, y, z), ForceMode.Force);
        /// <summary>
        /// Unlike AddForce, this does not clear the sleeping flag, while Unity's AddTorque wakes
        /// the body. Force and Impulse modes are divided by mass here, whereas Unity scales torque
        /// by the inverse inertia tensor. For example, a torque of (0, 2, 0) in Impulse mode on a
        /// body of mass 4 adds (0, 0.5, 0) to angularVelocity.
        /// </summary>
        public void AddTorque(Vector3 torque, ForceMode mode)
        {
            if (isKinematic) return;
            float dt = Time.fixedDeltaTime, m = mass > 0 ? mass : 1f;
            switch (mode)
            {
                case ForceMode.Force: angularVelocity += torque / m * dt; break;
                case ForceMode.Acceleration: angularVelocity += torque * dt; break;
                case ForceMode.Impulse: angularVelocity += torque / m; break;
                case ForceMode.VelocityChange: angularVelocity += torque; break;
            }
        }
        public void AddRelativeTorque(Vector3 torque) => AddTorque(transform.TransformDirection(torque), ForceMode.Force);
        public void AddRelativeTorque(Vector3 torque, ForceMode mode) => AddTorque(transform.TransformDirection(torque), mode);
        public void AddForceAtPosition(Vector3 force, Vector3 position) => AddForceAtPosition(force, position, ForceMode.Force);
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode) { AddForce(force, mode); AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode); }
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius) => AddExplosionForce(explosionForce, explosionPosition, explosionRadius, 0f, ForceMode.Force);
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier) => AddExplosionForce(explosionForce, explosionPosition, explosionRadius, upwardsModifier, ForceMode.Force);
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier, ForceMode mode)
        {
            var center = worldCenterOfMass;
            var from = explosionPosition - Vector3.up * upwardsModifier;
            var d = center - from; float dist = d.magnitude;
            if (explosionRadius > 0 && (center - explosionPosition).magnitude > explosionRadius) return;
            float falloff = explosionRadius > 0 ? 1f - Mathf.Clamp01((center - explosionPosition).magnitude / explosionRadius) : 1f;
            AddForce((dist > 1e-5f ? d / dist : Vector3.up) * explosionForce * falloff, mode);
        }
        /// <summary>
        /// Each collider of this body is swept as one sphere placed at its shape centre. The
        /// sphere's radius is the largest of the shape's radius and its box half-extents, so a box
        /// with extents (1, 0.2, 3) sweeps as a sphere of radius 3. Unity sweeps the real collider
        /// shapes instead.
        /// </summary>
        public bool SweepTest(Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default; bool any = false; float best = float.MaxValue;
            foreach (var col in gameObject.GetComponentsInChildren<Collider>())
            {
                var s = col.GetShape(); float r = Math.Max(s.r, Math.Max(s.e.x, Math.Max(s.e.y, s.e.z)));
                if (Physics.SphereCast(s.c, r, direction, out var h, maxDistance, Physics.DefaultRaycastLayers, q) && h.distance < best && h.rigidbody != this) { best = h.distance; hitInfo = h; any = true; }
            }
            return any;
        }

        /// <summary>Landing, the stand-in's one contact response (no solver otherwise): a falling body whose non-trigger
        /// collider would pass this step into a static non-trigger collider below it (one its layer collides with) stops
        /// on top of it, at rest: no bounce, no sliding (the game's dropped parts "fall and rest upright", PickUp.Attach;
        /// thrown beacons and mines land). Bodies moving sideways or up, and kinematic or Y-frozen ones, are not touched.</summary>
        bool Land(Vector3 step)
        {
            float best = float.PositiveInfinity;
            foreach (Collider c in Engine.InChildren(gameObject, typeof(Collider), false))
            {
                if (!c.IsLive || c.isTrigger || c.attachedRigidbody != this) continue;
                var b = c.GetShape().bounds;
                var from = new Vector3(b.center.x, b.min.y + 0.01f, b.center.z);
                foreach (var h in Physics.RaycastAll(from, Vector3.down, 0.01f - step.y, Physics.AllLayers, QueryTriggerInteraction.Ignore))
                    if (h.collider.attachedRigidbody == null && !Physics.GetIgnoreLayerCollision(c.gameObject.layer, h.collider.gameObject.layer) && h.distance < best)
                        best = h.distance;
            }
            if (float.IsPositiveInfinity(best)) return false;
            transform.position += new Vector3(0, 0.01f - best, 0);
            velocity = Vector3.zero;
            return true;
        }

        internal void Integrate(float dt)
        {
            if (isKinematic || m_Sleeping) return;
            var v = velocity;
            if (useGravity) v += Physics.gravity * dt;
            v *= Mathf.Clamp01(1f - drag * dt);
            if ((constraints & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0;
            if ((constraints & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0;
            if ((constraints & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0;
            velocity = v;
            if (v.y < 0 && Land(v * dt)) return;
            if (v != Vector3.zero) transform.position += v * dt;
            var w = angularVelocity * Mathf.Clamp01(1f - angularDrag * dt);
            if ((constraints & RigidbodyConstraints.FreezeRotationX) != 0) w.x = 0;
            if ((constraints & RigidbodyConstraints.FreezeRotationY) != 0) w.y = 0;
            if ((constraints & RigidbodyConstraints.FreezeRotationZ) != 0) w.z = 0;
            if (w.magnitude > maxAngularVelocity) w = w.normalized * maxAngularVelocity;
            angularVelocity = w;
            float ang = w.magnitude * dt * Mathf.Rad2Deg;
            if (ang > 1e-5f) transform.rotation = Quaternion.AngleAxis(ang, w) * transform.rotation;
        }
    }

    /// <summary>
    /// No code here reads these values, so a ConstantForce has no effect on motion. Unity adds
    /// these forces and torques to the body on every physics step.
    /// </summary>
    public class ConstantForce : Behaviour { public Vector3 force { get; set; } public Vector3 relativeForce { get; set; } public Vector3 torque { get; set; } public Vector3 relativeTorque { get; set; } }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 4;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = -1;
        public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);
        public static bool queriesHitTriggers { get; set; } = true;
        public static bool queriesHitBackfaces { get; set; }
        public static bool autoSimulation { get; set; } = true;
        public static bool autoSyncTransforms { get; set; }
        public static float defaultContactOffset { get; set; } = 0.01f;
        public static float bounceThreshold { get; set; } = 2f;
        public static int defaultSolverIterations { get; set; } = 6;
        static readonly int[] ignoreLayers = new int[32];
        static readonly HashSet<(int, int)> ignorePairs = new HashSet<(int, int)>();
        static HashSet<(Collider, Collider)> contacts = new HashSet<(Collider, Collider)>();

        public static void IgnoreLayerCollision(int layer1, int layer2) => IgnoreLayerCollision(layer1, layer2, true);
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore)
        {
            if (ignore) { ignoreLayers[layer1] |= 1 << layer2; ignoreLayers[layer2] |= 1 << layer1; }
            else { ignoreLayers[layer1] &= ~(1 << layer2); ignoreLayers[layer2] &= ~(1 << layer1); }
        }
        public static bool GetIgnoreLayerCollision(int layer1, int layer2) => (ignoreLayers[layer1] & (1 << layer2)) != 0;
        public static void IgnoreCollision(Collider collider1, Collider collider2) => IgnoreCollision(collider1, collider2, true);
        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore)
        {
            if (collider1 == null || collider2 == null) return;
            var k = Key(collider1, collider2);
            if (ignore) ignorePairs.Add(k); else ignorePairs.Remove(k);
        }
        public static bool GetIgnoreCollision(Collider collider1, Collider collider2) => collider1 != null && collider2 != null && ignorePairs.Contains(Key(collider1, collider2));
        static (int, int) Key(Collider a, Collider b) { int x = a.GetInstanceID(), y = b.GetInstanceID(); return x < y ? (x, y) : (y, x); }
        /// <summary>
        /// Empty in this stub, because PhysicsGrid.Flush applies queued transform changes before
        /// every query. Unity uses this call to push transform changes into the physics scene.
        /// </summary>
        public static void SyncTransforms() { }
        public static void Simulate(float step) => Step(step);

        /// <summary>Whether the segment o + d t, 0 &lt;= t &lt;= maxDist, meets the box grown by <paramref name="grow"/> (slab test).</summary>
        internal static bool AabbRay(in Bounds b, Vector3 o, Vector3 d, float maxDist, float grow)
        {
            var c = b.center; var e = b.extents; float t0 = 0, t1 = maxDist;
            if (!Slab(c.x - e.x - grow, c.x + e.x + grow, o.x, d.x, ref t0, ref t1)) return false;
            if (!Slab(c.y - e.y - grow, c.y + e.y + grow, o.y, d.y, ref t0, ref t1)) return false;
            return Slab(c.z - e.z - grow, c.z + e.z + grow, o.z, d.z, ref t0, ref t1);
        }
        static bool Slab(float mn, float mx, float o, float d, ref float t0, ref float t1)
        {
            if (Math.Abs(d) < 1e-9f) return o >= mn && o <= mx;
            float inv = 1f / d, ta = (mn - o) * inv, tb = (mx - o) * inv;
            if (ta > tb) { var s = ta; ta = tb; tb = s; }
            if (ta > t0) t0 = ta; if (tb < t1) t1 = tb;
            return t0 <= t1;
        }
        // Candidate lists reused by the queries (no query runs inside another: no game code is called during one).
        [ThreadStatic] static List<Collider> t_Candidates;
        static List<Collider> Candidates() => t_Candidates ??= new List<Collider>();
        static bool HitsTriggers(QueryTriggerInteraction q) => q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
        static bool Passes(Collider col, int layerMask, bool triggers)
        {
            var go = col.m_GameObject;
            return !ReferenceEquals(go, null) && (layerMask & (1 << go.layer)) != 0 && (triggers || !col.isTrigger) && col.IsLive;
        }
        static readonly Comparison<RaycastHit> byDistance = (a, b) => a.m_Distance.CompareTo(b.m_Distance);
        /// <summary>Every hit along the ray / sphere sweep, nearest first.</summary>
        static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            var hits = new List<RaycastHit>();
            float len = direction.magnitude; if (len < 1e-9f) return hits;
            var d = direction / len;
            // Infinite or very long rays are cut to 1e7 units here, so anything farther away is
            // missed. Unity accepts an infinite maxDistance.
            if (float.IsPositiveInfinity(maxDistance) || maxDistance > 1e7f) maxDistance = 1e7f;
            bool triggers = HitsTriggers(q);
            var cands = PhysicsGrid.AlongRay(origin, d, maxDistance, radius, Candidates(), layerMask);
            for (int i = 0; i < cands.Count; i++)
            {
                var col = cands[i];
                if (Passes(col, layerMask, triggers) && col.Cast(origin, d, maxDistance, radius, out var h)) hits.Add(h);
            }
            hits.Sort(byDistance);
            return hits;
        }
        /// <summary>The nearest hit along the ray / sphere sweep.</summary>
        static bool CastFirst(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask, QueryTriggerInteraction q, out RaycastHit hit)
        {
            hit = default;
            float len = direction.magnitude; if (len < 1e-9f) return false;
            var d = direction / len;
            if (float.IsPositiveInfinity(maxDistance) || maxDistance > 1e7f) maxDistance = 1e7f;
            bool triggers = HitsTriggers(q), any = false; float best = maxDistance;
            var cands = PhysicsGrid.AlongRay(origin, d, maxDistance, radius, Candidates(), layerMask);
            for (int i = 0; i < cands.Count; i++)
            {
                var col = cands[i];
                if (Passes(col, layerMask, triggers) && col.Cast(origin, d, best, radius, out var h) && (!any || h.m_Distance < hit.m_Distance)) { hit = h; best = h.m_Distance; any = true; }
            }
            return any;
        }

        // ---- Raycast ----
        public static bool Raycast(Vector3 origin, Vector3 direction) => Raycast(origin, direction, out _, float.PositiveInfinity, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance) => Raycast(origin, direction, out _, maxDistance, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) => Raycast(origin, direction, out _, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction q) => Raycast(origin, direction, out _, maxDistance, layerMask, q);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo) => Raycast(origin, direction, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance) => Raycast(origin, direction, out hitInfo, maxDistance, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) => Raycast(origin, direction, out hitInfo, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            return CastFirst(origin, direction, 0, maxDistance, layerMask, q, out hitInfo);
        }
        public static bool Raycast(Ray ray) => Raycast(ray.origin, ray.direction);
        public static bool Raycast(Ray ray, float maxDistance) => Raycast(ray.origin, ray.direction, maxDistance);
        public static bool Raycast(Ray ray, float maxDistance, int layerMask) => Raycast(ray.origin, ray.direction, maxDistance, layerMask);
        public static bool Raycast(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction q) => Raycast(ray.origin, ray.direction, maxDistance, layerMask, q);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo) => Raycast(ray.origin, ray.direction, out hitInfo);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction q) => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, q);
        public static RaycastHit[] RaycastAll(Ray ray) => RaycastAll(ray.origin, ray.direction, float.PositiveInfinity, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance) => RaycastAll(ray.origin, ray.direction, maxDistance, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask) => RaycastAll(ray.origin, ray.direction, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction q) => RaycastAll(ray.origin, ray.direction, maxDistance, layerMask, q);
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction) => RaycastAll(origin, direction, float.PositiveInfinity, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance) => RaycastAll(origin, direction, maxDistance, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) => RaycastAll(origin, direction, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction q) => Cast(origin, direction, 0, maxDistance, layerMask, q).ToArray();
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results) => RaycastNonAlloc(ray.origin, ray.direction, results, float.PositiveInfinity, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance) => RaycastNonAlloc(ray.origin, ray.direction, results, maxDistance, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance, int layerMask) => RaycastNonAlloc(ray.origin, ray.direction, results, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance, int layerMask, QueryTriggerInteraction q) => RaycastNonAlloc(ray.origin, ray.direction, results, maxDistance, layerMask, q);
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Fill(Cast(origin, direction, 0, maxDistance, layerMask, q), results);
        static int Fill<T>(List<T> list, T[] results) { int n = Math.Min(list.Count, results.Length); for (int i = 0; i < n; i++) results[i] = list[i]; return n; }

        public static bool Linecast(Vector3 start, Vector3 end) => Linecast(start, end, out _, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static bool Linecast(Vector3 start, Vector3 end, int layerMask) => Linecast(start, end, out _, layerMask, QueryTriggerInteraction.UseGlobal);
        public static bool Linecast(Vector3 start, Vector3 end, int layerMask, QueryTriggerInteraction q) => Linecast(start, end, out _, layerMask, q);
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo) => Linecast(start, end, out hitInfo, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask) => Linecast(start, end, out hitInfo, layerMask, QueryTriggerInteraction.UseGlobal);
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask, QueryTriggerInteraction q) { var d = end - start; return Raycast(start, d, out hitInfo, d.magnitude, layerMask, q); }

        // ---- SphereCast ----
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo) => SphereCast(origin, radius, direction, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance) => SphereCast(origin, radius, direction, out hitInfo, maxDistance, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) => SphereCast(origin, radius, direction, out hitInfo, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            return CastFirst(origin, direction, radius, maxDistance, layerMask, q, out hitInfo);
        }
        public static bool SphereCast(Ray ray, float radius) => SphereCast(ray.origin, radius, ray.direction, out _);
        public static bool SphereCast(Ray ray, float radius, float maxDistance) => SphereCast(ray.origin, radius, ray.direction, out _, maxDistance);
        public static bool SphereCast(Ray ray, float radius, float maxDistance, int layerMask) => SphereCast(ray.origin, radius, ray.direction, out _, maxDistance, layerMask);
        public static bool SphereCast(Ray ray, float radius, float maxDistance, int layerMask, QueryTriggerInteraction q) => SphereCast(ray.origin, radius, ray.direction, out _, maxDistance, layerMask, q);
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo) => SphereCast(ray.origin, radius, ray.direction, out hitInfo);
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance) => SphereCast(ray.origin, radius, ray.direction, out hitInfo, maxDistance);
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance, int layerMask) => SphereCast(ray.origin, radius, ray.direction, out hitInfo, maxDistance, layerMask);
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction q) => SphereCast(ray.origin, radius, ray.direction, out hitInfo, maxDistance, layerMask, q);
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Cast(origin, direction, radius, maxDistance, layerMask, q).ToArray();
        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => SphereCastAll(ray.origin, radius, ray.direction, maxDistance, layerMask, q);
        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Fill(Cast(origin, direction, radius, maxDistance, layerMask, q), results);
        public static int SphereCastNonAlloc(Ray ray, float radius, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => SphereCastNonAlloc(ray.origin, radius, ray.direction, results, maxDistance, layerMask, q);

        // ---- overlaps ----
        static List<Collider> Overlap(Shape s, int layerMask, QueryTriggerInteraction q)
        {
            var res = new List<Collider>();
            bool triggers = HitsTriggers(q);
            var cands = PhysicsGrid.InBox(s.bounds, Candidates(), layerMask);
            for (int i = 0; i < cands.Count; i++) { var c = cands[i]; if (Passes(c, layerMask, triggers) && c.Overlaps(s)) res.Add(c); }
            return res;
        }
        static bool Any(Shape s, int layerMask, QueryTriggerInteraction q)
        {
            bool triggers = HitsTriggers(q);
            var cands = PhysicsGrid.InBox(s.bounds, Candidates(), layerMask);
            for (int i = 0; i < cands.Count; i++) { var c = cands[i]; if (Passes(c, layerMask, triggers) && c.Overlaps(s)) return true; }
            return false;
        }
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Overlap(Shape.Sphere(position, radius), layerMask, q).ToArray();
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Fill(Overlap(Shape.Sphere(position, radius), layerMask, q), results);
        static Shape BoxShape(Vector3 center, Vector3 halfExtents, Quaternion orientation) => Shape.Box(center, orientation * Vector3.right, orientation * Vector3.up, orientation * Vector3.forward, new Vector3(Math.Abs(halfExtents.x), Math.Abs(halfExtents.y), Math.Abs(halfExtents.z)));
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents) => OverlapBox(center, halfExtents, Quaternion.identity, AllLayers, QueryTriggerInteraction.UseGlobal);
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Overlap(BoxShape(center, halfExtents, orientation), layerMask, q).ToArray();
        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Fill(Overlap(BoxShape(center, halfExtents, orientation), layerMask, q), results);
        public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Overlap(Shape.Capsule(point0, point1, radius), layerMask, q).ToArray();
        public static int OverlapCapsuleNonAlloc(Vector3 point0, Vector3 point1, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Fill(Overlap(Shape.Capsule(point0, point1, radius), layerMask, q), results);
        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Any(Shape.Sphere(position, radius), layerMask, q);
        public static bool CheckBox(Vector3 center, Vector3 halfExtents, Quaternion orientation = default, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Any(BoxShape(center, halfExtents, orientation.w == 0 && orientation.x == 0 && orientation.y == 0 && orientation.z == 0 ? Quaternion.identity : orientation), layerMask, q);
        public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Any(Shape.Capsule(start, end, radius), layerMask, q);
        /// <summary>
        /// The position and rotation arguments are ignored in this stub, and the collider's current
        /// pose is used. Unity evaluates the collider as if it stood at the given pose.
        /// </summary>
        public static Vector3 ClosestPoint(Vector3 point, Collider collider, Vector3 position, Quaternion rotation) => collider.ClosestPoint(point);
        /// <summary>
        /// Both poses are ignored here, and the shapes are taken where they are now. On overlap the
        /// result is a fixed distance of 0.01 along the direction from B's closest point to A's
        /// shape centre, with up when they coincide. Unity instead returns the minimal translation
        /// that separates the colliders at the given poses.
        /// </summary>
        public static bool ComputePenetration(Collider colliderA, Vector3 positionA, Quaternion rotationA, Collider colliderB, Vector3 positionB, Quaternion rotationB, out Vector3 direction, out float distance)
        {
            var a = colliderA.GetShape(); var b = colliderB.GetShape();
            direction = Vector3.zero; distance = 0;
            if (!Shape.Overlap(a, b)) return false;
            var d = a.c - b.Closest(a.c); direction = d.sqrMagnitude > 1e-10f ? d.normalized : Vector3.up; distance = 0.01f; return true;
        }

        // ---- the fixed step: integrate bodies, then trigger/collision messages ----
        internal static void Step(float dt)
        {
            var comps = Engine.physicsComponents;
            comps.RemoveAll(c => c.destroyed);
            var bodies = comps.OfType<Rigidbody>().Where(rb => rb.gameObject.activeInHierarchy).ToList();
            foreach (var rb in bodies) rb.Integrate(dt);
            var now = new HashSet<(Collider, Collider)>();
            foreach (var ra in bodies)
            {
                if (!ra.detectCollisions) continue;
                foreach (Collider a in Engine.InChildren(ra.gameObject, typeof(Collider), false))
                {
                    if (!a.IsLive || a.attachedRigidbody != ra) continue;
                    var sa = a.GetShape();
                    foreach (var b in PhysicsGrid.InBox(sa.bounds))
                    {
                        if (b == a || !b.IsLive) continue;
                        var rb = b.attachedRigidbody;
                        if (rb == ra) continue;
                        if (rb != null && !rb.detectCollisions) continue;
                        if (GetIgnoreLayerCollision(a.gameObject.layer, b.gameObject.layer) || ignorePairs.Contains(Key(a, b))) continue;
                        if (!(b is MeshCollider ? b.Overlaps(sa) : a.Overlaps(b.GetShape()))) continue;
                        now.Add(a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a));
                    }
                }
            }
            var before = contacts; contacts = now;
            foreach (var p in now.OrderBy(x => x.Item1.GetInstanceID()).ThenBy(x => x.Item2.GetInstanceID()).ToList()) Send(p, before.Contains(p) ? "Stay" : "Enter", null, null);
            foreach (var p in before.OrderBy(x => x.Item1.GetInstanceID()).ThenBy(x => x.Item2.GetInstanceID()).ToList())
                if (!now.Contains(p) && p.Item1.IsLive && p.Item2.IsLive) Send(p, "Exit", null, null);
        }
        static void Send((Collider a, Collider b) p, string phase, Dictionary<Collider, Shape> shapes, Dictionary<Collider, Rigidbody> bodyOf)
        {
            var (a, b) = p;
            var ra = a.attachedRigidbody; var rb = b.attachedRigidbody;
            if (a.isTrigger || b.isTrigger)
            {
                Deliver(a, ra, "OnTrigger" + phase, b);
                if (!b.destroyed && !a.destroyed) Deliver(b, rb, "OnTrigger" + phase, a);
                return;
            }
            bool dynamic = (ra != null && !ra.isKinematic) || (rb != null && !rb.isKinematic);
            if (!dynamic) return;
            Deliver(a, ra, "OnCollision" + phase, MakeCollision(a, b, ra, rb));
            if (!b.destroyed && !a.destroyed) Deliver(b, rb, "OnCollision" + phase, MakeCollision(b, a, rb, ra));
        }
        /// <summary>
        /// The collision built here carries one contact, with separation 0, placed at the other
        /// shape's point closest to this shape's centre. Unity reports the solver's full contact
        /// set with real separations.
        /// </summary>
        static Collision MakeCollision(Collider self, Collider other, Rigidbody selfBody, Rigidbody otherBody)
        {
            var sa = self.GetShape(); var so = other.GetShape();
            var point = so.Closest(sa.c); var n = sa.c - point; n = n.sqrMagnitude > 1e-10f ? n.normalized : Vector3.up;
            var rel = (otherBody != null ? otherBody.velocity : Vector3.zero) - (selfBody != null ? selfBody.velocity : Vector3.zero);
            return new Collision
            {
                m_Collider = other, m_Rigidbody = otherBody, m_RelativeVelocity = -rel,
                m_Contacts = new[] { new ContactPoint { m_Point = point, m_Normal = n, m_This = self, m_Other = other } }
            };
        }
        static void Deliver(Collider self, Rigidbody body, string message, object arg)
        {
            if (self.destroyed || self.gameObject == null) return;
            Engine.SendMessage(self.gameObject, message, arg, true, SendMessageOptions.DontRequireReceiver);
            if (body != null && !body.destroyed && body.gameObject != self.gameObject) Engine.SendMessage(body.gameObject, message, arg, true, SendMessageOptions.DontRequireReceiver);
        }
        internal static void Reset()
        {
            Array.Clear(ignoreLayers, 0, 32); ignorePairs.Clear(); contacts = new HashSet<(Collider, Collider)>(); PhysicsGrid.Reset();
            gravity = new Vector3(0, -9.81f, 0); queriesHitTriggers = true;
        }
    }
}
