/*
 * Builds and serves a navigation graph for a generated city map. The Initialize coroutine links
 * each active cell's waypoints to visible waypoints in the same and neighbouring cells, then sets
 * isInitialized. RequestPath is called on the main thread. It either answers a request at once
 * with a straight two-point path or puts it on a queue. A background thread started by
 * StartService takes requests off that queue, runs an A* search over the shared waypoint nodes,
 * and writes the path or a failure status back into the request. The static IsWalkable and
 * IsSpawnable checks and the PathfindingBlock grid type share the same block mask and raycast
 * tests.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using UnityEngine;
using MapGenerator;


namespace gardador.Pathfinding
{
    /// <summary>
    /// Exposes itself through the static instance property set in Awake. Awake must therefore run
    /// before RequestPath, StartService or the static checks, since all of them dereference
    /// instance.
    /// </summary>
    public class PathfindingService : MonoBehaviour
    {
        #region Singleton pattern
        /// <summary>
        /// Assigned in Awake and cleared in OnDestroy and OnApplicationQuit. The worker loop leaves
        /// as soon as it sees it null.
        /// </summary>
        public static PathfindingService instance { get; private set; }
        #endregion

        #region Service public methods
        /// <summary>
        /// Becomes true only at the end of the Initialize coroutine, after every waypoint
        /// connection has been made.
        /// </summary>
        public bool isInitialized { get; private set; }


        /// <summary>
        /// Seeds the rand property with the millisecond part of the clock, a value from 0 to 999,
        /// when the type is first used.
        /// </summary>
        static float randomNumber = DateTime.Now.Millisecond;

        /// <summary>
        /// Initialize overwrites this with the AIPathfindingBlock and BuildingCollider layers.
        /// Every line-of-sight and spawn raycast in this class tests against it.
        /// </summary>
        public LayerMask blockMask;
        public float timeoutMS = 500; //Hard timeout in ms
        /// <summary>
        /// Divides the block overlap radius in PathfindingBlock.Initialize; at 2 the sphere radius
        /// is 0.55 / 2 = 0.275.
        /// </summary>
        public int gridResolution = 2;
        /// <summary>
        /// Millisecond budget that Async_FrameSkip compares the elapsed time against.
        /// </summary>
        private float maxMS = 5f;
        /// <summary>
        /// Grid of blocks indexed [x, z]; FindOpenNeighbor and PathfindingBlock.flowField bound
        /// their lookups with GetLength(0) and GetLength(1).
        /// </summary>
        internal PathfindingBlock[,] blocks;
        public bool displayScanedAreas = true;

        static Thread asyncPathfinderThread;
        /// <summary>
        /// Written by Update on the main thread and read by the worker thread. While it is true the
        /// worker leaves queued requests untouched.
        /// </summary>
        public volatile bool paused = false;

        public int xSize;
        public int zSize;

        /// <summary>
        /// Time-slicing helper for the Initialize coroutine. Skip always returns false as written,
        /// so the fs.Skip() checks never yield and the coroutine pauses only at its explicit yield
        /// statements.
        /// </summary>
        class FrameSkip
        {
            public double time = 66.6667f;
            private System.DateTime tLast = System.DateTime.Now;
            private double t;

            public bool Skip()
            {
                return false;
            }
        }

        /// <summary>
        /// Creates the request queue here so that RequestPath and the worker thread both find it
        /// before StartService is called.
        /// </summary>
        void Awake()
        {
            instance = this;
            pathRequestQueue = new HashQueue<PathRequest>();
        }

        void Start()
        {
        }

        /// <summary>
        /// Needs Awake to have run and, for useful results, Initialize to have finished. Otherwise
        /// the worker searches nodes that have no connections yet.
        /// </summary>
        public void StartService()
        {
            pathCalculatorAlive = true;
            asyncPathfinderThread = new Thread(AsyncCalculatePath);
            // OnDestroy and OnApplicationQuit end the loop; as a background thread it never keeps
            // the process alive after the player loop has ended.
            asyncPathfinderThread.IsBackground = true;
            asyncPathfinderThread.Start();
        }

        /// <summary>
        /// Pauses path calculation whenever the game runs slower than normal speed, including
        /// timeScale 0, but only while in play mode.
        /// </summary>
        void Update()
        {
            this.paused = Time.timeScale < 1 && Application.isPlaying;
        }

        /// <summary>
        /// Sentinel weight for a blocked PathfindingBlock; isWalkable treats any weight below it as
        /// walkable.
        /// </summary>
        const int UNWALKABLE_WEIGHT = 987654321;

        /// <summary>
        /// Shared between RequestPath on the main thread and AsyncCalculatePath on the worker. Both
        /// take the queue's monitor around Enqueue and Dequeue.
        /// </summary>
        volatile HashQueue<PathRequest> pathRequestQueue;
        volatile bool pathCalculatorAlive = false;
        volatile int pathsCalculated = 0;
        volatile float avgTime;
        volatile float totalTime;
        volatile bool isPathCalculatorThreadAlive = false;

        volatile int pathCalculatorStatus = 0;
        /// <summary>
        /// Holds the request the worker is processing; OnDrawGizmos draws it in green.
        /// </summary>
        public volatile PathRequest currentRequest;
        /// <summary>
        /// Set when the worker finishes a request that reaches the end of the loop body;
        /// OnDrawGizmos draws it in blue.
        /// </summary>
        public volatile PathRequest latestRequest;

        System.DateTime asyncPathStartTime;
        bool asyncPathFrameSkip = false;

        volatile List<Vector3> debugPath;

        /// <summary>
        /// Clearing pathCalculatorAlive and instance makes the worker loop exit on its next pass.
        /// Clearing paused keeps it from staying idle in a paused state.
        /// </summary>
        void OnDestroy()
        {
            pathCalculatorAlive = false;
            paused = false;
            instance = null;
        }

        void OnApplicationQuit()
        {
            pathCalculatorAlive = false;
            paused = false;
            instance = null;
        }

        public void InitializeAsync(int _xSize, int _ySize, Vector3 startPoint)
        {

        }

        /// <summary>
        /// Coroutine that wires the waypoint graph. Connections are undirected (Connect links both
        /// nodes), so a node gains links both when it is the origin and when it is another node's
        /// target. The order cells are visited in therefore affects which directions are taken
        /// first.
        /// </summary>
        public IEnumerator Initialize(int _xSize, int _zSize, Vector3 startPoint)
        {
            Debug.Log("Initialize pathfinding: Raycast");

            // Combines two layer bits into one mask; a hit on either layer blocks line of sight.
            blockMask = 1 << LayerMask.NameToLayer("AIPathfindingBlock") | 1 << LayerMask.NameToLayer("BuildingCollider");
            FrameSkip fs = new FrameSkip();

            DateTime beginTime = System.DateTime.Now;

            // This flat list is only used for the node counts in the log messages; the linking
            // below works cell by cell.
            List<PathfindingWaypointNode> nodes = new List<PathfindingWaypointNode>();
            for (int c = 0; c < CityGenerator.current.activeCells.Count; c++)
            {
                nodes.AddRange(CityGenerator.current.activeCells[c].waypoints);
            }

            Debug.Log(nodes.Count + " nodes to begin with");


            int debugCount = 0;
            float combineDistance = 2f;

            yield return new WaitForEndOfFrame();

            Debug.Log("Building waypoint connections..");
            Debug.Log("Map has " + CityGenerator.current.activeCells.Count + " active cells and " + nodes.Count + " waypoint nodes");

            yield return new WaitForEndOfFrame();

            debugCount = 0;

            // For each active cell, the candidates are its own waypoints plus those of its active
            // neighbours. Links therefore never skip over a cell.
            for (int n = 0; n < CityGenerator.current.activeCells.Count; n++)
            {

                if (fs.Skip()) yield return null;

                List<PathfindingWaypointNode> t_nodes = new List<PathfindingWaypointNode>();
                List<CityGenerator.Cell> n_cells = CityGenerator.current.activeCells[n].GetNeighbors();

                t_nodes.AddRange(CityGenerator.current.activeCells[n].waypoints);

                for (int c = 0; c < n_cells.Count; c++)
                {
                    if (fs.Skip()) yield return null;

                    if (n_cells[c].isActive)
                    {
                        t_nodes.AddRange(n_cells[c].waypoints);
                    }
                }



                // Only the current cell's waypoints act as origins, while targets may lie in a
                // neighbouring cell. The neighbour's own pass later treats those nodes as origins.
                for (int i = 0; i < CityGenerator.current.activeCells[n].waypoints.Count; i++)
                {
                    if (fs.Skip()) yield return null;

                    PathfindingWaypointNode origin = CityGenerator.current.activeCells[n].waypoints[i];
                    DateTime time = System.DateTime.Now;

                    // Sorts candidates nearest first, so in each direction the closest visible
                    // node is linked before any farther node in that direction is considered.
                    List<PathfindingWaypointNode> sorted = t_nodes.OrderBy(PathfindingWaypointNode => Vector3.Distance(origin.worldPosition, PathfindingWaypointNode.worldPosition)).ToList();

                    TimeSpan sortTime = System.DateTime.Now - time;

                    for (int j = 0; j < sorted.Count; j++)
                    {
                        if (fs.Skip()) yield return null;

                        PathfindingWaypointNode target = sorted[j];

                        // Skips the origin itself and pairs already linked either way, which
                        // avoids repeating raycasts for pairs handled from the other side.
                        if (origin != target && !origin.IsConnectedTo(target) && !target.IsConnectedTo(origin))
                        {
                            Vector3 dirToTarget = (target.worldPosition - origin.worldPosition).normalized;

                            // Requires clear sight in both directions before any direction test is
                            // done.
                            if (WaypointsLOS(origin, target, blockMask))
                            {
                                bool isNewDirection = true;

                                for (int c = 0; c < origin.connections.Count; c++)
                                {
                                    Vector3 dirToConnection = (origin.connections[c].worldPosition - origin.worldPosition).normalized;
                                    // A dot product above 0.75 means the two directions are less
                                    // than about 41.4 degrees apart. The farther target is then
                                    // dropped because a nearer link already covers that heading.
                                    // Example: a connection due east and a target to the
                                    // north-east give a dot of about 0.707, so the target still
                                    // counts as a new direction.
                                    if (Vector3.Dot(dirToTarget, dirToConnection) > 0.75f)
                                    {
                                        isNewDirection = false;
                                        break;
                                    }
                                }

                                if (isNewDirection)
                                {
                                    // Connect returns true if either side gained a link, so the
                                    // count covers pairs that were newly joined.
                                    if (PathfindingWaypointNode.Connect(origin, target))
                                    {
                                        debugCount++;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            Debug.Log(debugCount + " waypoint connections created.");

            Debug.Log("Pathfinding data generated in " + (DateTime.Now - beginTime).TotalSeconds + " seconds");
            yield return null;
            // Set only after every cell has been processed, so callers can poll it to know the
            // graph is complete.
            isInitialized = true;
        }

        /// <summary>
        /// Casts both ways between the waypoints. A Unity raycast does not report a collider it
        /// starts inside, so a blocker that contains one endpoint is still caught by the ray coming
        /// from the other end.
        /// </summary>
        static bool WaypointsLOS(PathfindingService.PathfindingWaypointNode a, PathfindingService.PathfindingWaypointNode b, LayerMask blockMask)
        {
            Vector3 dir = b.worldPosition - a.worldPosition;
            if (!Physics.Raycast(a.worldPosition, dir, dir.magnitude, blockMask))
            {
                if (!Physics.Raycast(b.worldPosition, -dir, dir.magnitude, blockMask))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gives a pseudo-random offset and advances the static seed each time it is read. For a
        /// non-negative seed, (seed % 100 - 50) * 0.1 lies between -5 and just under +5. Example:
        /// seed 737 gives 37 - 50 = -13, then -1.3.
        /// </summary>
        internal float rand
        {
            get
            {
                float rand = ((randomNumber % 100) - 50) * 0.1f;
                randomNumber = (int)((randomNumber % 154) + 324f * Mathf.Cos(randomNumber) + DateTime.Now.Millisecond);
                return rand;
            }
        }

        /// <summary>
        /// Scans the 3x3 window around src, src included, in column order starting at (x-1, z-1).
        /// It returns the first in-bounds walkable block it finds, with result set to that block.
        /// </summary>
        bool FindOpenNeighbor(Vector3 sourcePoint, PathfindingBlock src, out PathfindingBlock result, float radius = 5f)
        {
            result = null;

            for (int i = -1; i < 2; i++)
            {
                for (int j = -1; j < 2; j++)
                {
                    if (src.x + i > -1 && src.x + i < blocks.GetLength(0) &&
                        src.z + j > -1 && src.z + j < blocks.GetLength(1) &&
                        blocks[src.x + i, src.z + j].isWalkable)
                    {
                        result = blocks[src.x + i, src.z + j];
                        return true;
                    }
                }
            }

            if (result != null)
                return true;
            return false;
        }


        /// <summary>
        /// Time budget toggle. Once more than maxMS has passed since asyncPathStartTime it returns
        /// true once. The next call restarts the timer and returns false.
        /// </summary>
        bool Async_FrameSkip()
        {
            if (asyncPathFrameSkip)
            {
                asyncPathStartTime = System.DateTime.Now;
                asyncPathFrameSkip = false;
                return false;
            }

            if ((System.DateTime.Now - asyncPathStartTime).TotalMilliseconds > maxMS)
            {
                asyncPathFrameSkip = true;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Worker thread body. It handles at most one request per pass, and the node search state
        /// (open, closed, F, G, H, parent) lives on the shared waypoint nodes. Only one search may
        /// therefore run at a time, and the nodes touched by the previous search are reset before
        /// the next one starts.
        /// </summary>
        void AsyncCalculatePath()
        {
            // Collects every node whose search fields were written. They are cleaned at the next
            // dequeue rather than right after a search, so the last search's values stay on the
            // nodes until then.
            HashSet<PathfindingWaypointNode> toReset = new HashSet<PathfindingWaypointNode>();

            while (pathCalculatorAlive)
            {
                isPathCalculatorThreadAlive = true;
                pathCalculatorStatus = 0;

                // Stops the thread once OnDestroy or OnApplicationQuit has cleared the singleton.
                if (null == instance) break;
                if (!paused)
                {
                    // RequestPath raises this flag while it fills in a request, and the worker
                    // passes over the queue during that time.
                    if (!this.pathRequestQueue.locked)
                    {
                        if (this.pathRequestQueue.Count > 0)
                        {
                            lock (this.pathRequestQueue) this.currentRequest = this.pathRequestQueue.Dequeue();

                            // Resets the previous search's nodes before this search writes its own
                            // open, closed and cost values.
                            foreach (PathfindingWaypointNode node in toReset)
                            {
                                node.Cleanup();
                            }

                            toReset.Clear();

                            if (currentRequest != null)
                            {
                                currentRequest.status = PathRequest.PathRequestStatus.Calculating;

                                List<Vector3> debugPath = new List<Vector3>();

                                // Endpoints are matched to the nearest waypoint of the cell that
                                // holds them, not the nearest waypoint on the map, so a closer
                                // waypoint in a neighbouring cell is never picked.
                                // The main thread clears CityGenerator.current when a new map is
                                // generated: a request left from the old map fails.
                                CityGenerator generator = CityGenerator.current;
                                CityGenerator.Cell cell_from = generator == null ? null : generator.GetCellAt(currentRequest.from_w);
                                CityGenerator.Cell cell_to = generator == null ? null : generator.GetCellAt(currentRequest.to_w);

                                // A point that maps to no cell, or any request made while no
                                // generator exists, fails without a search.
                                if(cell_from == null || cell_to == null) {
                                    this.currentRequest.status = PathRequest.PathRequestStatus.Failed;
                                }
                                else
                                {
                                    PathfindingWaypointNode source = null;
                                    PathfindingWaypointNode target = null;

                                    float s_dist = 100000;
                                    float t_dist = 100000;

                                    // The source == null test makes the first waypoint win
                                    // regardless of the 100000 start distance. Later ones replace
                                    // it only when strictly closer. An empty waypoint list leaves
                                    // source null.
                                    for (int i = 0; i < cell_from.waypoints.Count; i++)
                                    {
                                        if (source == null || Vector3.Distance(currentRequest.from_w, cell_from.waypoints[i].worldPosition) < s_dist) 
                                        {
                                            s_dist = Vector3.Distance(currentRequest.from_w, cell_from.waypoints[i].worldPosition);
                                            source = cell_from.waypoints[i];
                                        }
                                    }

                                    for (int i = 0; i < cell_to.waypoints.Count; i++)
                                    {
                                        if (target == null || Vector3.Distance(currentRequest.to_w, cell_to.waypoints[i].worldPosition) < t_dist) 
                                        {
                                            t_dist = Vector3.Distance(currentRequest.to_w, cell_to.waypoints[i].worldPosition);
                                            target = cell_to.waypoints[i];
                                        }
                                    }

                                    // A failure here still falls through to the shared tail below,
                                    // so latestRequest records this failed request.
                                    if (source == null || target == null)
                                    {
                                        this.currentRequest.status = PathRequest.PathRequestStatus.Failed;
                                    }
                                    else
                                    {
                                        // If source and target is the same or target is immediate neighbor, move simply along the same line
                                        if (source == target || (source.connections.Contains(target)))
                                        {
                                            // Builds a direct two-point path from the request's
                                            // endpoints without running a search.
                                            Path simple = new Path();
                                            simple = new Path();
                                            simple.Enqueue(currentRequest.from_w);
                                            simple.Enqueue(currentRequest.to_w);

                                            currentRequest.pendingPath = simple;
                                            currentRequest.status = PathRequest.PathRequestStatus.Success;
                                            // The continue skips the shared tail, so
                                            // currentRequest and latestRequest keep their values
                                            // until the next dequeue overwrites currentRequest.
                                            continue;
                                        }

                                        // Closes the source and seeds its neighbours as open, with
                                        // G equal to the edge length and H equal to the straight
                                        // distance to the target, before the main loop runs.
                                        PathfindingWaypointNode current = source;
                                        source.open = false;
                                        source.closed = true;

                                        toReset.Add(source);
                                        toReset.Add(target);

                                        for (int i = 0; i < source.connections.Count; i++)
                                        {
                                            source.connections[i].open = true;
                                            source.connections[i].parent = source;
                                            float g = Vector3.Distance(source.worldPosition, source.connections[i].worldPosition);
                                            source.connections[i].G = g;
                                            source.connections[i].H = Vector3.Distance(source.connections[i].worldPosition, target.worldPosition);
                                            source.connections[i].F = source.connections[i].G + source.connections[i].H;
                                            source.connections[i].parent = source;

                                            toReset.Add(source.connections[i]);
                                        }

                                        // Counts loop passes; it appears only in the failure log
                                        // messages.
                                        int iterations = 0;

                                        // Each step takes the open node with the lowest F among
                                        // all nodes the search has touched (toReset), so a dead
                                        // end only fails the request once no open node is left.
                                        while (current != target)
                                        {
                                            iterations++;

                                            current.dirty = true;
                                            toReset.Add(current);

                                            // A node with no links fails the whole request here,
                                            // even if other open nodes remain.
                                            if (current.connections.Count <= 0)
                                            {
                                                Debug.Log("Current has no connections at " + iterations);
                                                currentRequest.status = PathRequest.PathRequestStatus.Failed;
                                                break;
                                            }

                                            current.closed = true;

                                            // Linear scan over every touched node for the lowest
                                            // F. The cost of each step grows with the number of
                                            // nodes the search has reached.
                                            float F = float.MaxValue;
                                            PathfindingWaypointNode next = current;
                                            next = null;

                                            foreach (PathfindingWaypointNode candidate in toReset)
                                            {
                                                if (!candidate.closed && candidate.open)
                                                {
                                                    if (candidate.F < F)
                                                    {
                                                        F = candidate.F;
                                                        next = candidate;
                                                    }
                                                }
                                            }

                                            // No open node is left, so the target cannot be
                                            // reached from the source's component of the graph.
                                            if (next == null)
                                            {
                                                Debug.Log("No next node at " + iterations);
                                                currentRequest.status = PathRequest.PathRequestStatus.Failed;
                                                break;
                                            }

                                            current = next;

                                            // Leaves the loop as soon as the target is selected,
                                            // so the target's parent is the node through which it
                                            // was best reached at that moment.
                                            if (current == target)
                                            {
                                                break;
                                            }

                                            current.open = false;
                                            current.closed = true;

                                            // Checked on every step, so a request whose object was
                                            // destroyed or whose flags were cleared stops
                                            // mid-search instead of finishing.
                                            if (currentRequest.gameObject == null || !currentRequest.active || !currentRequest.isValid)
                                            {
                                                currentRequest.status = PathRequest.PathRequestStatus.Failed;
                                                break;
                                            }

                                            next = null;

                                            for (int i = 0; i < current.connections.Count; i++)
                                            {
                                                PathfindingWaypointNode neighbor = current.connections[i];

                                                if (!neighbor.closed)
                                                {
                                                    // A node seen for the first time gets its costs and
                                                    // parent here and joins toReset, which makes it a
                                                    // candidate for the next lowest-F scan.
                                                    if (!neighbor.open)
                                                    {
                                                        //Calculate costs to neighbor nodes
                                                        float g = Vector3.Distance(current.worldPosition, neighbor.worldPosition);

                                                        neighbor.G = current.G + g;
                                                        neighbor.H = Vector3.Distance(neighbor.worldPosition, target.worldPosition);
                                                        neighbor.F = neighbor.G + neighbor.H;
                                                        neighbor.parent = current;

                                                        toReset.Add(neighbor);

                                                        neighbor.open = true;
                                                    }
                                                    else
                                                    {
                                                        float g = Vector3.Distance(current.worldPosition, neighbor.worldPosition);
                                                        float tentativeG = current.G + g;

                                                        // An already open node is given a new parent only
                                                        // when the route through current is strictly
                                                        // shorter. An equal cost keeps the older parent.
                                                        if (tentativeG < neighbor.G)
                                                        {
                                                            neighbor.parent = current;
                                                            neighbor.G = tentativeG;
                                                            neighbor.H = Vector3.Distance(neighbor.worldPosition, target.worldPosition);
                                                            neighbor.F = neighbor.G + neighbor.H;
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                        // A search failure is turned into Idle and the request is
                                        // dropped without going through the shared tail, so
                                        // latestRequest is not updated for it.
                                        if (currentRequest.status == PathRequest.PathRequestStatus.Failed)
                                        {
                                            currentRequest.status = PathRequest.PathRequestStatus.Idle;
                                            currentRequest = null;
                                            continue;
                                        }

                                        //Insert "to" point at first
                                        debugPath.Add(currentRequest.to_w);

                                        //Unwind result path
                                        for (; current.parent != null; current = current.parent)
                                        {
                                            // Walks from the target back along parent links. The
                                            // source's parent stays null, so the loop stops before
                                            // the source node itself is added.
                                            debugPath.Add(current.worldPosition);
                                            if (current == source)
                                                break;

                                            if (current.parent == null)
                                            {
                                                currentRequest.status = PathRequest.PathRequestStatus.Failed;
                                                break;
                                            }
                                        }

                                        if (currentRequest.status != PathRequest.PathRequestStatus.Failed)
                                        {
                                            // Example: for source A, node B and target C, the list
                                            // is built as to, C, B, from. After Reverse it reads
                                            // from, B, C, to, so the path starts and ends at the
                                            // exact requested points.
                                            debugPath.Add(currentRequest.from_w);
                                            debugPath.Reverse();

                                            Path p1 = new Path();
                                            for (int i = 0; i < debugPath.Count; i++)
                                            {
                                                p1.Enqueue(debugPath[i]);
                                            }
                                            p1.sourcePoint = currentRequest.from_w;
                                            // Path is filled completely and marked valid before
                                            // pendingPath is assigned, so the request never
                                            // exposes a half-built path.
                                            p1.currentWaypoint = p1.Next;
                                            p1.isValid = true;

                                            currentRequest.pendingPath = p1;
                                            avgTime = totalTime / pathsCalculated;
                                            currentRequest.status = PathRequest.PathRequestStatus.Success;
                                        }
                                    }
                                }
                                // The shared tail runs after a successful search or after the
                                // earlier cell or waypoint failure. It marks the request as the
                                // latest one and frees the worker for the next dequeue.
                                debugPath.Clear();

                                pathCalculatorStatus = 0;
                                latestRequest = currentRequest;
                                currentRequest = null;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True when the point lies in an active cell and at least one connected waypoint of that
        /// cell can be seen from it both ways. A cell with no waypoints, or only unlinked ones,
        /// counts as not walkable.
        /// </summary>
        public static bool IsWalkable(Vector3 p)
        {
            CityGenerator.Cell cell = CityGenerator.current.GetCellAt(p);

            if (cell.isActive)
            {

                if (cell.waypoints.Count == 0) return false;
                for (int c = 0; c < cell.waypoints.Count; c++)
                {
                    if (cell.waypoints[c].connections.Count > 0)
                    {
                        if (IsWaypointVisibleFrom(cell.waypoints[c], p))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Same test as IsWalkable, plus a vertical check that nothing on the block layers stands
        /// over the point.
        /// </summary>
        public static bool IsSpawnable(Vector3 p)
        {
            CityGenerator.Cell cell = CityGenerator.current.GetCellAt(p);

            // GetCellAt gives null off the grid (e.g. a teleport spot jittered past the map edge).
            if (cell != null && cell.isActive)
            {
                if (cell.waypoints.Count == 0) return false;

                // Flattens the point so the downward ray always spans heights +100 to -100,
                // whatever height p was given at.
                Vector3 rayPos = p;
                rayPos.y = 0;

                // Any block-layer collider crossing the vertical line through the point rejects
                // it, whatever its height.
                if (Physics.Raycast(rayPos + Vector3.up * 100f, Vector3.down, 200, instance.blockMask))
                {
                    return false;
                }

                for (int c = 0; c < cell.waypoints.Count; c++)
                {
                    if (cell.waypoints[c].connections.Count > 0)
                    {
                        if (IsWaypointVisibleFrom(cell.waypoints[c], p))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Uses the same two-way raycast as WaypointsLOS, but from an arbitrary point, and reads
        /// the block mask through instance.
        /// </summary>
        static bool IsWaypointVisibleFrom(PathfindingWaypointNode node, Vector3 v)
        {
            Vector3 dir = node.worldPosition - v;

            if (!Physics.Raycast(v, dir, dir.magnitude, instance.blockMask))
            {
                if (!Physics.Raycast(node.worldPosition, -dir, dir.magnitude, instance.blockMask))
                {
                    return true;
                }
            }

            return false;
        }

        public Boolean displayStats = false;
        float lastRequestTime = 0;

        /// <summary>
        /// Reports flooding only when both hold: more than 100 requests are waiting, and the last
        /// request came within one average calculation time. Example: with avgTime 20 ms, requests
        /// must keep arriving within 0.02 s.
        /// </summary>
        public bool isQueueFlooded
        {
            get
            {
                // avgTime is in milliseconds, so the factor 0.001 converts it to seconds to
                // compare with Time.time.
                return Time.time < lastRequestTime + avgTime * 0.001f && pathRequestQueue.Count > 100;
            }
        }



        /// <summary>
        /// Editor-only drawing. The request in progress is drawn in green and the last finished one
        /// in blue, each as a sphere at its start with a line to its end.
        /// </summary>
        void OnDrawGizmos()
        {
            if (currentRequest != null)
            {
                Gizmos.color = Color.green;
                Gizmos.DrawSphere(currentRequest.from_w, 0.5f);
                Gizmos.DrawLine(currentRequest.from_w, currentRequest.to_w);
            }
            if (latestRequest != null)
            {
                Gizmos.color = Color.blue;
                Gizmos.DrawSphere(latestRequest.from_w, 0.5f);
                Gizmos.DrawLine(latestRequest.from_w, latestRequest.to_w);
            }

            if (debugPath != null)
            {
                if (displayScanedAreas)
                {
                    Gizmos.color = new Color(0, 1, 1, 0.2f);
                    for (int i = 0; i < debugPath.Count; i++)
                    {
                        if (debugPath.Count < i)
                            break;

                        Gizmos.DrawCube(
                            debugPath[i],
                            new Vector3(0.5f, 0.1f, 0.5f)
                        );
                    }
                }
            }
        }

        /// <summary>
        /// Debug overlay drawn only when displayStats is set. It shows the counters and the request
        /// in progress.
        /// </summary>
        void OnGUI()
        {
            if (!displayStats) return;
            GUI.BeginGroup(new Rect(100, 100, 300, 200));

            // All rectangles are now adjusted to the group. (0,0) is the topleft corner of the group.

            // We'll make a box so you can see where the group is on-screen.
            GUI.Box(new Rect(0, 0, 200, 200), "Path service statistics");
            GUI.Label(new Rect(10, 30, 280, 30), pathsCalculated + " path operations done");
            GUI.Label(new Rect(10, 60, 280, 30), avgTime + " ms avg per operation");
            GUI.Label(new Rect(10, 90, 280, 30), pathRequestQueue.Count + " requests queued");

            if (this.currentRequest != null)
            {
                GUI.Label(new Rect(10, 120, 280, 30), this.currentRequest.ToString());
            }

            GUI.Label(new Rect(10, 150, 280, 30), "Pathfinding status = " + (pathCalculatorStatus == 0 ? "Idle" : pathCalculatorStatus == 1 ? "Preprocessing" : pathCalculatorStatus == 2 ? "Pathing" : pathCalculatorStatus == 3 ? "Processing(1/2)" : pathCalculatorStatus == 4 ? "Processing(2/2)" : pathCalculatorStatus == 666 ? "Fail at preprocess: !gameobject || !active" : "Unknown"));
            this.isPathCalculatorThreadAlive = false;
            // End the group we started above. This is very important to remember!
            GUI.EndGroup();
        }

        #endregion

        #region Request processing
        const int REQUEST_PRIORITY_BUMP = 0;

        /// <summary>
        /// Calculates path between the given points.
        /// </summary>
        /// <param name="from">From.</param>
        /// <param name="to">To.</param>
        /// <param name="_request">Request.</param>
        public static void RequestPath(Vector3 from, Vector3 to, PathRequest _request)
        {
            // Both points are flattened to height 0 before use, so every path is planned in the
            // ground plane.
            from.y = 0;
            to.y = 0;

            if (_request == null)
            {
                throw new System.InvalidOperationException("Request cannot be null!");
            }

            // A request already on the queue or being calculated is ignored, which keeps one
            // request object from entering the queue twice.
            if (_request.status == PathRequest.PathRequestStatus.Calculating || _request.status == PathRequest.PathRequestStatus.Queued)
                return;

            // The lock flag makes the worker skip the queue while the request is being filled;
            // the enqueue itself holds the queue's monitor, as the worker's dequeue does.
            instance.pathRequestQueue.locked = true;

            // The endpoints are stored before the straight-route test, which reads request.from
            // and request.to.
            _request.from = from;
            _request.to = to;
            _request.from_w = from;
            _request.to_w = to;

            _request.isStraightPath = false;

            // A request that succeeds on a straight route is completed here and never reaches the
            // queue or the worker.
            if (!IsStraightRouteAvailable(_request, 1 << LayerMask.NameToLayer("AIPathfindingBlock") | 1 << LayerMask.NameToLayer("BuildingCollider"), 0.2f)) {
                _request.from = from;
                _request.to = to;

                _request.status = PathRequest.PathRequestStatus.Queued;
                lock (instance.pathRequestQueue) instance.pathRequestQueue.Enqueue(_request);


                // Records the enqueue time that isQueueFlooded compares against.
                instance.lastRequestTime = Time.time;
            }
            instance.pathRequestQueue.locked = false;
        }

        /// <summary>
        /// Sets up the immediate answer. When no blocker lies between the points at the given
        /// height, the request becomes a finished straight path and the method returns true.
        /// Otherwise it returns false and leaves the request for the queue.
        /// </summary>
        static bool IsStraightRouteAvailable(PathRequest request, int layer, float height = 1f)
        {
            Vector3 from = request.from;
            Vector3 to = request.to;
            to.y = height;
            from.y = height;

            Ray ray = new Ray(from, to - from);
            request.isStraightPath = false;

            // Points less than 4 units apart always count as a straight route, whatever lies
            // between them. Farther pairs need a clear ray at the given height, which is 0.2 when
            // called from RequestPath.
            if (Vector3.Distance(from, to) >= 4f && Physics.Raycast(ray, (to - from).magnitude, instance.blockMask))
            {
            }
            else
            {
                Path p = new Path();
                to.y = 0;
                from.y = 0;
                // The target point is queued twice, so the path holds two entries, both at the
                // destination.
                p.Enqueue(to);
                p.Enqueue(to);
                p.isValid = true;
                request.pendingPath = p;
                // from and to are rewritten in the service object's local space, while from_w and
                // to_w keep the world positions used by the worker and the gizmos.
                request.from = instance.transform.InverseTransformPoint(from);
                request.to = instance.transform.InverseTransformPoint(to);
                request.status = PathRequest.PathRequestStatus.Success;
                request.isStraightPath = true;

                request.UpdatePath();
                request.priority = 0;
                return true;
            }

            return false;
        }
        #endregion


        /// <summary>
        /// Graph node for the waypoint search. Besides its position and links it carries per-search
        /// fields that AsyncCalculatePath writes and Cleanup clears, so one node object serves
        /// every request in turn.
        /// </summary>
        public class PathfindingWaypointNode
        {
            public CityGenerator.Cell rootCell;

            //x, y, z position in world
            public Vector3 worldPosition;

            /// <summary>
            /// Links are kept symmetric by Connect and Disconnect; the search follows them from
            /// either end.
            /// </summary>
            public List<PathfindingWaypointNode> connections = new List<PathfindingWaypointNode>();

            public bool IsConnectedTo(PathfindingWaypointNode node)
            {
                return connections.Contains(node);
            }

            /// <summary>
            /// Counts linked nodes not yet closed in the current search.
            /// </summary>
            public int OpenCount
            {
                get
                {
                    int n = 0;
                    for (int i = 0; i < connections.Count; i++)
                    {
                        if (!connections[i].closed)
                        {
                            n++;
                        }
                    }

                    return n;
                }
            }

            public bool mainWaypoint { get; set; }
            public bool dirty;
            /// <summary>
            /// open and closed are set by the worker during a search. F is G plus H, G is the path
            /// length from the source and H is the straight distance to the target.
            /// </summary>
            public bool open = false;
            public bool closed = false;
            public float F = 0;
            public float G = 0;
            public float H = 0;

            public PathfindingWaypointNode parent;

            /// <summary>
            /// Clears every search field so the node behaves as unvisited in the next search; the
            /// links are left untouched.
            /// </summary>
            public void Cleanup()
            {
                this.dirty = false;
                this.closed = false;
                this.open = false;
                this.parent = null;
                this.F = 0;
                this.G = 0;
                this.H = 0;
            }

            /// <summary>
            /// Adds the link on each side that lacks it. The result is true if either side changed,
            /// and a null node gives false.
            /// </summary>
            public static bool Connect(PathfindingWaypointNode a, PathfindingWaypointNode b)
            {
                if (a == null || b == null)
                {
                    return false;
                }
                if (a.connections == null)
                    a.connections = new List<PathfindingWaypointNode>();
                if (b.connections == null)
                    b.connections = new List<PathfindingWaypointNode>();

                bool result = false;

                if (!a.connections.Contains(b))
                {
                    a.connections.Add(b);
                    result = true;
                }

                if (!b.connections.Contains(a))
                {
                    b.connections.Add(a);
                    result = true;
                }

                return result;
            }

            /// <summary>
            /// Removes the link from both sides if present. Null nodes are ignored.
            /// </summary>
            public static void Disconnect(PathfindingWaypointNode a, PathfindingWaypointNode b)
            {
                if (a == null || b == null)
                {
                    return;
                }
                if (a.connections == null)
                    a.connections = new List<PathfindingWaypointNode>();
                if (b.connections == null)
                    b.connections = new List<PathfindingWaypointNode>();

                if (a.connections.Contains(b))
                {
                    a.connections.Remove(b);
                }


                if (b.connections.Contains(a))
                {
                    b.connections.Remove(a);
                }
            }
        }

        /// <summary>
        /// Grid cell for weighted, flow-field style movement. A weight below UNWALKABLE_WEIGHT
        /// means walkable, and the x and z fields index the service's blocks array.
        /// </summary>
        public class PathfindingBlock
        {
            public enum PathfindingBlockState { Unsure = 0, Walkable = 1, Unwalkable = 2 }

            #region binary fields
            /// <summary>
            /// Same generator as the service's rand property. Inside this class the name resolves
            /// to PathfindingBlock's own static int seed, which starts at 1314616. Example first
            /// value: 1314616 % 100 = 16, and (16 - 50) * 0.1 = -3.4.
            /// </summary>
            internal float randomWeight
            {
                get
                {
                    float rand = ((randomNumber % 100) - 50) * 0.1f;
                    randomNumber = (int)((randomNumber % 154) + 324f * Mathf.Cos(randomNumber) + DateTime.Now.Millisecond);
                    return rand;
                }
            }

            public float totalWeight
            {
                get
                {
                    return this.weight;
                }
            }

            /// <summary>
            /// Averages flowVector over the 3x3 window from (x, z) to (x + 2, z + 2), skipping
            /// blocks outside the grid. Example: a block in the last column, away from the z edges,
            /// averages only the 3 blocks in its own column. It falls back to its own vector only
            /// when no window block is in bounds.
            /// </summary>
            public Vector3 flowField
            {
                get
                {
                    Vector3 result = Vector3.zero;
                    int count = 0;

                    for (int i = 0; i < 9; i++)
                    {
                        int i_x = x + (i % 3);
                        int i_z = z + (i / 3);
                        if (i_x > -1 && i_x < PathfindingService.instance.blocks.GetLength(0) && i_z > -1 && i_z < PathfindingService.instance.blocks.GetLength(1))
                        {
                            result += PathfindingService.instance.blocks[i_x, i_z].flowVector;
                            count++;
                        }
                    }

                    if (count == 0)
                    {
                        return flowVector;
                    }
                    return result / count;
                }
            }

            /// <summary>
            /// Default weight 1 and SetWalkable's 0 both pass. Initialize sets the weight to the
            /// sentinel when a collider on the block layers overlaps the block.
            /// </summary>
            public bool isWalkable
            {
                get
                {
                    return weight < UNWALKABLE_WEIGHT;
                }
            }

            /// <summary>
            /// Adds the listed field sizes and multiplies by 4: (12 + 8 + 16 + 3 + 8) * 4 = 47 * 4
            /// = 188.
            /// </summary>
            internal static int sizeInBytes
            {
                get
                {
                    return unchecked(0
                        + 3 * 4    // position: Vector3
                        + 2 * 4    //x, z: 2 ints
                        + 4 * 4    //F, G, W, H floats
                        + 1 * 3 //isPath, isOpen, isClosed
                        + 2 * 4 //Flow vector
                    ) * 4;
                }
            }
            #endregion
            public Vector3 position;
            static int randomNumber = 1314616;

            /// <summary>
            /// volatile because x, z, weight and the search fields can be read from a thread other
            /// than the one writing them.
            /// </summary>
            internal volatile float weight = 1;

            public volatile int x;
            public volatile int z;
            internal volatile float F, G, H;
            internal volatile bool isPath;
            internal volatile bool isOpen;
            internal volatile bool isClosed;

            public PathfindingBlockState state;
            internal PathfindingBlock parent;
            internal Vector3 flowVector;
            internal Vector3 addedFlow;

            internal int walkableNeighborCount;

            //Physics check
            public void Initialize(LayerMask blockLayer)
            {
                //Test for intersections
                Collider[] checkCols = Physics.OverlapSphere(this.position, 0.55f / PathfindingService.instance.gridResolution);
                // Sphere radius is 0.55 divided by gridResolution. Any overlapping collider on
                // blockLayer marks the block unwalkable.
                for (int i = 0; i < checkCols.Length; i++)
                {
                    // << binds tighter than &, so this tests the collider's layer bit against the
                    // mask.
                    if ((1 << checkCols[i].gameObject.layer & blockLayer) != 0)
                    {
                        this.weight = UNWALKABLE_WEIGHT;
                        this.state = PathfindingBlockState.Unwalkable;

                        // A blocking collider that belongs to a LevelProp also registers this
                        // block with that prop. A block hit by several props is registered with
                        // each of them.
                        LevelProp lp = checkCols[i].gameObject.GetComponentInParent<LevelProp>();
                        if (lp)
                        {
                            lp.SetOccupiedBlock(this);
                        }
                    }
                }
            }

            /// <summary>
            /// Zero weight makes the block walkable and sets its state to Walkable; it does not
            /// touch the search fields.
            /// </summary>
            public void SetWalkable()
            {
                this.state = PathfindingBlockState.Walkable;
                this.weight = 0;
            }

            /// <summary>
            /// Clears the per-search fields before the next search; weight, state and flow values
            /// are kept.
            /// </summary>
            public void Reset()
            {
                F = 0;
                G = 0;
                H = 0;
                isPath = false;
                parent = null;
                isOpen = false;
                isClosed = false;
            }
        }
    }
}
