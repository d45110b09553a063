using System;
using System.Collections.Concurrent;
using System.Linq;
using UnityEngine;

namespace gardador.Pathfinding
{
    /// <summary>
    /// Describes a request for pathfinding to the server. Eventually the path is filled in with the corresponding pathfinding request once the server fulfills it.
    /// </summary>
    [System.Serializable]
    public class PathRequest
    {
        /// <summary>
        /// Order of urgency of the path requested
        /// </summary>
        internal int priority;
        /// <summary>
        /// The controlling game object
        /// </summary>
        public GameObject gameObject;
        /// <summary>
        /// Invalidate and Validate always change this together with isValid, but Clear resets only
        /// isValid and leaves this as it was.
        /// </summary>
        public bool active = false;
        public Vector3 from;
        public Vector3 to;
        internal Vector3 from_w, to_w;
        public Vector3 source => from;
        public Vector3 target => to;
        public float unitRadius;
        public PathRequestStatus status;
        public enum PathRequestStatus
        {
            Idle, Queued, Calculating, Success, Failed
        }

        /// <summary>
        /// Determines whether we want to navigate points directly. Some actors may not be able to handle navigation this way.
        /// </summary>
        public bool isStraightPath = false;
        /// <summary>
        /// Should we use <see cref="Context"/> navigation grid for finding paths: This creates a path that is hunting the humans trail, staying close to the source of the current player, not necessarily the shortest. 
        /// Other actors need to follow their unique targets rather than this. This will also fail to find a target if 
        /// they are not found nearby to the navigation location.
        /// </summary>
        public bool useTrailing;

        // internal, the request may have been populated, but it may not be valid since we may have invalidated it if the user dropped
        internal bool isValid = false;
        /// <summary>
        /// Only Queued and Calculating count as in the pipeline. Idle, Success and Failed all read
        /// as out of it.
        /// </summary>
        public bool isInPipeline => status == PathRequestStatus.Calculating || status == PathRequestStatus.Queued;

        // we have the path itself, hence we should mark it as invalid to begin with.
        public Path path = null;
        // intermediate pending path we wish to surrender to the user
        internal volatile Path pendingPath = null;
        /// <summary>
        /// Marks the path request invalid, so <see cref="PathServer"/> no longer services this request.
        /// </summary>
        public void Invalidate()
        {
            isValid = false;
            active = false;
        }

        /// <summary>
        /// Make this path valid for <see cref="PathServer"/> to service
        /// </summary>
        public void Validate()
        {
            isValid = true;
            active = true;

        }

        /// <summary>
        /// Attempts to update the path on the user process. Use this by itself if you already captured
        /// the locks.
        /// </summary>
        public bool UpdatePath()
        {
            // A pending path is handed over only while status is Success or Idle. During Queued,
            // Calculating or Failed it stays pending and this returns false.
            if (pendingPath != null)
            {
                if(status == PathRequestStatus.Success || status == PathRequestStatus.Idle)
                {
                    path = this.pendingPath;
                    // The result of Consume is not checked, so an empty pending path still
                    // replaces path. On a fresh Path this moves the index from -1 to 0, making the
                    // first point current.
                    path.Consume(1);
                    pendingPath = null;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Status and active are left untouched, so a request still in the pipeline stays there.
        /// </summary>
        public void Clear()
        {
            isValid = false;
            path = null;
        }

        public bool hasPath => path != null;

        public Vector3 currentWaypoint
        {
            get
            {
                // With no path the owner's own position is returned, so a follower holds still.
                // This needs gameObject set, which the parameterless constructor does not do.
                if (path == null)
                    return gameObject.transform.position;
                return this.path.currentWaypoint;
            }
        }

        public Vector3 nextWaypoint
        {
            get
            {
                if (path == null)
                    return gameObject.transform.position;

                return path.NextWaypoint;
            }
        }

        /// <summary>
        /// Returns the length of the current path, according to how many points are remaining in the list.
        /// </summary>
        public int pathLength
        {
            get
            {
                if (path == null)
                    return 0;

                // Counts from the current index. With 5 points at index 2 this gives 3; before the
                // first consume (index -1) it gives 6.
                return path.wayPoints.Count - path.waypointIndex;
            }
        }

        /// <summary>
        /// Alerts the <see cref="Path"/> to continue calculating the path, and by implication marks the current waypoint cache.
        /// </summary>
        public bool ConsumePath()
        {
            if (path == null)
                return false;
            var valid = path.Consume(); // Mark a new current waypoint
            if (!valid)
            {
                // Once the path runs out, the waypoint is pinned to the owner and status goes to
                // Idle. That lets UpdatePath accept the next pending path.
                path.currentWaypoint = gameObject.transform.position;
                status = PathRequestStatus.Idle;
            }
            return valid;
        }

        /// <summary>
        /// Alerts the <see cref="Path"/> to continue calculating the path, and by implication marks the current waypoint cache.
        /// Assumes the owning <see cref="GameObject"/>'s current position.
        /// </summary>
        public bool ConsumePath(Vector3 position, Vector3 direction)
        {
            if (path == null)
                return false;
            var valid = path.Consume(position, direction); // Mark a new current waypoint

            if (!valid)
            {
                path.currentWaypoint = gameObject.transform.position;
                status = PathRequestStatus.Idle;
            }
            return valid;
        }
        /// <summary>
        /// Draws the path for debugging purposes, if one exists.
        /// </summary>
        public void DrawPath()
        {
            Gizmos.color = Color.yellow;
            // Call from a gizmo drawing callback; Unity only draws Gizmos there. Each segment
            // needs a pair of points, hence the Count > 1 check.
            if (path == null)
                return;
            if (path.wayPoints.Count > 1)
            {
                for (int i = 0; i < path.wayPoints.Count - 1; i++)
                {
                    var dist = Vector3.Distance(path.wayPoints[i], path.wayPoints[i + 1]);
                    var dir = (path.wayPoints[i + 1] - path.wayPoints[i]).normalized;
                    {
                        // One cube per whole unit of segment length, rounded up. A 2.4 long
                        // segment gets 3.
                        var bounds = Mathf.CeilToInt(dist);
                        for (int j = 0; j < bounds; j++)
                        {
                            Gizmos.DrawCube(path.wayPoints[i] + dir * (float)j / bounds,
                                Vector3.one * 0.3f);
                        }
                    }
                    Gizmos.DrawSphere(path.wayPoints[i], 0.125f);
                    Gizmos.DrawLine(path.wayPoints[i], path.wayPoints[i + 1]);
                }
            }
        }

        /// <summary>
        /// Leaves gameObject and path null. Status takes the enum default, Idle.
        /// </summary>
        public PathRequest()
        {
            this.isValid = false;
        }

        public PathRequest(GameObject owner)
        {
            this.gameObject = owner;
            this.status = PathRequestStatus.Idle;
            // An empty Path makes hasPath true even though there are no waypoints yet.
            this.path = new Path();
        }

        public override string ToString()
        {
            return from.ToString() + " -> " + to.ToString();
        }
    }

}
