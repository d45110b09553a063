/*
 * Triangulates a simple polygon by ear clipping, projecting each vertex onto the XZ plane and
 * returning indices into the input array. Area orients the working index list counter-clockwise,
 * Snip tests whether three consecutive corners form an ear, and InsideTriangle checks the
 * remaining vertices against it; all three read the static points buffer that only Triangulate
 * fills.
 */
using System.Collections.Generic;
using UnityEngine;

public class MeshHelper
{
    private static List<Vector2> points = new List<Vector2>();

    public static int[] Triangulate(Vector3[] vertices)
    {
        if (points == null)
            points = new List<Vector2>();
        else
            points.Clear();
        foreach (Vector3 point in vertices)
        {
            points.Add(new Vector2(point.x, point.z));
        }
        var indices = new List<int>();
        int n = points.Count;
        if (n < 3)
            return indices.ToArray();

        int[] V = new int[n];
        if (Area() > 0)
        {
            for (int v = 0; v < n; v++)
                V[v] = v;
        }
        else
        {
            for (int v = 0; v < n; v++)
                V[v] = (n - 1) - v;
        }
        int nv = n;
        // If 2 * nv attempts pass without clipping an ear, as on a self-intersecting outline, the
        // triangles found so far are returned.
        int count = 2 * nv;
        for (int v = 0, vv = nv - 1; nv > 2;)
        {
            if ((count--) <= 0)
                return indices.ToArray();

            int u = vv;
            if (nv <= u)
                u = 0;
            vv = u + 1;
            if (nv <= vv)
                vv = 0;
            int w = vv + 1;
            if (nv <= w)
                w = 0;
            if (Snip(u, vv, w, nv, V))
            {
                int a, b, c, s, t;
                a = V[u];
                b = V[vv];
                c = V[w];

                indices.Add(a);
                indices.Add(b);
                indices.Add(c);
                ++v;
                s = vv;
                for (t = vv + 1; t < nv; t++)
                    V[s++] = V[t];
                nv--;
                count = 2 * nv;
            }
        }
        // Reversing flips each triangle's vertex order against the counter-clockwise order built
        // above; a square given as (0,0), (1,0), (1,1), (0,1) in x,z yields 3,2,1,1,0,3.
        indices.Reverse();
        return indices.ToArray();
    }
    private static float Area()
    {
        int n = points.Count;

        float A = 0.0f;

        for (int p = n - 1, q = 0; q < n; p = q++)
        {
            Vector2 pval = points[p];
            Vector2 qval = points[q];
            A += pval.x * qval.y - qval.x * pval.y;
        }

        return (A * 0.5f);
    }
    private static bool Snip(int u, int v, int w, int n, int[] V)
    {
        int p;
        Vector2 A = points[V[u]];
        Vector2 B = points[V[v]];
        Vector2 C = points[V[w]];

        // A cross product below Epsilon means the corner is reflex or collinear, so it is not an
        // ear.
        if (Mathf.Epsilon > (((B.x - A.x) * (C.y - A.y)) - ((B.y - A.y) * (C.x - A.x))))
            return false;

        for (p = 0; p < n; p++)
        {
            if ((p == u) || (p == v) || (p == w))
                continue;
            Vector2 P = points[V[p]];
            if (InsideTriangle(A, B, C, P))
                return false;
        }

        return true;
    }
    private static bool InsideTriangle(Vector2 A, Vector2 B, Vector2 C, Vector2 P)
    {
        float ax, ay, bx, by, cx, cy, apx, apy, bpx, bpy, cpx, cpy;
        float cCROSSap, bCROSScp, aCROSSbp;

        ax = C.x - B.x; ay = C.y - B.y;
        bx = A.x - C.x; by = A.y - C.y;
        cx = B.x - A.x; cy = B.y - A.y;
        apx = P.x - A.x; apy = P.y - A.y;
        bpx = P.x - B.x; bpy = P.y - B.y;
        cpx = P.x - C.x; cpy = P.y - C.y;

        aCROSSbp = ax * bpy - ay * bpx;
        cCROSSap = cx * apy - cy * apx;
        bCROSScp = bx * cpy - by * cpx;

        // With edges taken in A, B, C order, this holds for points inside or on the border of a
        // counter-clockwise triangle.
        return ((aCROSSbp >= 0f) && (bCROSScp >= 0f) && (cCROSSap >= 0f));
    }
}
