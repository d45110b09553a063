using System;
using UnityEngine;
using System.Collections.Generic;
using Object = System.Object;
using System.Linq;

namespace gardador.Pathfinding
{
    public class Path
    {
        /// <summary>
        /// Returns whether the path is valid or not, still retaining data from the origin source and target destination
        /// points for artificial extrapolation.
        /// </summary>
        public bool isValid { get; internal set; }

        /// <summary>
        /// -1 means nothing has been consumed yet; Next increments before it reads.
        /// </summary>
        internal int waypointIndex;
    
        /// <summary>
        /// Volatile covers only the list reference, not the list's contents.
        /// </summary>
        public volatile List<Vector3> wayPoints;
 
        /// <summary>
        /// The point along the path the unit should be attempting to reach next
        /// </summary>
        public Vector3 currentWaypoint;
        public Vector3 sourcePoint;

        public Path()
        {
            this.wayPoints = new List<Vector3>();
            this.waypointIndex = -1;
            isValid = false;
        }

        /// <summary>
        /// Directly set the waypoint to the given index.
        /// </summary>
        public void SetWaypoint(int index)
        {
            // The upper bound excludes the last index. With 4 points only 0 to 2 are accepted;
            // anything else is silently ignored.
            if (index > -1 && index < wayPoints.Count-1)
            {
                waypointIndex = index;
                currentWaypoint = wayPoints[index];
            }
        }

        /// <summary>
        /// Advance the current waypoint by the given <see cref="depth"/> (default = 1), and return whether
        /// we were successful in consuming the next waypoint.
        /// </summary>
        /// <exception cref="Exception"><see cref="wayPoints"/> is null, make sure the path has waypoints</exception>
        public bool Consume(int depth = 1)
        {
            if (wayPoints == null) throw new Exception("Path::Consume(): waypoints == NULL");
            for (int i = 0; i < depth; i++)
            {
                // Stops at the last index but keeps any steps already taken. With 4 points at
                // index 1, Consume(3) moves to 3 and then returns false.
                if (waypointIndex >= wayPoints.Count-1)
                    return false;
                currentWaypoint = this.Next;
            }
            return true;
        }

        /// <summary>
        /// Advance to the next point in the path which is ahead of the given position and does not match the movement
        /// direction of the given vector.
        /// </summary>
        public bool Consume(Vector3 position, Vector3 movementDirection)
        {
            if (wayPoints == null) throw new Exception("Path::Consume(): waypoints == NULL");
            // Only vectors longer than 1 are shortened. The sign of the dot product, which is all
            // the loop uses, does not depend on length.
            if(movementDirection.magnitude>1)
                movementDirection.Normalize();
            while (true)
            {
                if ((wayPoints.Any() == false) || waypointIndex > wayPoints.Count-1)
                {
                    return false;
                }
                var nextPoint = this.Next;
                var nextAxis = nextPoint - position;
                // Points behind or square to the movement direction are skipped. A point equal to
                // position normalizes to zero and is skipped too. The loop ends because Next keeps
                // raising the index past Count-1.
                if (Vector3.Dot(nextAxis.normalized, movementDirection) <= 0f)
                {
                    continue;
                }
                currentWaypoint = nextPoint;
                break;
            }
            return true;
        }

        /// <summary>
        /// Push a waypoint into the path queue, overwriting the value. Useful for
        /// dynamically setting a path in extrapolated situations where we do not rely on a true A* path, such as flying height units.
        /// </summary>
        public void Enqueue(Vector3 p)
        {
            if(wayPoints == null)
                this.wayPoints = new List<Vector3>();
            // Height is flattened to 0, so enqueued points lie on the ground plane.
            p.y = 0;
            wayPoints.Add(p);
        }

        /// <summary>
        /// Get the next point in the path.
        /// </summary>
        public Vector3 Next
        {
            get
            {
                // An empty list yields sourcePoint without moving the index.
                if (wayPoints.Any() == false)
                    return sourcePoint;

                waypointIndex++;
                try
                {
                    // The index keeps growing past the end while the last point is returned.
                    // Callers detect the end by comparing the index with Count.
                    if (waypointIndex > wayPoints.Count - 1)
                    {
                        return wayPoints[wayPoints.Count - 1];
                    }
                    else
                    {
                        return wayPoints[waypointIndex];
                    }
                }
                catch
                {
                    return sourcePoint;
                }
            }
        }

        public Vector3 NextWaypoint
        {
            get
            {
                // Looks ahead without moving the index. With 5 points, indexes -1 to 2 return the
                // following point; 3 and 4 return currentWaypoint.
                if (this.waypointIndex < this.wayPoints.Count-2)
                {
                    return this.wayPoints[this.waypointIndex + 1];
                }
                else
                {
                    return this.currentWaypoint;
                }
            }
        }
    }
}
