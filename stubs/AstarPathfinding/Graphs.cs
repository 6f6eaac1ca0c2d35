// Stand-in for the A* Pathfinding Project (Aron Granberg, namespace Pathfinding), part 1: grid graphs on
// the XY plane (node (x, z) at center + ((x + 0.5 - width/2), (z + 0.5 - depth/2)) * nodeSize), walkability
// from 2D colliders in the collision mask, 8-way connections (corner cutting as set), connected areas,
// penalties, nearest-node queries and graph updates. Positions of nodes are Int3 (world * 1000).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    public struct Int3
    {
        public const int Precision = 1000;
        public int x, y, z;
        public Int3(int x, int y, int z) { this.x = x; this.y = y; this.z = z; }
        public static explicit operator Int3(Vector3 v) => new Int3((int)Math.Round(v.x * Precision), (int)Math.Round(v.y * Precision), (int)Math.Round(v.z * Precision));
        public static explicit operator Vector3(Int3 i) => new Vector3(i.x / (float)Precision, i.y / (float)Precision, i.z / (float)Precision);
        public override string ToString() => $"({x}, {y}, {z})";
    }

    [Serializable]
    public struct GraphMask
    {
        public int value;
        public GraphMask(int value) { this.value = value; }
        public static GraphMask everything => new GraphMask(-1);
        public static GraphMask FromGraphIndex(uint graphIndex) => new GraphMask(1 << (int)graphIndex);
        public bool Contains(int graphIndex) => ((value >> graphIndex) & 1) != 0;
        public static implicit operator GraphMask(int value) => new GraphMask(value);
        public static implicit operator int(GraphMask mask) => mask.value;
        public static GraphMask operator |(GraphMask a, GraphMask b) => new GraphMask(a.value | b.value);
        public static GraphMask operator &(GraphMask a, GraphMask b) => new GraphMask(a.value & b.value);
    }

    public struct Progress
    {
        public readonly float progress;
        public readonly string description;
        public Progress(float progress, string description) { this.progress = progress; this.description = description; }
    }

    public abstract class GraphNode
    {
        internal NavGraph graph;
        internal int index;
        public Int3 position;
        public uint Penalty { get; set; }
        public bool Walkable { get; set; } = true;
        /// <summary>Connected-component id: nodes with the same Area can reach each other; 0 for unwalkable.</summary>
        public uint Area { get; internal set; }

    }

    public class GridNode : GraphNode
    {
        internal int x, z;
        /// <summary>Bit i set: connected to the neighbour in direction i (0-3 straight, 4-7 diagonal).</summary>
        internal int connections;
    }

    public struct NNInfo
    {
        public GraphNode node;
        public Vector3 position;
        public NNInfo(GraphNode node, Vector3 position) { this.node = node; this.position = position; }
    }

    public class NNConstraint
    {
        public GraphMask graphMask = -1;
        public bool constrainArea;
        public int area = -1;
        public bool constrainWalkability = true;
        public bool walkable = true;

        /// <summary>Walkable nodes of any graph.</summary>
        public static NNConstraint Default => new NNConstraint();
        /// <summary>Any node of any graph.</summary>
        public static NNConstraint None => new NNConstraint { constrainWalkability = false };

        public virtual bool SuitableGraph(int graphIndex, NavGraph graph) => graphMask.Contains(graphIndex);

        public virtual bool Suitable(GraphNode node)
        {
            if (constrainWalkability && node.Walkable != walkable) return false;
            if (constrainArea && area >= 0 && node.Area != area) return false;
            return true;
        }
    }

    /// <summary>The constraint paths use: the end node must be in the start node's area when constrainArea.</summary>
    public class PathNNConstraint : NNConstraint
    {
        public new static PathNNConstraint Default => new PathNNConstraint { constrainArea = true };
    }

    public class GraphCollision
    {
        public bool collisionCheck = true;
        /// <summary>
        /// use2D is never read here: Blocked always tests with Physics2D.OverlapCircle, while in
        /// the A* Pathfinding Project a false use2D makes the collision check use 3D physics.
        /// </summary>
        public bool use2D = true;
        public float diameter = 1f;
        public LayerMask mask;
    }

    public class GraphUpdateObject
    {
        public Bounds bounds;
        public bool resetPenaltyOnPhysics = true;
        public NNConstraint nnConstraint = NNConstraint.None;

        public GraphUpdateObject() { }
        public GraphUpdateObject(Bounds b) { bounds = b; }
    }

    public abstract class NavGraph
    {
        public uint graphIndex;
        public string name;
        public uint initialPenalty;

        public abstract void GetNodes(Action<GraphNode> action);
        internal abstract void ScanInternal();
        internal abstract void UpdateArea(GraphUpdateObject o);
        internal abstract IEnumerable<GraphNode> Neighbours(GraphNode node);
        internal abstract int Cost(GraphNode from, GraphNode to);

        /// <summary>The node nearest to position that the constraint accepts (null constraint: any node).</summary>
        public virtual NNInfo GetNearest(Vector3 position, NNConstraint constraint = null) => GetNearestForce(position, constraint);
        public abstract NNInfo GetNearestForce(Vector3 position, NNConstraint constraint);
    }

    public class GridGraph : NavGraph
    {
        static readonly int[] dx = { 0, 1, 0, -1, 1, 1, -1, -1 };
        static readonly int[] dz = { -1, 0, 1, 0, -1, 1, 1, -1 };

        public Vector3 center;
        public int width = 10;
        public int depth = 10;
        public float nodeSize = 1f;
        public bool cutCorners = true;
        /// <summary>Nodes this far (world units) are the most a nearest-node query looks.</summary>
        public float maxNearestNodeDistance = 100f;
        public GraphCollision collision = new GraphCollision();
        public GridNode[] nodes;

        public void SetDimensions(int width, int depth, float nodeSize)
        {
            this.width = width; this.depth = depth; this.nodeSize = nodeSize;
        }

        Vector3 NodeCenter(int x, int z)
            => center + new Vector3((x + 0.5f - width * 0.5f) * nodeSize, (z + 0.5f - depth * 0.5f) * nodeSize, 0f);

        public override void GetNodes(Action<GraphNode> action)
        {
            if (nodes == null) return;
            foreach (var n in nodes) action(n);
        }

        internal override void ScanInternal()
        {
            nodes = new GridNode[Math.Max(0, width * depth)];
            for (int z = 0; z < depth; z++)
                for (int x = 0; x < width; x++)
                {
                    var n = new GridNode { graph = this, index = z * width + x, x = x, z = z, position = (Int3)NodeCenter(x, z), Penalty = initialPenalty };
                    n.Walkable = !Blocked(n);
                    nodes[n.index] = n;
                }
            for (int i = 0; i < nodes.Length; i++) Connect(nodes[i]);
        }

        bool Blocked(GridNode n)
        {
            if (!collision.collisionCheck) return false;
            var p = (Vector3)n.position;
            return Physics2D.OverlapCircle(p, collision.diameter * nodeSize * 0.5f, collision.mask) != null;
        }

        GridNode At(int x, int z) => x < 0 || z < 0 || x >= width || z >= depth ? null : nodes[z * width + x];

        void Connect(GridNode n)
        {
            n.connections = 0;
            if (!n.Walkable) return;
            for (int i = 0; i < 4; i++)
            {
                var o = At(n.x + dx[i], n.z + dz[i]);
                if (o != null && o.Walkable) n.connections |= 1 << i;
            }
            for (int i = 4; i < 8; i++)
            {
                var o = At(n.x + dx[i], n.z + dz[i]);
                if (o == null || !o.Walkable) continue;
                int a = i - 4, b = (i - 3) % 4;   // the two straight directions beside this diagonal
                bool sa = (n.connections & (1 << a)) != 0, sb = (n.connections & (1 << b)) != 0;
                if (cutCorners ? (sa || sb) : (sa && sb)) n.connections |= 1 << i;
            }
        }

        internal override IEnumerable<GraphNode> Neighbours(GraphNode node)
        {
            var n = (GridNode)node;
            for (int i = 0; i < 8; i++)
                if ((n.connections & (1 << i)) != 0) yield return At(n.x + dx[i], n.z + dz[i]);
        }

        internal override int Cost(GraphNode from, GraphNode to)
        {
            var a = (GridNode)from; var b = (GridNode)to;
            bool diagonal = a.x != b.x && a.z != b.z;
            return (int)Math.Round(nodeSize * Int3.Precision * (diagonal ? 1.41421356 : 1.0));
        }

        internal override void UpdateArea(GraphUpdateObject o)
        {
            if (nodes == null) return;
            var touched = new List<GridNode>();
            foreach (var n in nodes)
            {
                var p = (Vector3)n.position;
                if (p.x < o.bounds.min.x || p.x > o.bounds.max.x || p.y < o.bounds.min.y || p.y > o.bounds.max.y) continue;
                if (o.resetPenaltyOnPhysics) n.Penalty = initialPenalty;
                n.Walkable = !Blocked(n);
                touched.Add(n);
            }
            // connections of the touched nodes and of the ring around them
            var redo = new HashSet<GridNode>(touched);
            foreach (var n in touched)
                for (int i = 0; i < 8; i++) { var m = At(n.x + dx[i], n.z + dz[i]); if (m != null) redo.Add(m); }
            foreach (var n in redo) Connect(n);
        }

        public override NNInfo GetNearestForce(Vector3 position, NNConstraint constraint)
        {
            if (nodes == null || nodes.Length == 0) return default;
            float fx = (position.x - center.x) / nodeSize + width * 0.5f - 0.5f;
            float fz = (position.y - center.y) / nodeSize + depth * 0.5f - 0.5f;
            int cx = Mathf.Clamp(Mathf.RoundToInt(fx), 0, width - 1), cz = Mathf.Clamp(Mathf.RoundToInt(fz), 0, depth - 1);
            var first = At(cx, cz);
            if (constraint == null || constraint.Suitable(first)) return new NNInfo(first, Clamp(first, position));
            // rings outwards; keep the closest suitable node once a ring has one
            int maxRing = Math.Max(width, depth);
            float maxDist = maxNearestNodeDistance * maxNearestNodeDistance;
            GridNode best = null; float bestD = float.MaxValue;
            for (int r = 1; r <= maxRing; r++)
            {
                for (int x = cx - r; x <= cx + r; x++)
                    for (int z = cz - r; z <= cz + r; z++)
                    {
                        if (Math.Max(Math.Abs(x - cx), Math.Abs(z - cz)) != r) continue;
                        var n = At(x, z);
                        if (n == null || !constraint.Suitable(n)) continue;
                        var d = ((Vector3)n.position - position).sqrMagnitude;
                        if (d < bestD && d <= maxDist) { best = n; bestD = d; }
                    }
                if (best != null && (r + 1) * nodeSize * (r + 1) * nodeSize > bestD) break;
            }
            return best == null ? default : new NNInfo(best, Clamp(best, position));
        }

        /// <summary>The point inside the node's square closest to p.</summary>
        internal Vector3 Clamp(GraphNode node, Vector3 p)
        {
            var c = (Vector3)node.position; float h = nodeSize * 0.5f;
            return new Vector3(Mathf.Clamp(p.x, c.x - h, c.x + h), Mathf.Clamp(p.y, c.y - h, c.y + h), c.z);
        }
    }

    public static class PathUtilities
    {
        /// <summary>True when both nodes are walkable and in the same connected area.</summary>
        public static bool IsPathPossible(GraphNode node1, GraphNode node2)
            => node1 != null && node2 != null && node1.Walkable && node2.Walkable && node1.Area == node2.Area;
    }
}
