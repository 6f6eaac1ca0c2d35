/*
 * Path helpers around the active A* graph. IsPathPossible checks whether the nearest nodes of two
 * points are connected. GetTargetMultiCloseEndPos lists candidate end points: a ring of cells
 * around the target's enabled Collider2D, or else the target point and its four neighbours.
 */
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

/// <summary>
/// 寻路辅助：两点间是否连通、目标周围可作为终点的位置
/// </summary>
public static class PathFindingUtility
{
    public static bool IsPathPossible(Vector3 from, Vector3 to)
    {
        // With no active graph, a path reads as impossible.
        if (AstarPath.active == null)
            return false;
        var a = AstarPath.active.GetNearest(from, NNConstraint.Default).node;
        var b = AstarPath.active.GetNearest(to, NNConstraint.Default).node;
        return a != null && b != null && PathUtilities.IsPathPossible(a, b);
    }

    /// <summary>
    /// 目标占据的格子周围一圈的位置（MultiTargetPath 走到最近的一个）
    /// </summary>
    public static Vector3[] GetTargetMultiCloseEndPos(Vector3 from, Transform target)
    {
        if (target.TryGetComponent<Collider2D>(out var col) && col.enabled)
        {
            var bounds = col.bounds;
            // The bounds grow by half a cell on each side so the points land on the ring of cells
            // around the target. E.g. a collider from (0,0) to (2,1) gives x -0.5..2.5 and y
            // -0.5..1.5, which makes 8 top and bottom points plus 2 side points.
            var min = bounds.min - new Vector3(0.5f, 0.5f);
            var max = bounds.max + new Vector3(0.5f, 0.5f);
            var points = new List<Vector3>();
            // The 0.01 tolerance keeps the last column despite float rounding.
            for (var x = min.x; x <= max.x + 0.01f; x += 1f)
            {
                points.Add(new Vector3(x, min.y));
                points.Add(new Vector3(x, max.y));
            }
            // The side rows skip the top and bottom rows already added, so each corner appears
            // once.
            for (var y = min.y + 1f; y < max.y - 0.01f; y += 1f)
            {
                points.Add(new Vector3(min.x, y));
                points.Add(new Vector3(max.x, y));
            }
            return points.ToArray();
        }
        return GetTargetMultiCloseEndPos(from, target.position);
    }

    /// <summary>
    /// 目标点和它上下左右相邻的格子
    /// </summary>
    public static Vector3[] GetTargetMultiCloseEndPos(Vector3 from, Vector3 target)
    {
        return new[] { target, target + Vector3.up, target + Vector3.down, target + Vector3.left, target + Vector3.right };
    }
}
