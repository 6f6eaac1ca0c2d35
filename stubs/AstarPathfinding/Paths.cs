// Stand-in for the A* Pathfinding Project, part 2: the path types the game builds (ABPath, MultiTargetPath,
// FleePath) and Seeker. AstarPath (part 3) calculates a queued path on its Update, i.e. on the frame after
// StartPath, or at once with BlockUntilCalculated; the seeker's paths start and end at the asked points
// (clamped into their nodes). The search is A* over node connections: cost = step length * 1000 + the entered node's
// Penalty, heuristic = straight distance * 1000.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    public delegate void OnPathDelegate(Path p);

    public enum PathCompleteState { NotCalculated = 0, Error = 1, Complete = 2, Partial = 3 }
    public enum PathState { Created = 0, PathQueue = 1, Processing = 2, ReturnQueue = 3, Returned = 4 }

    public abstract class Path
    {
        public List<Vector3> vectorPath = new List<Vector3>();
        public List<GraphNode> path = new List<GraphNode>();
        public NNConstraint nnConstraint = PathNNConstraint.Default;
        public OnPathDelegate callback;
        public string errorLog = "";
        internal OnPathDelegate seekerCallback;
        internal bool exactEnds;

        public PathCompleteState CompleteState { get; protected set; } = PathCompleteState.NotCalculated;
        public PathState PipelineState { get; internal set; } = PathState.Created;
        public bool error => CompleteState == PathCompleteState.Error;

        public float GetTotalLength()
        {
            float len = 0f;
            for (int i = 1; i < vectorPath.Count; i++) len += Vector3.Distance(vectorPath[i - 1], vectorPath[i]);
            return len;
        }

        /// <summary>Calculates the path now if it is still queued.</summary>
        public void BlockUntilCalculated()
        {
            if (PipelineState == PathState.PathQueue && AstarPath.active != null) AstarPath.active.CalculateNow(this);
        }

        internal void FailWithError(string msg)
        {
            errorLog = msg;
            CompleteState = PathCompleteState.Error;
        }

        internal abstract void Calculate(AstarPath astar);

        internal void Return()
        {
            PipelineState = PathState.Returned;
            try { callback?.Invoke(this); } catch (Exception e) { Debug.LogException(e); }
            try { seekerCallback?.Invoke(this); } catch (Exception e) { Debug.LogException(e); }
        }

        // ---- search ----
        protected static GraphNode Nearest(AstarPath astar, Vector3 p, NNConstraint c, NavGraph onlyGraph = null)
        {
            GraphNode best = null; float bestD = float.MaxValue;
            foreach (var g in astar.graphs)
            {
                if (g == null || (onlyGraph != null ? g != onlyGraph : !c.SuitableGraph((int)g.graphIndex, g))) continue;
                var n = g.GetNearestForce(p, c).node;
                if (n == null) continue;
                float d = ((Vector3)n.position - p).sqrMagnitude;
                if (d < bestD) { best = n; bestD = d; }
            }
            return best;
        }

        /// <summary>
        /// A* from start; stops at the first node for which isGoal is true (goal null: explores until the
        /// cost passes maxG and returns the node pick chooses among the explored ones).
        /// </summary>
        protected bool Search(GraphNode start, Func<GraphNode, bool> isGoal, Func<GraphNode, long> h,
            out GraphNode reached, long maxG = long.MaxValue, Func<GraphNode, long, double> pick = null)
        {
            var graph = start.graph;
            var g = new Dictionary<GraphNode, long> { [start] = 0 };
            var parent = new Dictionary<GraphNode, GraphNode>();
            var closed = new HashSet<GraphNode>();
            var open = new PriorityQueue<GraphNode, long>();
            open.Enqueue(start, h(start));
            reached = null; double bestPick = double.MaxValue;
            while (open.TryDequeue(out var n, out _))
            {
                if (!closed.Add(n)) continue;
                long gn = g[n];
                if (isGoal != null && isGoal(n)) { reached = n; break; }
                if (pick != null)
                {
                    double s = pick(n, gn);
                    if (s < bestPick) { bestPick = s; reached = n; }
                    if (gn > maxG) continue;
                }
                foreach (var m in graph.Neighbours(n))
                {
                    if (closed.Contains(m)) continue;
                    long cost = gn + graph.Cost(n, m) + m.Penalty;
                    if (g.TryGetValue(m, out var old) && old <= cost) continue;
                    g[m] = cost;
                    parent[m] = n;
                    open.Enqueue(m, cost + h(m));
                }
            }
            if (reached == null) return false;
            path.Clear();
            for (var n = reached; n != null; n = parent.TryGetValue(n, out var p) ? p : null) path.Add(n);
            path.Reverse();
            vectorPath.Clear();
            foreach (var n in path) vectorPath.Add((Vector3)n.position);
            return true;
        }

        protected static long Dist(GraphNode n, Vector3 p) => (long)(((Vector3)n.position - p).magnitude * Int3.Precision);

        protected void Finish(Vector3 start, Vector3 end, GraphNode endNode)
        {
            CompleteState = PathCompleteState.Complete;
            if (!exactEnds || vectorPath.Count == 0) return;
            var grid = path[0].graph as GridGraph;
            if (grid == null) return;
            vectorPath[0] = grid.Clamp(path[0], start);
            vectorPath[vectorPath.Count - 1] = grid.Clamp(endNode, end);
        }
    }

    public class ABPath : Path
    {
        internal Vector3 startPoint, endPoint;
        internal GraphNode startNode, endNode;

        public static ABPath Construct(Vector3 start, Vector3 end, OnPathDelegate callback = null)
            => new ABPath { startPoint = start, endPoint = end, callback = callback };

        internal override void Calculate(AstarPath astar)
        {
            var sc = new NNConstraint { graphMask = nnConstraint.graphMask, constrainWalkability = nnConstraint.constrainWalkability, walkable = nnConstraint.walkable };
            startNode = Nearest(astar, startPoint, sc);
            if (startNode == null) { FailWithError("Couldn't find a node close to the start point"); return; }
            var ec = new NNConstraint { graphMask = nnConstraint.graphMask, constrainWalkability = nnConstraint.constrainWalkability, walkable = nnConstraint.walkable,
                constrainArea = nnConstraint.constrainArea, area = (int)startNode.Area };
            endNode = Nearest(astar, endPoint, ec, startNode.graph);
            if (endNode == null) { FailWithError("Couldn't find a node close to the end point"); return; }
            if (!Search(startNode, n => n == endNode, n => Dist(n, (Vector3)endNode.position), out _))
            { FailWithError("Searched all reachable nodes, but couldn't find target node"); return; }
            Finish(startPoint, endPoint, endNode);
        }
    }

    public class MultiTargetPath : ABPath
    {
        internal Vector3[] targetPoints;
        internal GraphNode[] targetNodes;
        /// <summary>false: only the path to the target reached first (the cheapest) is found.</summary>
        public bool pathsForAll = true;
        internal int chosenTarget = -1;

        /// <summary>
        /// callbackDelegates is ignored in this stub; in the A* Pathfinding Project each of these
        /// delegates is called with the path found to its own target.
        /// </summary>
        public static MultiTargetPath Construct(Vector3 start, Vector3[] targets, OnPathDelegate[] callbackDelegates = null, OnPathDelegate callback = null)
            => new MultiTargetPath { startPoint = start, targetPoints = targets ?? new Vector3[0], callback = callback };

        internal override void Calculate(AstarPath astar)
        {
            var sc = new NNConstraint { graphMask = nnConstraint.graphMask, constrainWalkability = nnConstraint.constrainWalkability, walkable = nnConstraint.walkable };
            startNode = Nearest(astar, startPoint, sc);
            if (startNode == null) { FailWithError("Couldn't find a node close to the start point"); return; }
            var ec = new NNConstraint { graphMask = nnConstraint.graphMask, constrainWalkability = nnConstraint.constrainWalkability, walkable = nnConstraint.walkable,
                constrainArea = nnConstraint.constrainArea, area = (int)startNode.Area };
            targetNodes = new GraphNode[targetPoints.Length];
            var goals = new Dictionary<GraphNode, int>();
            for (int i = 0; i < targetPoints.Length; i++)
            {
                targetNodes[i] = Nearest(astar, targetPoints[i], ec, startNode.graph);
                if (targetNodes[i] != null && !goals.ContainsKey(targetNodes[i])) goals[targetNodes[i]] = i;
            }
            if (goals.Count == 0) { FailWithError("No target could be reached"); return; }
            Func<GraphNode, long> h = n =>
            {
                long best = long.MaxValue;
                foreach (var t in goals.Keys) best = Math.Min(best, Dist(n, (Vector3)t.position));
                return best;
            };
            if (!Search(startNode, n => goals.ContainsKey(n), h, out var reached))
            { FailWithError("Searched all reachable nodes, but couldn't find any target"); return; }
            chosenTarget = goals[reached];
            endNode = reached;
            endPoint = targetPoints[chosenTarget];
            Finish(startPoint, endPoint, endNode);
        }
    }

    public class RandomPath : ABPath
    {
        /// <summary>Cost (1000 = one world unit) the path should reach.</summary>
        internal int searchLength;
        /// <summary>
        /// spread is never read in this stub, and FleePath picks its end node by a fixed score with
        /// no randomness, whereas in the A* Pathfinding Project a RandomPath ends at a node chosen
        /// at random among those whose cost lies between searchLength and searchLength plus spread.
        /// </summary>
        public int spread = 5000;
        /// <summary>The point the end should be near (when aimStrength > 0).</summary>
        public Vector3 aim;
        public float aimStrength;
    }

    /// <summary>Goes away from a point: explores up to searchLength and ends at the node nearest aim (or farthest from the point).</summary>
    public class FleePath : RandomPath
    {
        Vector3 avoid;

        public static FleePath Construct(Vector3 start, Vector3 avoid, int searchLength, OnPathDelegate callback = null)
            => new FleePath { startPoint = start, avoid = avoid, aim = avoid, searchLength = searchLength, callback = callback };

        internal override void Calculate(AstarPath astar)
        {
            var sc = new NNConstraint { graphMask = nnConstraint.graphMask, constrainWalkability = nnConstraint.constrainWalkability, walkable = nnConstraint.walkable };
            startNode = Nearest(astar, startPoint, sc);
            if (startNode == null) { FailWithError("Couldn't find a node close to the start point"); return; }
            bool toAim = aimStrength > 0f && aim != avoid;
            Func<GraphNode, long, double> pick = (n, g) =>
            {
                var p = (Vector3)n.position;
                double score = toAim ? (p - aim).magnitude : -(p - avoid).magnitude;
                return g >= searchLength ? score : score + 1e6;   // prefer nodes that reached the search length
            };
            if (!Search(startNode, null, _ => 0, out var reached, searchLength, pick))
            { FailWithError("No node to flee to"); return; }
            endNode = reached;
            endPoint = (Vector3)reached.position;
            Finish(startPoint, endPoint, endNode);
        }
    }

    public class Seeker : MonoBehaviour
    {
        public GraphMask graphMask = -1;
        Path current;

        public Path StartPath(Path p, OnPathDelegate callback = null) => StartPath(p, callback, graphMask);

        /// <summary>Queues the path (the one this seeker had queued is cancelled); callback gets it when done.</summary>
        public Path StartPath(Path p, OnPathDelegate callback, GraphMask graphMask)
        {
            if (current != null && current.PipelineState == PathState.PathQueue)
            {
                current.FailWithError("Canceled path because a new one was requested");
                current.PipelineState = PathState.Returned;
                AstarPath.active?.Dequeue(current);
            }
            current = p;
            p.nnConstraint.graphMask = graphMask;
            p.seekerCallback = callback;
            p.exactEnds = true;
            if (AstarPath.active == null)
            {
                p.FailWithError("No AstarPath object found in the scene");
                p.Return();
                return p;
            }
            AstarPath.StartPath(p);
            return p;
        }
    }
}
