// Stand-in for the A* Pathfinding Project, part 3: the AstarPath component (global namespace, as in the
// package). Its Update first runs the queued graph updates and work items in order, then the queued paths.
using System;
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

public class AstarPath : MonoBehaviour
{
    public static AstarPath active;

    public AstarData data = new AstarData();
    /// <summary>Scan the graphs it already holds when it wakes.</summary>
    public bool scanOnStartup = true;
    public NavGraph[] graphs => data.graphs;
    public bool isScanning { get; private set; }

    readonly Queue<object> work = new Queue<object>();     // GraphUpdateObject or Action
    readonly List<Path> paths = new List<Path>();

    void Awake()
    {
        active = this;
        if (scanOnStartup && graphs.Length > 0) Scan();
    }

    void OnDestroy()
    {
        if (active == this) active = null;
    }

    void Update()
    {
        FlushWorkItems();
        var now = paths.ToArray();
        paths.Clear();
        // Every path queued before this frame is calculated here, on the main thread within one
        // Update; the package instead calculates paths on its pathfinding threads or spreads them
        // over several frames.
        foreach (var p in now) Run(p);
    }

    public void Scan()
    {
        isScanning = true;
        try
        {
            foreach (var g in graphs) g?.ScanInternal();
            FloodFill();
        }
        finally { isScanning = false; }
    }

    /// <summary>
    /// This stub scans every graph in one blocking call between its only two progress steps; the
    /// package's async scan instead spreads the work over several frames.
    /// </summary>
    public IEnumerable<Progress> ScanAsync()
    {
        yield return new Progress(0f, "Scanning");
        Scan();
        yield return new Progress(1f, "Done");
    }

    public void UpdateGraphs(GraphUpdateObject ob) { if (ob != null) work.Enqueue(ob); }

    /// <summary>Runs the action after the graph updates queued before it.</summary>
    public void AddWorkItem(Action action) { if (action != null) work.Enqueue(action); }

    internal void FlushWorkItems()
    {
        bool changed = false;
        while (work.Count > 0)
        {
            var item = work.Dequeue();
            try
            {
                if (item is GraphUpdateObject o)
                {
                    foreach (var g in graphs)
                        if (g != null && o.nnConstraint.SuitableGraph((int)g.graphIndex, g)) { g.UpdateArea(o); changed = true; }
                }
                else
                {
                    if (changed) { FloodFill(); changed = false; }
                    ((Action)item)();
                }
            }
            catch (Exception e) { Debug.LogException(e); }
        }
        if (changed) FloodFill();
    }

    public NNInfo GetNearest(Vector3 position) => GetNearest(position, NNConstraint.None);

    /// <summary>The nearest node over the graphs the constraint allows.</summary>
    public NNInfo GetNearest(Vector3 position, NNConstraint constraint)
    {
        constraint ??= NNConstraint.None;
        NNInfo best = default; float bestD = float.MaxValue;
        foreach (var g in graphs)
        {
            if (g == null || !constraint.SuitableGraph((int)g.graphIndex, g)) continue;
            var nn = g.GetNearestForce(position, constraint);
            if (nn.node == null) continue;
            float d = ((Vector3)nn.node.position - position).sqrMagnitude;
            if (d < bestD) { best = nn; bestD = d; }
        }
        return best;
    }

    public static void StartPath(Path p)
    {
        if (active == null) throw new InvalidOperationException("No AstarPath object found in the scene");
        p.PipelineState = PathState.PathQueue;
        active.paths.Add(p);
    }

    internal void Dequeue(Path p) => paths.Remove(p);

    internal void CalculateNow(Path p)
    {
        FlushWorkItems();
        paths.Remove(p);
        Run(p);
    }

    void Run(Path p)
    {
        if (p.PipelineState != PathState.PathQueue) return;
        p.PipelineState = PathState.Processing;
        try { p.Calculate(this); }
        catch (Exception e) { p.FailWithError(e.Message); Debug.LogException(e); }
        p.Return();
    }

    /// <summary>Gives each connected group of walkable nodes its own Area (unique over all graphs).</summary>
    void FloodFill()
    {
        uint area = 0;
        foreach (var g in graphs)
        {
            if (g == null) continue;
            var all = new List<GraphNode>();
            g.GetNodes(all.Add);
            foreach (var n in all) n.Area = 0;
            foreach (var n in all)
            {
                if (!n.Walkable || n.Area != 0) continue;
                area++;
                var stack = new Stack<GraphNode>();
                n.Area = area; stack.Push(n);
                while (stack.Count > 0)
                    foreach (var m in g.Neighbours(stack.Pop()))
                        if (m.Area == 0) { m.Area = area; stack.Push(m); }
            }
        }
    }
}

namespace Pathfinding
{
    /// <summary>The pathfinder's graphs (in the package, loaded from the scene's serialized data).</summary>
    public class AstarData
    {
        public NavGraph[] graphs = new NavGraph[0];

        public NavGraph AddGraph(Type type)
        {
            var g = (NavGraph)Activator.CreateInstance(type);
            g.graphIndex = (uint)graphs.Length;
            var list = new List<NavGraph>(graphs) { g };
            graphs = list.ToArray();
            return g;
        }
    }
}
