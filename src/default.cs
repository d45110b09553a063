/*
 * Two scene components. PathfindingTester requests a path to a followed transform whenever its
 * agent has no path and move is set. PatrolPoint forms a graph of connected points. A point
 * becomes unspawnable while a camera sees it, and spawnable again 2 s after leaving view, provided
 * it is not blocked. The recursive searches walk connected spawnable points depth-first and mark
 * each visited point with _checked. They only ever set _checked to true, so a point marked by one
 * search is skipped by later searches until something resets it.
 */
using System.Collections.Generic;
using UnityEngine;

// PathfindingTester
public class PathfindingTester : MonoBehaviour
{
    public Transform followTransform;
    public gardador.Pathfinding.PathfindingAgent agent;
    public bool move;

    private void Start()
    {

    }

    private void Update()
    {
        // A new request is sent only while no path is held, so requests are not repeated every
        // frame once a path exists.
        if (!this.agent.hasPath && this.move)
        {
            this.agent.RequestPath(this.followTransform.position);
        }
    }
}

// PatrolPoint
public class PatrolPoint : MonoBehaviour
{
    private void Start()
    {
        isSpawnable = false;
        isVisible = false;

        // Add a Renderer with a mesh if missing so that the visibility callbacks are received
        if (GetComponent<Renderer>() == null)
        {
            gameObject.AddComponent<MeshRenderer>();
            MeshFilter filter = GetComponent<MeshFilter>();
            if (filter == null) { filter = gameObject.AddComponent<MeshFilter>(); }
            // The cube exists only to lend its mesh and is destroyed at once.
            GameObject primitive = GameObject.CreatePrimitive(PrimitiveType.Cube);
            filter.sharedMesh = primitive.GetComponent<MeshFilter>().sharedMesh;
            DestroyImmediate(primitive);
        }
    }

    private void OnBecameVisible()
    {
        isSpawnable = false;
        isVisible = true;
    }

    private void OnBecameInvisible()
    {
        isVisible = false;
        // Starts the 2 s cooldown that Update counts down while the point is out of view.
        spawnCooldown = 2.0f;
    }

    public float spawnRadius = 1.0f;

    public List<PatrolPoint> connectedPoints = new List<PatrolPoint>();
    public bool isSpawnable { get; private set; }
    public bool isVisible { get; private set; }

    public bool IsConnected(PatrolPoint pp)
    {
        // The starting point does not have to be spawnable, but every point visited after it does.
        if (pp == this) { return true; }

        bool connected = false;
        _checked = true;

        for (int i = 0; i < connectedPoints.Count; i++)
        {
            if (!connectedPoints[i]._checked && connectedPoints[i].isSpawnable)
            {
                if (connectedPoints[i].IsConnected(pp))
                {
                    connected = true;
                    break;
                }
            }
        }

        return connected;
    }

    public PatrolPoint GetNearestConnected(Vector3 point)
    {
        // Squared distances are compared to avoid square roots; the start point is the initial
        // best.
        float distance = (point - transform.position).sqrMagnitude;
        PatrolPoint nearest = this;
        _checked = true;
        for (int i = 0; i < connectedPoints.Count; i++)
        {
            if (!connectedPoints[i]._checked && connectedPoints[i].isSpawnable)
            {
                connectedPoints[i].GetNearestConnected(point, ref nearest, ref distance);
            }
        }
        return nearest;
    }

    /// <summary>
    /// Carries the best point and distance found so far by ref through the recursion.
    /// </summary>
    void GetNearestConnected(Vector3 point, ref PatrolPoint nearest, ref float distance)
    {
        float thisDistance = (point - transform.position).sqrMagnitude;
        if (thisDistance < distance)
        {
            nearest = this;
            distance = thisDistance;
        }


        _checked = true;
        for (int i = 0; i < connectedPoints.Count; i++)
        {
            if (!connectedPoints[i]._checked && connectedPoints[i].isSpawnable)
            {
                connectedPoints[i].GetNearestConnected(point, ref nearest, ref distance);
            }
        }
    }

    private void Update()
    {
        if (!isVisible)
        {
            spawnCooldown = Mathf.Max(0, spawnCooldown - Time.deltaTime);
            // Spawnability is recomputed only while the point is out of view; becoming visible
            // clears it directly.
            isSpawnable = spawnCooldown <= 0.0f && !isBlocked;
        }
    }


    private void OnDrawGizmos()
    {
        // Patrol points
        if (isBlocked)
        {
            // A blocked point is drawn as a red sphere; otherwise a cube, green when spawnable and
            // yellow when not, plus a wire sphere of spawnRadius.
            Gizmos.color = Color.red;
            Gizmos.DrawSphere(transform.position, 1.0f);
        }
        else
        {
            if (isSpawnable)
            {
                Gizmos.color = Color.green;
            }
            else
            {
                Gizmos.color = Color.yellow;
            }


            Gizmos.DrawCube(transform.position, Vector3.one);
            Gizmos.DrawWireSphere(transform.position, spawnRadius);
        }

        Gizmos.color = Color.white;
    }

    public int ID;
    public int distanceToStartpont;

    public bool isBlocked = false;
    public int blockIndex;

    public Vector3 screenPosition;

    float spawnCooldown = 0.0f;

    /// <summary>
    /// Visit mark shared by IsConnected and GetNearestConnected.
    /// </summary>
    [HideInInspector]
    public bool _checked;
}
