/*
 * Provides stateless extension helpers for Unity objects and collections; each works only on its
 * arguments and the assets it loads. The least obvious are the depth-first layout rebuild, the
 * lazily filled asset lists and the greedy selection of spread-out points.
 */
using System.Collections.Generic;
using System.Linq;
using Framework.Resource;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 框架对 Unity 与系统类型的扩展方法
/// </summary>
public static class FrameworkExtensions
{
    /// <summary>
    /// The as cast yields null when the object has a plain Transform rather than a RectTransform.
    /// </summary>
    public static RectTransform rectTransform(this Component component) => component.transform as RectTransform;

    public static RectTransform rectTransform(this GameObject gameObject) => gameObject.transform as RectTransform;

    /// <summary>取组件, 没有则添加</summary>
    public static T TryCreateComponent<T>(this Component component) where T : Component
    {
        var c = component.GetComponent<T>();
        // Unity's truth test counts a destroyed component as missing, so a new one is added in
        // that case.
        return c ? c : component.gameObject.AddComponent<T>();
    }

    /// <summary>显示或隐藏物体</summary>
    public static void SetVisible(this Component component, bool visible = true, bool activeSelf = true)
    {
        component.gameObject.SetActive(visible);
    }

    /// <summary>由内到外立即重建子节点 (includeSelf 时连同自身) 的布局</summary>
    public static void ForceChildLayoutUpdates(this Transform transform, bool includeSelf = false)
    {
        for (var i = 0; i < transform.childCount; i++)
        {
            var child = transform.GetChild(i);
            // Inactive children and their whole subtrees are skipped. Each active child recurses
            // with includeSelf true, so the deepest layouts rebuild before their parents, which
            // then size around the updated children.
            if (!child.gameObject.activeSelf) continue;
            child.ForceChildLayoutUpdates(true);
        }

        if (includeSelf && transform is RectTransform rect)
            LayoutRebuilder.ForceRebuildLayoutImmediate(rect);
    }

    /// <summary>
    /// 按路径列表懒加载: key 对应的列表为空时, 依次加载 paths 里的资源填入
    /// </summary>
    public static List<T> LazyGet<T>(this Dictionary<int, List<T>> dict, int key, List<string> paths)
        where T : Object
    {
        // A missing key and a key holding null both get a new empty list stored under that key.
        if (!dict.TryGetValue(key, out var list) || list == null)
            dict[key] = list = new List<T>();
        // Assets are loaded only while the list is empty, one entry per path in order. Later calls
        // return the cached list without loading.
        if (list.Count == 0 && paths != null)
            list.AddRange(paths.Select(path => AssetsLoader.LoadAssetSync<T>(path)));
        return list;
    }

    public static Vector3 Vec3(this Vector2 v) => v;

    /// <summary>把 value 从 [from1, to1] 线性映射到 [from2, to2]</summary>
    public static float Remap(this float value, float from1, float to1, float from2, float to2) =>
        (value - from1) / (to1 - from1) * (to2 - from2) + from2;

    /// <summary>四方向 (EDir: UP, DN, LF, RT) 的反方向</summary>
    public static EDir OppositeDir(this int dir)
    {
        // Any int that is not one of the four directions maps to EDir.None.
        switch ((EDir)dir)
        {
            case EDir.UP: return EDir.DN;
            case EDir.DN: return EDir.UP;
            case EDir.LF: return EDir.RT;
            case EDir.RT: return EDir.LF;
            default: return EDir.None;
        }
    }

    /// <summary>
    /// 从点集中选出 count 个尽量分散的点: 先取离中心最远的点, 再依次取离已选点最远的点
    /// </summary>
    public static List<Vector3> FindFarthestPoints(this List<Vector3> points, int count)
    {
        // With no more points than requested, a copy of all the points is returned unchanged.
        if (points.Count <= count) return new List<Vector3>(points);
        var result = new List<Vector3>();
        if (count <= 0) return result;
        // The center is the mean of all points and is used only to pick the first point.
        var center = points.Aggregate(Vector3.zero, (sum, p) => sum + p) / points.Count;
        var rest = new List<Vector3>(points);
        var first = rest.OrderByDescending(p => (p - center).sqrMagnitude).First();
        result.Add(first);
        rest.Remove(first);
        while (result.Count < count)
        {
            // Each next point maximizes its squared distance to the nearest already-chosen point.
            // For (0,0), (1,0) and (10,0) with count 2, the center is about (3.67,0). (10,0) is
            // taken first, then (0,0), which is 10 away compared with 9 for (1,0).
            var next = rest.OrderByDescending(p => result.Min(r => (p - r).sqrMagnitude)).First();
            result.Add(next);
            rest.Remove(next);
        }

        return result;
    }
}
