// A (non-convex) MeshCollider's triangles in world space, with a bounding volume hierarchy over them: ray casts, sphere casts
// (the exact sphere sweep: faces, edges and corners) and sphere/box/capsule overlap tests against the surface, as PhysX does
// for triangle meshes (a mesh has no inside: a shape wholly within a closed mesh does not overlap it).
using System;

namespace UnityEngine
{
    [System.Runtime.CompilerServices.SkipLocalsInit]
    internal sealed class TriMesh
    {
        public Vector3[] a, b, c, n;   // corners and unit face normals (Cross(b - a, c - a): the front side, as Unity's winding)
        Vector3[] e1, e2;              // b - a, c - a
        public int[] index;            // the triangle's index in the mesh's triangle list (RaycastHit.triangleIndex)
        public Bounds bounds;
        public int count;
        // BVH: node i covers [min[i], max[i]]; a leaf has count > 0 and holds order[start .. start + cnt).
        Vector3[] nmin, nmax; int[] nstart, ncount, nright; int nodes;

        public static TriMesh Build(Mesh mesh, Matrix4x4 m)
        {
            var verts = mesh.RawVertices;
            var subs = mesh.RawSub; var topo = mesh.RawTopo;
            int total = 0;
            for (int s = 0; s < subs.Count; s++)
                total += topo[s] == MeshTopology.Triangles ? subs[s].Length / 3 : topo[s] == MeshTopology.Quads ? subs[s].Length / 4 * 2 : 0;
            var tm = new TriMesh { a = new Vector3[total], b = new Vector3[total], c = new Vector3[total], n = new Vector3[total], index = new int[total] };
            var w = new Vector3[verts.Length];
            for (int i = 0; i < verts.Length; i++) w[i] = m.MultiplyPoint3x4(verts[i]);
            // A mirroring transform turns the winding over; PhysX keeps the faces facing outwards.
            Vector3 c0 = m.GetColumn(0), c1 = m.GetColumn(1), c2 = m.GetColumn(2);
            bool flip = Vector3.Dot(Vector3.Cross(c0, c1), c2) < 0;
            int k = 0, triBase = 0;
            for (int s = 0; s < subs.Count; s++)
            {
                var ix = subs[s];
                if (topo[s] == MeshTopology.Triangles)
                {
                    for (int i = 0; i + 2 < ix.Length; i += 3) tm.Add(ref k, w, ix[i], ix[i + 1], ix[i + 2], triBase + i / 3, flip);
                    triBase += ix.Length / 3;
                }
                else if (topo[s] == MeshTopology.Quads)
                {
                    for (int i = 0; i + 3 < ix.Length; i += 4)
                    {
                        tm.Add(ref k, w, ix[i], ix[i + 1], ix[i + 2], triBase + i / 2, flip);
                        tm.Add(ref k, w, ix[i], ix[i + 2], ix[i + 3], triBase + i / 2 + 1, flip);
                    }
                    triBase += ix.Length / 2;
                }
            }
            tm.count = k;
            tm.e1 = new Vector3[k]; tm.e2 = new Vector3[k];
            for (int i = 0; i < k; i++) { tm.e1[i] = tm.b[i] - tm.a[i]; tm.e2[i] = tm.c[i] - tm.a[i]; }
            tm.BuildTree();
            return tm;
        }

        void Add(ref int k, Vector3[] w, int i0, int i1, int i2, int tri, bool flip)
        {
            // A triangle with an index outside the vertex array is dropped here without any
            // message, while the rest of the mesh is kept. Unity instead logs an error and rejects
            // the whole triangle list when it is set on the mesh.
            if ((uint)i0 >= (uint)w.Length || (uint)i1 >= (uint)w.Length || (uint)i2 >= (uint)w.Length) return;
            Vector3 p0 = w[i0], p1 = flip ? w[i2] : w[i1], p2 = flip ? w[i1] : w[i2];
            var nn = Vector3.Cross(p1 - p0, p2 - p0); float l = nn.magnitude;
            if (l < 1e-12f) return;   // degenerate: PhysX drops these when cooking
            a[k] = p0; b[k] = p1; c[k] = p2; n[k] = nn / l; index[k] = tri; k++;
        }

        int[] order;
        void BuildTree()
        {
            order = new int[count];
            for (int i = 0; i < count; i++) order[i] = i;
            int cap = Math.Max(1, 2 * count);
            nmin = new Vector3[cap]; nmax = new Vector3[cap]; nstart = new int[cap]; ncount = new int[cap]; nright = new int[cap];
            var cen = new Vector3[count];
            for (int i = 0; i < count; i++) cen[i] = (a[i] + b[i] + c[i]) * (1f / 3f);
            nodes = 0;
            if (count == 0) { bounds = default; return; }
            Node(0, count, cen, 0);
            bounds = new Bounds(); bounds.SetMinMax(nmin[0], nmax[0]);
        }
        int Node(int start, int cnt, Vector3[] cen, int depth)
        {
            int id = nodes++;
            Vector3 mn = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), mx = -mn, cmn = mn, cmx = mx;
            for (int i = start; i < start + cnt; i++)
            {
                int t = order[i];
                mn = Vector3.Min(mn, Vector3.Min(a[t], Vector3.Min(b[t], c[t]))); mx = Vector3.Max(mx, Vector3.Max(a[t], Vector3.Max(b[t], c[t])));
                cmn = Vector3.Min(cmn, cen[t]); cmx = Vector3.Max(cmx, cen[t]);
            }
            nmin[id] = mn; nmax[id] = mx;
            if (cnt <= 4) { nstart[id] = start; ncount[id] = cnt; return id; }
            var ext = cmx - cmn; int axis = ext.x >= ext.y && ext.x >= ext.z ? 0 : ext.y >= ext.z ? 1 : 2;
            float mid = (cmn[axis] + cmx[axis]) * 0.5f;
            int lo = start, hi = start + cnt - 1;
            while (lo <= hi)
            {
                if (cen[order[lo]][axis] < mid) lo++;
                else { int tmp = order[lo]; order[lo] = order[hi]; order[hi] = tmp; hi--; }
            }
            int left = lo - start;
            if (left == 0 || left == cnt || depth > 32)
            {   // all centroids on one side (equal centroids), or deep already: split by count
                Array.Sort(order, start, cnt, new AxisCompare(cen, axis));
                left = cnt / 2;
            }
            ncount[id] = 0;
            Node(start, left, cen, depth + 1);
            nright[id] = Node(start + left, cnt - left, cen, depth + 1);
            return id;
        }
        sealed class AxisCompare : System.Collections.Generic.IComparer<int>
        {
            readonly Vector3[] cen; readonly int axis;
            public AxisCompare(Vector3[] cen, int axis) { this.cen = cen; this.axis = axis; }
            public int Compare(int x, int y) => cen[x][axis].CompareTo(cen[y][axis]);
        }

        // ---- tree walks ----
        static bool RayBox(Vector3 mn, Vector3 mx, Vector3 o, Vector3 inv, float grow, float tMax)
        {
            float t0 = 0, t1 = tMax;
            float ta = (mn.x - grow - o.x) * inv.x, tb = (mx.x + grow - o.x) * inv.x;
            if (ta > tb) { var s = ta; ta = tb; tb = s; }
            if (ta > t0) t0 = ta; if (tb < t1) t1 = tb; if (t0 > t1) return false;
            ta = (mn.y - grow - o.y) * inv.y; tb = (mx.y + grow - o.y) * inv.y;
            if (ta > tb) { var s = ta; ta = tb; tb = s; }
            if (ta > t0) t0 = ta; if (tb < t1) t1 = tb; if (t0 > t1) return false;
            ta = (mn.z - grow - o.z) * inv.z; tb = (mx.z + grow - o.z) * inv.z;
            if (ta > tb) { var s = ta; ta = tb; tb = s; }
            if (ta > t0) t0 = ta; if (tb < t1) t1 = tb;
            return t0 <= t1;
        }
        static Vector3 Inv(Vector3 d) => new Vector3(Inv1(d.x), Inv1(d.y), Inv1(d.z));
        static float Inv1(float v) => v == 0 ? float.PositiveInfinity : 1f / v;   // NaN-free slabs: 0 * inf only if o lies on a slab plane
        static bool BoxBox(Vector3 mn, Vector3 mx, Vector3 qmn, Vector3 qmx) => mn.x <= qmx.x && mx.x >= qmn.x && mn.y <= qmx.y && mx.y >= qmn.y && mn.z <= qmx.z && mx.z >= qmn.z;

        /// <summary>Nearest triangle along the ray (d unit), within maxDist; back faces only when <paramref name="backfaces"/>.</summary>
        public bool Raycast(Vector3 o, Vector3 d, float maxDist, bool backfaces, out float tHit, out Vector3 normal, out int tri, out Vector3 bary)
        {
            tHit = maxDist; normal = Vector3.zero; tri = -1; bary = Vector3.zero;
            if (count == 0) return false;
            var inv = Inv(d);
            Span<int> stack = stackalloc int[128]; int sp = 0; stack[sp++] = 0;
            bool hit = false;
            while (sp > 0)
            {
                int id = stack[--sp];
                if (!RayBox(nmin[id], nmax[id], o, inv, 1e-4f, tHit)) continue;
                if (ncount[id] > 0)
                {
                    for (int i = nstart[id], e = nstart[id] + ncount[id]; i < e; i++)
                    {
                        int t = order[i];
                        var ea = e1[t]; var eb = e2[t];
                        var p = Vector3.Cross(d, eb); float det = Vector3.Dot(ea, p);
                        if (backfaces ? Math.Abs(det) < 1e-12f : det < 1e-12f) continue;
                        float id2 = 1f / det; var s = o - a[t];
                        float u = Vector3.Dot(s, p) * id2; if (u < 0 || u > 1) continue;
                        var q = Vector3.Cross(s, ea);
                        float v = Vector3.Dot(d, q) * id2; if (v < 0 || u + v > 1) continue;
                        float tt = Vector3.Dot(eb, q) * id2;
                        if (tt < 0 || tt > tHit) continue;
                        tHit = tt; tri = t; hit = true; bary = new Vector3(1 - u - v, u, v);
                        normal = det > 0 ? n[t] : -n[t];
                    }
                }
                else if (sp + 2 <= stack.Length) { stack[sp++] = id + 1; stack[sp++] = nright[id]; }
            }
            if (hit) tri = index[tri];
            return hit;
        }

        /// <summary>Nearest contact of a sphere of radius r swept along d (unit) from o, within maxDist.</summary>
        public bool SphereCast(Vector3 o, Vector3 d, float r, float maxDist, bool backfaces, out float tHit, out Vector3 normal, out Vector3 point, out int tri)
        {
            tHit = maxDist; normal = Vector3.zero; point = Vector3.zero; tri = -1;
            if (count == 0) return false;
            var inv = Inv(d);
            Span<int> stack = stackalloc int[128]; int sp = 0; stack[sp++] = 0;
            bool hit = false;
            while (sp > 0)
            {
                int id = stack[--sp];
                if (!RayBox(nmin[id], nmax[id], o, inv, r + 1e-4f, tHit)) continue;
                if (ncount[id] > 0)
                {
                    for (int i = nstart[id], e = nstart[id] + ncount[id]; i < e; i++)
                    {
                        int t = order[i];
                        var nn = n[t]; float dn = Vector3.Dot(nn, d);
                        if (!backfaces && dn >= 0) continue;
                        if (dn > 0) { nn = -nn; dn = -dn; }
                        float best = tHit; bool got = false; Vector3 bn = Vector3.zero, bp = Vector3.zero;
                        // the face: the sphere's lowest point meets the plane inside the triangle
                        float side = Vector3.Dot(o - a[t], nn);
                        if (side >= r && dn < -1e-9f)
                        {
                            float tt = (side - r) / -dn;
                            if (tt <= best)
                            {
                                var cp = o + d * tt - nn * r;
                                if (InTriangle(cp, a[t], b[t], c[t], nn)) { best = tt; got = true; bn = nn; bp = cp; }
                            }
                        }
                        // the edges and corners
                        EdgeSweep(o, d, a[t], b[t], r, ref best, ref got, ref bn, ref bp);
                        EdgeSweep(o, d, b[t], c[t], r, ref best, ref got, ref bn, ref bp);
                        EdgeSweep(o, d, c[t], a[t], r, ref best, ref got, ref bn, ref bp);
                        if (got && best <= tHit) { tHit = best; normal = bn; point = bp; tri = t; hit = true; }
                    }
                }
                else if (sp + 2 <= stack.Length) { stack[sp++] = id + 1; stack[sp++] = nright[id]; }
            }
            if (hit) tri = index[tri];
            return hit;
        }
        static bool InTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c, Vector3 n)
        {
            const float eps = -1e-6f;
            // either orientation of n: the three edge sides must agree
            return Vector3.Dot(Vector3.Cross(b - a, p - a), n) >= eps * (b - a).sqrMagnitude && Vector3.Dot(Vector3.Cross(c - b, p - b), n) >= eps * (c - b).sqrMagnitude && Vector3.Dot(Vector3.Cross(a - c, p - c), n) >= eps * (a - c).sqrMagnitude
                || Vector3.Dot(Vector3.Cross(b - a, p - a), n) <= -eps * (b - a).sqrMagnitude && Vector3.Dot(Vector3.Cross(c - b, p - b), n) <= -eps * (c - b).sqrMagnitude && Vector3.Dot(Vector3.Cross(a - c, p - c), n) <= -eps * (a - c).sqrMagnitude;
        }
        static void EdgeSweep(Vector3 o, Vector3 d, Vector3 p, Vector3 q, float r, ref float best, ref bool got, ref Vector3 bn, ref Vector3 bp)
        {
            if (RayCapsule(o, d, p, q, r, out float t) && t <= best)
            {
                var cen = o + d * t; var cp = Shape.ClosestOnSegment(p, q, cen); var nn = cen - cp;
                best = t; got = true; bp = cp; bn = nn.sqrMagnitude > 1e-12f ? nn.normalized : -d;
            }
        }
        /// <summary>Ray (d unit) against the capsule p-q of radius r: first entry distance; false when o starts inside.</summary>
        internal static bool RayCapsule(Vector3 o, Vector3 d, Vector3 p, Vector3 q, float r, out float t)
        {
            t = 0;
            var ba = q - p; var oa = o - p;
            float baba = Vector3.Dot(ba, ba), bard = Vector3.Dot(ba, d), baoa = Vector3.Dot(ba, oa), rdoa = Vector3.Dot(d, oa), oaoa = Vector3.Dot(oa, oa);
            float tt = -1;
            float A = baba - bard * bard;
            if (A > 1e-9f * baba)
            {
                float B = baba * rdoa - baoa * bard, C = baba * oaoa - baoa * baoa - r * r * baba;
                float h = B * B - A * C;
                if (h >= 0)
                {
                    tt = (-B - (float)Math.Sqrt(h)) / A; float y = baoa + tt * bard;
                    if (!(y > 0 && y < baba)) tt = -1;
                }
            }
            if (tt < 0)
            {
                float best = float.MaxValue;
                for (int k = 0; k < 2; k++)
                {
                    var oc = k == 0 ? oa : o - q; float Bs = Vector3.Dot(d, oc), Cs = Vector3.Dot(oc, oc) - r * r, hs = Bs * Bs - Cs;
                    if (hs >= 0) { float ts = -Bs - (float)Math.Sqrt(hs); if (ts >= 0 && ts < best) best = ts; }
                }
                if (best == float.MaxValue) return false;
                tt = best;
            }
            if (tt < 0) return false;
            t = tt; return true;
        }

        // ---- overlaps ----
        /// <summary>True once test holds for a triangle whose node box meets the query box qmn..qmx.</summary>
        bool AnyTriangle(Vector3 qmn, Vector3 qmx, Func<int, bool> test)
        {
            if (count == 0) return false;
            Span<int> stack = stackalloc int[128]; int sp = 0; stack[sp++] = 0;
            while (sp > 0)
            {
                int id = stack[--sp];
                if (!BoxBox(nmin[id], nmax[id], qmn, qmx)) continue;
                if (ncount[id] > 0)
                {
                    for (int i = nstart[id], e = nstart[id] + ncount[id]; i < e; i++)
                        if (test(order[i])) return true;
                }
                else if (sp + 2 <= stack.Length) { stack[sp++] = id + 1; stack[sp++] = nright[id]; }
            }
            return false;
        }
        public bool OverlapSphere(Vector3 p, float r) =>
            AnyTriangle(p - new Vector3(r, r, r), p + new Vector3(r, r, r), t => (ClosestOnTriangle(p, a[t], b[t], c[t]) - p).sqrMagnitude <= r * r);
        public bool OverlapCapsule(Vector3 p0, Vector3 p1, float r) =>
            AnyTriangle(Vector3.Min(p0, p1) - new Vector3(r, r, r), Vector3.Max(p0, p1) + new Vector3(r, r, r), t => SegmentTriangleSqr(p0, p1, a[t], b[t], c[t], n[t]) <= r * r);
        /// <summary>An oriented box (centre, unit axes, half extents) against the triangles: the separating axis test.</summary>
        public bool OverlapBox(Vector3 cen, Vector3 u0, Vector3 u1, Vector3 u2, Vector3 e, Bounds worldBox) =>
            AnyTriangle(worldBox.min, worldBox.max, t =>
            {
                Vector3 da = a[t] - cen, db = b[t] - cen, dc = c[t] - cen;
                var v0 = new Vector3(Vector3.Dot(da, u0), Vector3.Dot(da, u1), Vector3.Dot(da, u2));
                var v1 = new Vector3(Vector3.Dot(db, u0), Vector3.Dot(db, u1), Vector3.Dot(db, u2));
                var v2 = new Vector3(Vector3.Dot(dc, u0), Vector3.Dot(dc, u1), Vector3.Dot(dc, u2));
                return TriAabb(v0, v1, v2, e);
            });
        /// <summary>Triangle (in the box's frame) against the box [-h, h] (Akenine-Möller's 13 axes).</summary>
        static bool TriAabb(Vector3 v0, Vector3 v1, Vector3 v2, Vector3 h)
        {
            for (int i = 0; i < 3; i++)
            {
                float mn = Math.Min(v0[i], Math.Min(v1[i], v2[i])), mx = Math.Max(v0[i], Math.Max(v1[i], v2[i]));
                if (mn > h[i] || mx < -h[i]) return false;
            }
            var f0 = v1 - v0; var f1 = v2 - v1; var f2 = v0 - v2;
            var nrm = Vector3.Cross(f0, f1);
            {
                float rr = h.x * Math.Abs(nrm.x) + h.y * Math.Abs(nrm.y) + h.z * Math.Abs(nrm.z);
                if (Math.Abs(Vector3.Dot(nrm, v0)) > rr) return false;
            }
            for (int i = 0; i < 3; i++)
            {
                var f = i == 0 ? f0 : i == 1 ? f1 : f2;
                for (int j = 0; j < 3; j++)
                {
                    Vector3 axis = j == 0 ? new Vector3(0, -f.z, f.y) : j == 1 ? new Vector3(f.z, 0, -f.x) : new Vector3(-f.y, f.x, 0);
                    if (axis.sqrMagnitude < 1e-14f) continue;
                    float p0 = Vector3.Dot(v0, axis), p1 = Vector3.Dot(v1, axis), p2 = Vector3.Dot(v2, axis);
                    float rr = h.x * Math.Abs(axis.x) + h.y * Math.Abs(axis.y) + h.z * Math.Abs(axis.z);
                    if (Math.Min(p0, Math.Min(p1, p2)) > rr || Math.Max(p0, Math.Max(p1, p2)) < -rr) return false;
                }
            }
            return true;
        }

        /// <summary>Closest point of triangle abc to p (Ericson, Real-Time Collision Detection 5.1.5).</summary>
        internal static Vector3 ClosestOnTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
        {
            var ab = b - a; var ac = c - a; var ap = p - a;
            float d1 = Vector3.Dot(ab, ap), d2 = Vector3.Dot(ac, ap);
            if (d1 <= 0 && d2 <= 0) return a;
            var bp = p - b; float d3 = Vector3.Dot(ab, bp), d4 = Vector3.Dot(ac, bp);
            if (d3 >= 0 && d4 <= d3) return b;
            float vc = d1 * d4 - d3 * d2;
            if (vc <= 0 && d1 >= 0 && d3 <= 0) return a + ab * (d1 / (d1 - d3));
            var cp = p - c; float d5 = Vector3.Dot(ab, cp), d6 = Vector3.Dot(ac, cp);
            if (d6 >= 0 && d5 <= d6) return c;
            float vb = d5 * d2 - d1 * d6;
            if (vb <= 0 && d2 >= 0 && d6 <= 0) return a + ac * (d2 / (d2 - d6));
            float va = d3 * d6 - d5 * d4;
            if (va <= 0 && (d4 - d3) >= 0 && (d5 - d6) >= 0) return b + (c - b) * ((d4 - d3) / ((d4 - d3) + (d5 - d6)));
            float den = 1f / (va + vb + vc);
            return a + ab * (vb * den) + ac * (vc * den);
        }
        /// <summary>Squared distance between segment p0-p1 and triangle abc (n its unit normal).</summary>
        static float SegmentTriangleSqr(Vector3 p0, Vector3 p1, Vector3 a, Vector3 b, Vector3 c, Vector3 n)
        {
            // crossing the triangle's plane inside it: distance 0
            float s0 = Vector3.Dot(p0 - a, n), s1 = Vector3.Dot(p1 - a, n);
            if ((s0 <= 0 && s1 >= 0) || (s0 >= 0 && s1 <= 0))
            {
                float den = s0 - s1;
                var x = Math.Abs(den) < 1e-12f ? p0 : p0 + (p1 - p0) * (s0 / den);
                if ((ClosestOnTriangle(x, a, b, c) - x).sqrMagnitude < 1e-10f) return 0;
            }
            float best = (ClosestOnTriangle(p0, a, b, c) - p0).sqrMagnitude;
            best = Math.Min(best, (ClosestOnTriangle(p1, a, b, c) - p1).sqrMagnitude);
            best = Math.Min(best, SegSegSqr(p0, p1, a, b));
            best = Math.Min(best, SegSegSqr(p0, p1, b, c));
            best = Math.Min(best, SegSegSqr(p0, p1, c, a));
            return best;
        }
        /// <summary>Squared distance between segments p1-q1 and p2-q2 (Ericson 5.1.9).</summary>
        static float SegSegSqr(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2)
        {
            var d1 = q1 - p1; var d2 = q2 - p2; var r = p1 - p2;
            float a = Vector3.Dot(d1, d1), e = Vector3.Dot(d2, d2), f = Vector3.Dot(d2, r);
            float s, t;
            if (a <= 1e-12f && e <= 1e-12f) return r.sqrMagnitude;
            if (a <= 1e-12f) { s = 0; t = Mathf.Clamp01(f / e); }
            else
            {
                float c = Vector3.Dot(d1, r);
                if (e <= 1e-12f) { t = 0; s = Mathf.Clamp01(-c / a); }
                else
                {
                    float b = Vector3.Dot(d1, d2), den = a * e - b * b;
                    s = den != 0 ? Mathf.Clamp01((b * f - c * e) / den) : 0;
                    t = (b * s + f) / e;
                    if (t < 0) { t = 0; s = Mathf.Clamp01(-c / a); }
                    else if (t > 1) { t = 1; s = Mathf.Clamp01((b - c) / a); }
                }
            }
            return (p1 + d1 * s - (p2 + d2 * t)).sqrMagnitude;
        }
    }
}
