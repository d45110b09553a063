/*
 * Runs a generic A* search over a graph defined by caller-supplied delegates. getNeighbors must be
 * set. getHeuristic defaults to 0, which gives a uniform-cost search, and getCost defaults to 1
 * per edge. Initialize resets all state, Iterate expands one node per call so a search can be
 * spread over frames, and Solve runs the search to completion. The open and closed sets are lists
 * searched linearly with T.Equals, so each expansion costs time proportional to their sizes.
 */
namespace Metamap
{
    using System;
    using System.Collections.Generic;

    public class Pathfinder<T>
    {
        private class Node
        {
            public float g;
            public float h;

            /// <summary>
            /// f is the usual A* priority: the cost so far (g) plus the estimated cost remaining
            /// (h).
            /// </summary>
            public float f
            {
                get
                {
                    return this.g + this.h;
                }
            }

            public Pathfinder<T>.Node previous;
            public T target;
        }

        public Func<T, IEnumerable<T>> getNeighbors;
        public Func<T, T, float> getHeuristic = (T a, T b) => 0;
        public Func<T, T, float> getCost = (T a, T b) => 1;

        private T start;
        private T end;

        private List<Node> closedSet;
        private List<Node> openSet;

        public T[] path;
        public bool pathExists;
        public bool done;

        /// <summary>
        /// Must run before Iterate, since it creates both sets. The start node keeps g = 0 and h =
        /// 0.
        /// </summary>
        public void Initialize(T a, T b)
        {
            this.start = a;
            this.end = b;

            this.closedSet = new List<Node>();
            this.openSet = new List<Node> { new Node { target = this.start } };

            this.path = null;
            this.done = false;
            this.pathExists = false;
        }

        /// <summary>
        /// Returns true once the search has finished. path is then set, and pathExists tells
        /// whether the end was actually reached.
        /// </summary>
        public bool Iterate()
        {
            Node currentNode = this.PullOpenNode();

            // An empty open set means the end is unreachable. The path then leads to the closed
            // node with the lowest f. Because the start has f = 0 and sits first, non-negative
            // costs and heuristics give just the start node.
            if (currentNode == null)
            {
                this.path = this.ReconstructPath(this.GetBestCandidate());
                return this.done = true;
            }

            // The goal is tested when a node is pulled from the open set, not when it is
            // discovered, so a cheaper route found later can still replace an earlier one.
            if (currentNode.target.Equals(this.end))
            {
                this.path = this.ReconstructPath(currentNode);
                return this.pathExists = this.done = true;
            }

            this.closedSet.Add(currentNode);

            foreach (T neighbor in this.getNeighbors(currentNode.target))
            {
                if (this.IsInCloseSet(neighbor))
                {
                    continue;
                }

                // Edge relaxation. A new neighbour is added with tempG. A known open neighbour is
                // updated only on a strictly better cost: with g = 3 and tempG = 2, its previous
                // link and g are replaced.
                float tempG = currentNode.g + this.getCost(currentNode.target, neighbor);

                Node neighborNode = this.GetFromOpenSet(neighbor);
                if (neighborNode == null)
                {
                    neighborNode = new Node { target = neighbor };
                    this.openSet.Add(neighborNode);
                }
                else if (tempG >= neighborNode.g)
                {
                    continue;
                }

                neighborNode.previous = currentNode;
                neighborNode.g = tempG;
                neighborNode.h = this.getHeuristic(neighbor, this.end);
            }

            return false;
        }

        private bool IsInCloseSet(T t)
        {
            for (int i = 0; i < this.closedSet.Count; i++)
            {
                if (this.closedSet[i].target.Equals(t))
                {
                    return true;
                }
            }

            return false;
        }

        private bool IsInOpenSet(T t)
        {
            for (int i = 0; i < this.openSet.Count; i++)
            {
                if (this.openSet[i].target.Equals(t))
                {
                    return true;
                }
            }

            return false;
        }

        private Node GetFromOpenSet(T t)
        {
            for (int i = 0; i < this.openSet.Count; i++)
            {
                if (this.openSet[i].target.Equals(t))
                {
                    return this.openSet[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Removes and returns the open node with the lowest f. Ties go to the earliest-added node.
        /// </summary>
        private Node PullOpenNode()
        {
            if (this.openSet.Count == 0)
            {
                return null;
            }

            int best = 0;
            for (int i = 1; i < this.openSet.Count; i++)
            {
                if (this.openSet[i].f < this.openSet[best].f)
                {
                    best = i;
                }
            }

            Node node = this.openSet[best];
            this.openSet.RemoveAt(best);
            return node;
        }

        private Node GetBestCandidate()
        {
            if (this.closedSet.Count == 0)
            {
                return null;
            }

            int best = 0;
            for (int i = 1; i < this.closedSet.Count; i++)
            {
                if (this.closedSet[i].f < this.closedSet[best].f)
                {
                    best = i;
                }
            }

            return this.closedSet[best];
        }

        /// <summary>
        /// Follows previous links from endNode back to the start, then reverses them, so path[0] is
        /// the start. A null endNode gives an empty array.
        /// </summary>
        private T[] ReconstructPath(Node endNode)
        {
            List<T> nodes = new List<T>();
            Node thisNode = endNode;
            while (thisNode != null)
            {
                nodes.Add(thisNode.target);

                thisNode = thisNode.previous;
            }

            nodes.Reverse();

            return nodes.ToArray();
        }

        /// <summary>
        /// Reuses this instance's state, so one instance cannot run two searches at once.
        /// </summary>
        public T[] Solve(T a, T b)
        {
            this.Initialize(a, b);

            while (!this.Iterate())
            {

            }

            return this.path;
        }
    }
}
