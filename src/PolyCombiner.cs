/*
 * Unions two polygons, given as point loops in the XZ plane, into one outline. Merge turns each
 * point array into a closed ring of Vertex and Edge objects. It then splits every crossing pair of
 * edges at the point LinesIntersect reports, until no crossing is left or an iteration cap is
 * reached. If nothing crossed, it passes b back and returns false. Otherwise it links the
 * remaining edges into a vertex graph, starts from the vertex nearest the minimum-X, minimum-Z
 * corner, and walks to the connection with the largest relative angle until it returns to the
 * start; Y is ignored, since intersection points are built with Y at 0.
 */
using System.Collections.Generic;
using UnityEngine;

public class PolyCombiner
{

    /// <summary>
    /// Graph node; the connections list is created on first use and kept symmetric by Connect and
    /// Disconnect.
    /// </summary>
    class Vertex
    {
        public Vector3 position;
        public List<Vertex> connections;
        public bool visited;

        /// <summary>
        /// Adds v to this node's list and this node to v's, skipping duplicates, so the adjacency
        /// stays two-way.
        /// </summary>
        public void Connect(Vertex v)
        {
            if (connections == null)
                connections = new List<Vertex>();

            if (!connections.Contains(v))
                connections.Add(v);

            if (v.connections == null)
                v.connections = new List<Vertex>();

            if (!v.connections.Contains(this))
                v.connections.Add(this);
        }
        /// <summary>
        /// Reverse of Connect; missing lists are created empty and absent links are ignored.
        /// </summary>
        public void Disconnect(Vertex v)
        {
            if (connections == null)
                connections = new List<Vertex>();

            if (connections.Contains(v))
                connections.Remove(v);

            if (v.connections == null)
                v.connections = new List<Vertex>();

            if (v.connections.Contains(this))
                v.connections.Remove(this);
        }
    }
    /// <summary>
    /// Directed segment from a to b.
    /// </summary>
    class Edge
    {
        public Vertex a;
        public Vertex b;

        public Vector3 Direction { get { return (b.position - a.position).normalized; } }

        public bool visited;
        public bool split;

        /// <summary>
        /// Compares vertex references, not positions, in both orientations.
        /// </summary>
        public static bool HasCommonPoints(Edge a, Edge b)
        {
            return a.a == b.a ||
                   a.b == b.b ||
                   a.a == b.b ||
                   a.b == b.a;
        }
        /// <summary>
        /// Returns a new edge with the ends swapped; the vertex objects themselves are shared.
        /// </summary>
        public static Edge Flip(Edge e)
        {
            return new Edge() { a = e.b, b = e.a };
        }
    }
    class IntersectionPoint
    {
        public Vector3 position;
        public Vertex[] points;
    }

    public static bool Merge(Vector3[] a, Vector3[] b, out Vector3[] result)
    {
        List<Edge> edgesA = new List<Edge>();
        List<Edge> edgesB = new List<Edge>();
        List<Vertex> unionedVertices = new List<Vertex>();


        List<Edge> finalEdges = new List<Edge>();
        bool intersected = false;

        List<Vertex> verticesA = new List<Vertex>();
        // Every input point becomes its own Vertex, so equal points in a and b remain separate
        // objects.
        for (int i = 0; i < a.Length; i++)
        {
            int j = (i + 1) % a.Length;
            Vertex newVertex = new Vertex() { position = a[i] };
            verticesA.Add(newVertex);
        }

        // The modulo closes the ring: with 4 points the edges are 0-1, 1-2, 2-3 and 3-0.
        for (int i = 0; i < verticesA.Count; i++)
        {
            int j = (i + 1) % verticesA.Count;
            edgesA.Add(new Edge() { a = verticesA[i], b = verticesA[j] });
        }
        // The edges keep their own vertex references, so clearing the list leaves edgesA intact
        // and lets the list be reused for b.
        verticesA.Clear();

        List<Vertex> verticesB = verticesA;
        for (int i = 0; i < b.Length; i++)
        {
            int j = (i + 1) % a.Length;
            Vertex newVertex = new Vertex() { position = b[i] };
            verticesB.Add(newVertex);
        }

        for (int i = 0; i < verticesB.Count; i++)
        {
            int j = (i + 1) % verticesB.Count;
            edgesB.Add(new Edge() { a = verticesB[i], b = verticesB[j] });
        }

        bool intersectionGiven = true;
        // Caps the splitting pass at 1024 rounds.
        int loop = 1025;
        do
        {
            intersectionGiven = false;
            loop--;
            if (loop <= 0) break;
            for (int i = 0; i < edgesA.Count; i++)
            {
                for (int j = 0; j < edgesB.Count; j++)
                {
                    Vector3 inter;
                    // Segments that only touch at an endpoint (within 0.001) or run nearly
                    // parallel don't count, so the halves meeting at a new interVert are not split
                    // there again.
                    if (LinesIntersect(edgesA[i].a.position, edgesA[i].b.position, edgesB[j].a.position, edgesB[j].b.position, out inter))
                    {
                        // Both crossing edges are replaced by two halves meeting at one shared
                        // interVert; the halves go to the end of the lists and are checked later
                        // in the scan.
                        intersectionGiven = true;
                        Vertex interVert = new Vertex() { position = inter };
                        Edge edgeA = edgesA[i];
                        edgeA.a.Disconnect(edgeA.b);
                        edgesA.Add(new Edge() { a = edgeA.a, b = interVert });
                        edgesA.Add(new Edge() { a = interVert, b = edgeA.b });
                        edgesA.Remove(edgeA);

                        Edge edgeB = edgesB[j];
                        edgeB.a.Disconnect(edgeB.b);
                        edgesB.Add(new Edge() { a = edgeB.a, b = interVert });
                        edgesB.Add(new Edge() { a = interVert, b = edgeB.b });
                        edgesB.Remove(edgeB);

                        intersected = true;

                        // Both lists changed, so the scan restarts from the front.
                        i = 0;
                        j = 0;
                    }
                }
            }
        } while (intersectionGiven);

        
        // Gathers edges from both polygons that aren't flagged split.
        finalEdges.Clear();
        for (int i = 0; i < edgesA.Count; i++)
        {
            if (!edgesA[i].split)
                finalEdges.Add(edgesA[i]);
        }
        for (int i = 0; i < edgesB.Count; i++)
        {
            if (!edgesB[i].split)
                finalEdges.Add(edgesB[i]);
        }


        // Fix vertices
        if(!intersected)
        {
            // No edge pair crossed, so there is nothing to join; b is returned as the result and
            // false reports that no merge happened.
            result = b;
            return false;
        }
        

        unionedVertices.Clear();
        // Registers each edge's start vertex once and links both ends, building the graph the walk
        // below follows.
        for (int i = 0; i < finalEdges.Count; i++)
        {
            if (!unionedVertices.Contains(finalEdges[i].a))
                unionedVertices.Add(finalEdges[i].a);

            finalEdges[i].a.Connect(finalEdges[i].b);
        }

        // Convex the results
        float minX = float.MaxValue;
        float minZ = float.MaxValue;
        // The point (minX, 0, minZ) is the corner of the bounding box; the vertex closest to it
        // becomes the start.
        for (int i = 0; i < unionedVertices.Count; i++)
        {
            minX = Mathf.Min(minX, unionedVertices[i].position.x);
            minZ = Mathf.Min(minZ, unionedVertices[i].position.z);
        }

        // Fallback start, replaced by the first vertex whose distance to the corner is below
        // float.MaxValue.
        Vertex startingVertex = edgesA[0].a;
        Vector3 cornerMost = new Vector3(minX, 0, minZ);
        float distFromCorner = float.MaxValue;
        for (int i = 0; i < unionedVertices.Count; i++)
        {
            float dist = Vector3.Distance(unionedVertices[i].position, cornerMost);
            if (dist < distFromCorner)
            {
                distFromCorner = dist;
                startingVertex = unionedVertices[i];
            }
        }


        List<Vector3> orderedResult = new List<Vector3>();
        Vertex current = startingVertex;
        // Initial heading toward the first neighbour; if some edge ends at the start vertex, the
        // loop below resets the heading to point from the start back to that edge's start vertex.
        Vector3 dir = (current.connections[0].position - current.position).normalized;
        for (int i = 0; i < finalEdges.Count; i++)
        {
            if (finalEdges[i].b == current)
            {
                dir = (finalEdges[i].a.position - finalEdges[i].b.position).normalized;
                current = finalEdges[i].b;
                break;
            }
        }
        current.visited = true;
        orderedResult.Add(current.position);

        do
        {
            // Scores each neighbour by relAngle in the range 180 to 540 and keeps the largest.
            // E.g. heading +X gives dirAngle 180: a neighbour toward +Z scores 450, one further
            // along +X scores 360, one toward -Z scores 270, and one back toward -X scores 180.
            float dirAngle = Mathf.Atan2(dir.z, dir.x) * Mathf.Rad2Deg + 180;
            Vertex v = null;
            Vector3 outVec = Vector3.Cross(-Vector3.up, dir).normalized;
            float maxAngle = -1000;
            for (int i = 0; i < current.connections.Count; i++)
            {
                // Visited vertices are skipped except the start, so the walk can close the loop
                // without revisiting others.
                if (current.connections[i].visited && current.connections[i] != startingVertex)
                    continue;

                Vector3 cDir = -(current.connections[i].position - current.position).normalized;

                float angle = Mathf.Atan2(cDir.z, cDir.x) * Mathf.Rad2Deg + 180;
                float relAngle = 180 + WrapAngle(angle - dirAngle);

                if (relAngle > maxAngle)
                {
                    maxAngle = relAngle;

                    v = current.connections[i];
                }
            }

            // If no neighbour qualifies, the walk stops and the outline collected so far is
            // returned.
            if (v == null)
                break;

            dir = (v.position - current.position).normalized;
            current = v;
            current.visited = true;
            orderedResult.Add(current.position);


        } while (current != startingVertex);
        // Reversed to flip the winding of the traced order.
        orderedResult.Reverse();

        result = orderedResult.ToArray();
        return true;
    }

    /// <summary>
    /// Segment-segment test in the XZ plane. Touching endpoints and near-parallel directions (|dot|
    /// above 0.99999) return false. Otherwise denominator is the 2D cross of the two directions,
    /// and a02 and a12 are the numerators; a crossing within both segments needs each numerator to
    /// share the denominator's sign and not exceed it. The point is then p0 +
    /// (a12/denominator)·(p1-p0). E.g. p0 (0,0), p1 (2,0), p2 (1,-1), p3 (1,1) as (x,z):
    /// denominator 4, a02 2, a12 2, so t 0.5 gives (1,0).
    /// </summary>
    public static bool LinesIntersect(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, out Vector3 intersection)
    {
        intersection = Vector3.zero;

        if (Vector3.Distance(p0, p2) < 0.001f)
        {
            intersection = p0;
            return false;
        }
        if (Vector3.Distance(p0, p3) < 0.001f)
        {
            intersection = p0;
            return false;
        }
        if (Vector3.Distance(p1, p2) < 0.001f)
        {
            intersection = p1;
            return false;
        }
        if (Vector3.Distance(p1, p3) < 0.001f)
        {
            intersection = p1;
            return false;
        }

        Vector3 d1 = p1 - p0;
        Vector3 d2 = p3 - p2;
        float d1d2 = Mathf.Abs(Vector3.Dot(d1.normalized, d2.normalized));
        if (d1d2 > 0.99999f)
            return false;

        float a12;

        float dx01 = p1.x - p0.x;
        float dz01 = p1.z - p0.z;
        float dx23 = p3.x - p2.x;
        float dz23 = p3.z - p2.z;
        float denominator = dx01 * dz23 - dx23 * dz01;

        // Exact-zero check guards the divisions below after the dot test.
        if (denominator == 0)
        {
            return false;
        }
        bool denominatorIsPositive = denominator > 0;

        float dx02 = p0.x - p2.x;
        float dz02 = p0.z - p2.z;

        float a02 = dx01 * dz02 - dz01 * dx02;
        if ((a02 < 0) == denominatorIsPositive)
        {
            return false;
        }


        a12 = dx23 * dz02 - dz23 * dx02;
        if ((a12 < 0) == denominatorIsPositive)
        {
            return false;
        }

        if ((a02 > denominator) == denominatorIsPositive || (a12 > denominator) == denominatorIsPositive)
            return false;

        float isect1 = a12 / denominator;
        intersection.x = p0.x + isect1 * dx01;
        intersection.z = p0.z + isect1 * dz01;
        return true;
    }

    /// <summary>
    /// Even-odd ray cast toward +X: each polygon edge crossed by the ray toggles inside. The
    /// half-open Z test stops a vertex lying on the ray from counting twice, and it ensures the
    /// division only happens when the edge's Z values differ.
    /// </summary>
    private static bool AreaContains(Vector3 point, params Vector3[] area)
    {
        bool inside = false;

        for (int i = 0, j = area.Length - 1; i < area.Length; j = i++)
        {
            if (((area[i].z <= point.z && point.z < area[j].z) ||
                 (area[j].z <= point.z && point.z < area[i].z)) &&
                (point.x < (area[j].x - area[i].x) * (point.z - area[i].z) / (area[j].z - area[i].z) + area[i].x))
            {
                inside = !inside;
            }
        }

        return inside;
    }

    /// <summary>
    /// Brings an angle into [0, 360), e.g. -90 becomes 270 and 450 becomes 90.
    /// </summary>
    private static float WrapAngle(float angle)
    {
        while (angle < 0)
            angle += 360;
        while (angle >= 360)
            angle -= 360;

        return angle;
    }
    /// <summary>
    /// Signed angle in degrees from a to b in the XZ plane, from Atan2 of the 2D cross and dot
    /// products.
    /// </summary>
    private static float AngleBetween(Vector3 a, Vector3 b)
    {
        float det = a.x * b.z - b.x * a.z;
        float dot = a.x * b.x + a.z * b.z;

        return Mathf.Atan2(det, dot) * Mathf.Rad2Deg;
    }
}
