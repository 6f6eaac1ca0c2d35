/*
 * Static extension helpers for Unity: adding components, setting layers, changing one axis of
 * position or scale, converting and comparing vectors, mapping between ints, vectors and EDir
 * values, parsing vector strings, searching transform hierarchies, and small geometry such as
 * bounds, circles and point picking. Most methods stand alone and keep no state. The one shared
 * field is a Transform list that SetLayerRecursively fills and empties within each call. Two
 * vector conventions sit side by side: ToVector2 and ToVector3 map the 2D x-y pair onto the 3D x-z
 * plane, while ToV2, ToVector2Array and ToVector3Array keep x and y and drop z or set it to 0.
 * LookAt2D relies on the x-z convention, and the two FindClosest overloads share one scan.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using JetBrains.Annotations;
using Luban;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;

public static class UnityExtension
{
    /// <summary>
    /// Returns the existing component of type T if there is one; otherwise adds one, so repeated
    /// calls never stack duplicates.
    /// </summary>
    public static T GetOrAddComponent<T>(this GameObject gameObject) where T : Component
    {
        var component = gameObject.GetComponent<T>();

        // Unity's overloaded == also treats a destroyed component as null, so a destroyed
        // component is replaced by a new one.
        if (component == null)
            component = gameObject.AddComponent<T>();

        return component;
    }

    /// <summary>
    /// Same lookup-then-add rule as the generic version, for a type known only at runtime.
    /// </summary>
    public static Component GetOrAddComponent(this GameObject gameObject, Type type)
    {
        var component = gameObject.GetComponent(type);

        if (component == null)
            component = gameObject.AddComponent(type);

        return component;
    }

    /// <summary>
    /// Counts the object as in a scene only when its scene struct reports a non-null name.
    /// </summary>
    public static bool InScene(this GameObject gameObject) => gameObject.scene.name != null;

    /// <summary>
    /// Reused buffer so SetLayerRecursively does not allocate a new list on every call; it is only
    /// valid inside that method.
    /// </summary>
    private static readonly List<Transform> s_CachedTransforms = new();

    /// <summary>
    /// Sets the layer on the object itself and on every descendant, inactive ones included.
    /// </summary>
    public static void SetLayerRecursively(this GameObject gameObject, int layer)
    {
        gameObject.GetComponentsInChildren(true, s_CachedTransforms);
        
        for (var i = 0; i < s_CachedTransforms.Count; i++)
        {
            s_CachedTransforms[i].gameObject.layer = layer;
        }
        // Clearing drops the Transform references so the shared buffer does not keep them alive
        // between calls.
        s_CachedTransforms.Clear();
    }
    
    #region Position

    /// <summary>
    /// 为了让2d走向3d时方便处理，将Vector3.x--z转为Vector2.x-y
    /// </summary>
    /// <param name="vector3"></param>
    public static Vector2 ToVector2(this Vector3 vector3) => new(vector3.x, vector3.z);

    /// <summary>
    /// 为了让2d走向3d时方便处理，将Vector2.x-y转为Vector3.x-y
    /// </summary>
    /// <param name="vector2"></param>
    public static Vector3 ToVector3(this Vector2 vector2) => new(vector2.x, 0, vector2.y);

    /// <summary>
    /// 为了让2d走向3d时方便处理，将Vector2.x-y转为Vector3.x-y
    /// </summary>
    /// <param name="vector2"></param>
    /// <param name="y">vector3.y=y</param>
    public static Vector3 ToVector3(this Vector2 vector2, float y) => new(vector2.x, y, vector2.y);

    /// <summary>
    /// Transform.position returns a struct copy, so each of these helpers reads it, changes one
    /// component and assigns the whole vector back. Changing the copy alone would not move the
    /// object.
    /// </summary>
    public static void SetPositionX(this Transform transform, float newValue)
    {
        var pos = transform.position;
        pos.x = newValue;
        transform.position = pos;
    }

    public static void SetPositionY(this Transform transform, float newValue)
    {
        var pos = transform.position;
        pos.y = newValue;
        transform.position = pos;
    }

    public static void SetPositionZ(this Transform transform, float newValue)
    {
        var pos = transform.position;
        pos.z = newValue;
        transform.position = pos;
    }

    public static void AddPositionX(this Transform transform, float deltaValue)
    {
        var pos = transform.position;
        pos.x += deltaValue;
        transform.position = pos;
    }

    public static void AddPositionY(this Transform transform, float deltaValue)
    {
        var pos = transform.position;
        pos.y += deltaValue;
        transform.position = pos;
    }

    public static void AddPositionZ(this Transform transform, float deltaValue)
    {
        var pos = transform.position;
        pos.z += deltaValue;
        transform.position = pos;
    }

    /// <summary>
    /// The same read-modify-write pattern in parent-relative space via localPosition.
    /// </summary>
    public static void SetLocalPositionX(this Transform transform, float newValue)
    {
        var pos = transform.localPosition;
        pos.x = newValue;
        transform.localPosition = pos;
    }

    public static void SetLocalPositionY(this Transform transform, float newValue)
    {
        var pos = transform.localPosition;
        pos.y = newValue;
        transform.localPosition = pos;
    }

    public static void SetLocalPositionZ(this Transform transform, float newValue)
    {
        var pos = transform.localPosition;
        pos.z = newValue;
        transform.localPosition = pos;
    }

    public static void AddLocalPositionX(this Transform transform, float deltaValue)
    {
        var pos = transform.localPosition;
        pos.x += deltaValue;
        transform.localPosition = pos;
    }

    public static void AddLocalPositionY(this Transform transform, float deltaValue)
    {
        var pos = transform.localPosition;
        pos.y += deltaValue;
        transform.localPosition = pos;
    }

    public static void AddLocalPositionZ(this Transform transform, float deltaValue)
    {
        var pos = transform.localPosition;
        pos.z += deltaValue;
        transform.localPosition = pos;
    }

    #endregion

    #region Scale

    /// <summary>
    /// Read-modify-write on localScale; the local is named pos but holds the scale.
    /// </summary>
    public static void SetLocalScaleX(this Transform transform, float newValue)
    {
        var pos = transform.localScale;
        pos.x = newValue;
        transform.localScale = pos;
    }

    public static void SetLocalScaleY(this Transform transform, float newValue)
    {
        var pos = transform.localScale;
        pos.y = newValue;
        transform.localScale = pos;
    }

    public static void SetLocalScaleZ(this Transform transform, float newValue)
    {
        var pos = transform.localScale;
        pos.z = newValue;
        transform.localScale = pos;
    }

    public static void AddLocalScaleX(this Transform transform, float deltaValue)
    {
        var pos = transform.localScale;
        pos.x += deltaValue;
        transform.localScale = pos;
    }

    public static void AddLocalScaleY(this Transform transform, float deltaValue)
    {
        var pos = transform.localScale;
        pos.y += deltaValue;
        transform.localScale = pos;
    }

    public static void AddLocalScaleZ(this Transform transform, float deltaValue)
    {
        var pos = transform.localScale;
        pos.z += deltaValue;
        transform.localScale = pos;
    }

    #endregion

    /// <summary>
    /// Turns the transform about the vertical axis only. The 2D point is placed on the x-z plane at
    /// y 0, and the height difference is then removed. Example: position (1,5,1) and point (4,5)
    /// give dir (3,-5,4), then (3,0,4), facing (0.6,0,0.8).
    /// </summary>
    public static void LookAt2D(this Transform transform, Vector2 lookAtPoint2D)
    {
        var dir = (lookAtPoint2D.ToVector3() - transform.position);
        dir.y = 0;
        // A target at the same x-z spot (directly above or below) gives a zero vector; the
        // rotation is then left unchanged instead of being passed to LookRotation.
        if (dir.magnitude > 0)
            transform.rotation = Quaternion.LookRotation(dir.normalized);
    }

    /// <summary>
    /// Math.Round rounds midpoints to even by default. AwayFromZero makes 2.5 give 3 and -2.5 give
    /// -3, where the default would give 2 and -2.
    /// </summary>
    public static float MyRound(float value)
    {
        return (float)Math.Round(value, MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// Keeps x and y. ToVector2 keeps x and z instead.
    /// </summary>
    public static Vector2 ToV2(this Vector3 v3)
    {
        return new Vector2(v3.x, v3.y);
    }

    /// <summary>
    /// Swaps x and y. The two-argument constructor sets z to 0.
    /// </summary>
    public static Vector3 GetV3XYFlip(this Vector3 v3)
    {
        return new Vector3(v3.y, v3.x);
    }

    public static Vector3 Abs(this Vector3 v3)
    {
        return new Vector3(Mathf.Abs(v3.x), Mathf.Abs(v3.y), Mathf.Abs(v3.z));
    }

    /// <summary>
    /// Element-by-element equality. Arrays of different length are unequal, and two empty arrays
    /// count as the same. Unity's Vector2 == already allows tiny float differences.
    /// </summary>
    public static bool IsSame(this Vector2[] v2, Vector2[] nxtV2)
    {
        if (nxtV2.Length != v2.Length)
            return false;
        for (int i = 0; i < v2.Length; i++)
        {
            if (nxtV2[i] != v2[i])
                return false;
        }

        return true;
    }

    /// <summary>
    /// Rounds each coordinate to two decimals before comparing. Example: 1.004 and 1.001 both
    /// become 1.00 and match, but 1.004 and 1.006 become 1.00 and 1.01 and differ.
    /// </summary>
    public static bool IsSameRoughly(this Vector2[] v2, Vector2[] nxtV2)
    {
        if (nxtV2.Length != v2.Length)
            return false;
        for (int i = 0; i < v2.Length; i++)
        {
            var roundedNxt = new Vector2(Mathf.Round(nxtV2[i].x * 100) / 100, Mathf.Round(nxtV2[i].y * 100) / 100);
            var roundedCur = new Vector2(Mathf.Round(v2[i].x * 100) / 100, Mathf.Round(v2[i].y * 100) / 100);
            if (roundedNxt != roundedCur)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Sums the straight segment lengths between consecutive points. An empty or one-point array
    /// gives 0. Example: (0,0), (3,4), (3,10) gives 5 + 6 = 11.
    /// </summary>
    public static float GetPathLength(this Vector2[] v2)
    {
        float length = 0;
        if (v2.Length <= 1)
            return length;
        for (int i = 1; i < v2.Length; i++)
        {
            length += (v2[i] - v2[i - 1]).magnitude;
        }

        return length;
    }

    /// <summary>
    /// The converter keeps x and y of each Vector3 and drops z.
    /// </summary>
    public static Vector2[] ToVector2Array(this Vector3[] v3)
    {
        return Array.ConvertAll(v3, new Converter<Vector3, Vector2>(GetV3fromV2));
    }

    /// <summary>
    /// The converter copies x and y and sets z to 0.
    /// </summary>
    public static Vector3[] ToVector3Array(this Vector2[] v2)
    {
        return Array.ConvertAll(v2, new Converter<Vector2, Vector3>(GetV2fromV3));
    }

    public static Vector2 GetV3fromV2(Vector3 v3)
    {
        return new Vector2(v3.x, v3.y);
    }

    public static Vector3 GetV2fromV3(Vector2 v2)
    {
        return new Vector3(v2.x, v2.y);
    }

    /// <param name="i">0 up,1 left,2 down,3 right</param>
    public static EDir OppositeDir(int i)
    {
        if (i % 2 != 0)
            return (EDir)i - 1;
        return (EDir)i + 1;
    }

    /// <summary>
    /// Maps 0, 1 and 3 to fixed EDir values. Any other int, including out-of-range ones, takes the
    /// last branch (DN when inverse, otherwise UP).
    /// </summary>
    public static EDir GetRotateDir(int i, bool inverse = false)
    {
        if (inverse)
        {
            if (i == 0)
                return EDir.LF;
            if (i == 3)
                return EDir.UP;
            if (i == 1)
                return EDir.RT;
            return EDir.DN;
        }
        else
        {
            if (i == 0)
                return EDir.RT;
            if (i == 3)
                return EDir.DN;
            if (i == 1)
                return EDir.LF;
            return EDir.UP;
        }
    }

    /// <summary>
    /// Checks y before x, so a diagonal such as (1,1,0) gives UP, and (1,-1,0) gives RT because x
    /// &gt; 0 is tested before y &lt; 0. A vector with zero x and y gives EDir.All.
    /// </summary>
    public static EDir GetDirByVector3(this Vector3 dir)
    {
        if (dir.y > 0)
        {
            return EDir.UP;
        }
        else if (dir.x > 0)
        {
            return EDir.RT;
        }
        else if (dir.y < 0)
        {
            return EDir.DN;
        }
        else if (dir.x < 0)
        {
            return EDir.LF;
        }

        return EDir.All;
    }

    /// <summary>
    /// EDir.All and any unlisted value both give the zero vector.
    /// </summary>
    public static Vector2 GetVector2(this EDir dir)
    {
        switch (dir)
        {
            case EDir.UP: return Vector2.up;
            case EDir.DN: return Vector2.down;
            case EDir.LF: return Vector2.left;
            case EDir.RT: return Vector2.right;
            case EDir.All: return Vector2.zero;
            default: return Vector2.zero;
        }
    }

    /// <summary>
    /// Null or empty input returns an empty string, not null. Only the first char changes: "abc"
    /// gives "Abc".
    /// </summary>
    public static string FirstLetterToUpperCase(this string s)
    {
        if (string.IsNullOrEmpty(s))
            return string.Empty;
        char[] a = s.ToCharArray();
        a[0] = char.ToUpper(a[0]);
        return new string(a);
    }

    /// <summary>
    /// Parses text shaped like Vector3.ToString, e.g. "(1, 2.5, -3)". Outer parentheses are
    /// stripped only when both are present, and the spaces left after splitting are accepted by
    /// float.Parse. Invariant culture fixes '.' as the decimal mark. Fewer than three parts throws,
    /// extra parts are ignored, and bad numbers throw FormatException.
    /// </summary>
    public static Vector3 StringToVector3(this string sVector)
    {
        // Remove the parentheses
        if (sVector.StartsWith("(") && sVector.EndsWith(")"))
        {
            sVector = sVector.Substring(1, sVector.Length - 2);
        }

        // split the items
        string[] sArray = sVector.Split(',');

        // store as a Vector3
        Vector3 result = new Vector3(float.Parse(sArray[0], System.Globalization.CultureInfo.InvariantCulture), float.Parse(sArray[1], System.Globalization.CultureInfo.InvariantCulture), float.Parse(sArray[2], System.Globalization.CultureInfo.InvariantCulture));

        return result;
    }

    /// <summary>
    /// Same parsing as StringToVector3, reading only the first two parts; fewer than two throws.
    /// </summary>
    public static Vector2 StringToVector2(this string sVector)
    {
        // Remove the parentheses
        if (sVector.StartsWith("(") && sVector.EndsWith(")"))
        {
            sVector = sVector.Substring(1, sVector.Length - 2);
        }

        // split the items
        string[] sArray = sVector.Split(',');

        // store as a Vector2
        Vector2 result = new Vector2(float.Parse(sArray[0], System.Globalization.CultureInfo.InvariantCulture), float.Parse(sArray[1], System.Globalization.CultureInfo.InvariantCulture));

        return result;
    }

    /// <summary>
    /// int.Parse runs with the current culture and accepts only whole numbers, so "(3, -4)" gives
    /// (3,-4) while "1.5" throws.
    /// </summary>
    public static Vector2Int StringToVector2Int(this string sVector)
    {
        // Remove the parentheses
        if (sVector.StartsWith("(") && sVector.EndsWith(")"))
        {
            sVector = sVector.Substring(1, sVector.Length - 2);
        }

        // split the items
        string[] sArray = sVector.Split(',');

        // store as a Vector2Int
        Vector2Int result = new Vector2Int(int.Parse(sArray[0]), int.Parse(sArray[1]));

        return result;
    }

    /// <summary>
    /// Checks only direct children, by case-sensitive substring match on the name, and stops at the
    /// first hit.
    /// </summary>
    public static bool ChildContainName(this Transform transform, string name, bool includeInactive = false)
    {
        var flag = false;
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform childI = transform.GetChild(i);

            // | binds tighter than &&, so this reads name match AND (activeSelf OR
            // includeInactive). activeSelf ignores whether a parent is inactive.
            if (childI.name.Contains(name) && childI.gameObject.activeSelf | includeInactive)
            {
                flag = true;
                break;
            }
        }

        return flag;
    }

    /// <summary>
    /// Affects direct children only; grandchildren keep their own active flag.
    /// </summary>
    public static void DeactivateAllChild(this Transform transform)
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).gameObject.SetActive(false);
        }
    }

    public static void ActivateAllChild(this Transform transform)
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Seeds both corners from the first point, so an empty list throws. Only x and y are compared,
    /// and each updated corner gets z of 0. Example: (0,0), (2,-1), (-1,3) give min (-1,-1) and max
    /// (2,3).
    /// </summary>
    public static Bounds GetBoundByPoints(List<Vector3> posList)
    {
        var bound = new Bounds();
        bound.max = bound.min = posList[0];
        foreach (var item in posList)
        {
            if (item.x >= bound.max.x)
                bound.max = new Vector3(item.x, bound.max.y);
            if (item.x <= bound.min.x)
                bound.min = new Vector3(item.x, bound.min.y);
            if (item.y >= bound.max.y)
                bound.max = new Vector3(bound.max.x, item.y);
            if (item.y <= bound.min.y)
                bound.min = new Vector3(bound.min.x, item.y);
        }

        return bound;
    }

    /// <summary>
    /// Greedy spread selection: starts from one point, then repeatedly adds the unselected point
    /// with the largest sum of squared distances to all points chosen so far. Works on a copy, so
    /// the input list is not modified. With num of 0 or 1, the result still holds the single start
    /// point.
    /// </summary>
    public static List<Vector3> FindFarthestPoints(List<Vector3> points, int num)
    {
        // Clamps the request so that asking for more points than exist returns at most all of
        // them.
        if (num > points.Count)
            num = points.Count;
        List<Vector3> selectedPoints = new List<Vector3>();
        List<Vector3> unselectedPoints = points.ToList();

        // 1. 添加起始点
        var item = unselectedPoints.RemoveRandom();
        selectedPoints.Add(item);

        // 2. 遍历所有的点, 查找距离最远的点
        // 总共需要 N -1 次
        for (int i = 0; i < num - 1; i++)
        {
            var maxDistanceIndex = -1;
            // The best score starts at 0 and must be beaten strictly. If every candidate scores 0
            // or less (for example, all are within distance 1 of a chosen point), nothing is added
            // that round, and the result can hold fewer than num points.
            var maxDistance = 0f;

            // 遍历结果集, 查找距离起始点最远的点
            for (var j = unselectedPoints.Count - 1; j >= 0; j--)
            {
                // 计算当前点到原点集距离总和
                var currentDistances = 0f;
                foreach (var point in selectedPoints)
                {
                    // Squared distance, so the duplicate threshold of 1 means a real distance of 1
                    // or less. Example: chosen (0,0); candidate (3,0) scores 9, while (0.5,0)
                    // scores 0.25 - 999 and loses.
                    var currentDistance = (point - unselectedPoints[j]).sqrMagnitude;

                    // 如果重复了, 那么减去一个大值, 这样不会被他选中
                    if (currentDistance <= 1)
                    {
                        currentDistances -= 999;
                    }

                    currentDistances += currentDistance;
                }

                // 找到了最大距离
                if (currentDistances > maxDistance)
                {
                    // The scan runs from the highest index down, and ties keep the first one
                    // found, so among equal scores the highest index wins.
                    maxDistance = currentDistances;
                    maxDistanceIndex = j;
                }
            }

            // 获取到了最大结果, 放到结果集中, 下次不在使用他
            {
                if (maxDistanceIndex >= 0)
                {
                    if (unselectedPoints.Count > maxDistanceIndex)
                    {
                        selectedPoints.Add(unselectedPoints[maxDistanceIndex]);
                        unselectedPoints.RemoveAt(maxDistanceIndex);
                    }
                }
            }
        }

        return selectedPoints;
    }

    /// <summary>
    /// Shortcut over the whole list with no filter.
    /// </summary>
    public static Collider2D FindClosest(List<Collider2D> hits, Vector3 checkPos)
    {
        return FindClosest(hits, checkPos, null, null);
    }


    /// <summary>
    /// Returns the nearest live collider, or null if none qualifies. length limits the scan to the
    /// first entries of hits and defaults to hits.Count.
    /// </summary>
    public static Collider2D FindClosest(IList<Collider2D> hits, Vector3 checkPos,
        Func<Collider2D, bool> excludeFilter, int? length = null)
    {
        Collider2D closestTarget = null;
        // Starting bound of 1,000,000 in squared distance, so a collider 1000 or more units away
        // is never returned.
        var closestSqrDistance = 1000000f;
        length ??= hits.Count;
        for (int i = 0; i < length; i++)
        {
            var hit = hits[i];
            // Unity's bool conversion skips null and destroyed colliders.
            if (!hit)
                continue;
            // A hit is kept only when excludeFilter returns true; a hit for which it returns false
            // is skipped.
            if (excludeFilter != null && !excludeFilter(hit))
                continue;
            // The Vector3 difference becomes a Vector2, so distance is measured in x-y only and z
            // is ignored.
            var sqrDistance = Vector2.SqrMagnitude(hit.transform.position - checkPos);
            if (sqrDistance < closestSqrDistance)
            {
                closestSqrDistance = sqrDistance;
                closestTarget = hit;
            }
        }

        return closestTarget;
    }

    /// <summary>
    /// 检查RectTransform是否完全可见
    /// </summary>
    /// <param name="rectTransform">要检查的RectTransform</param>
    /// <param name="uiCamera">UI相机（可选，如果使用ScreenSpace-Overlay则为null）</param>
    /// <returns>是否完全可见</returns>
    public static bool IsRectTransformFullyVisible(this RectTransform rectTransform, Camera uiCamera = null)
    {
        // 获取RectTransform的四个角在世界坐标中的位置
        Vector3[] corners = new Vector3[4];
        // Fills the four corners in world space; all four must land inside the viewport for the
        // method to return true.
        rectTransform.GetWorldCorners(corners);

        // 获取屏幕或相机视口的边界
        Rect viewportRect = uiCamera == null
            ? new Rect(0, 0, Screen.width, Screen.height)
            : uiCamera.pixelRect;

        // 检查每个角是否都在视口内
        foreach (Vector3 corner in corners)
        {
            // With no camera (Screen Space Overlay), the null-camera conversion is used against
            // the full screen rect; otherwise the camera projects the point and its pixelRect is
            // the bound.
            Vector2 screenPoint = uiCamera == null
                ? RectTransformUtility.WorldToScreenPoint(null, corner)
                : uiCamera.WorldToScreenPoint(corner);

            if (!viewportRect.Contains(screenPoint))
            {
                return false;
            }
        }

        return true;
    }
    /// <summary>
    /// Tests a point in the rect's local space, optionally with the rect grown or shrunk about its
    /// center. Only x and y of extraRangeScale are used.
    /// </summary>
    public static bool IsContainMouse(this RectTransform rectTransform, Vector3 mousePos, Vector3 extraRangeScale = default)
    {
        Vector3 localInRt = rectTransform.InverseTransformPoint(mousePos);
        var rect = rectTransform.rect;
        // The default argument is the zero vector, so both an omitted value and an explicit zero
        // mean no scaling.
        if (extraRangeScale == default)
            extraRangeScale = Vector3.one;
        // Changing width and height moves the rect away from its center, so the old center is
        // saved and put back. Example: 100x50 scaled by 1.2 becomes 120x60 with the same center.
        Vector2 backUp = rect.center;
        rect.width *= extraRangeScale.x;
        rect.height *= extraRangeScale.y;
        rect.center = backUp;
        if (rect.Contains(localInRt))
        {
            return true;
        }

        return false;
    }

    #region Transform 相关扩展
    /// <summary>
    /// 获取子节点
    /// </summary>
    /// <param name="inside">节点</param>
    /// <param name="wanted">返回的名称</param>
    /// <param name="recursive">是否递归查找</param>
    /// <returns>子节点</returns>
    public static Transform GetDeepChild(this Transform inside, string wanted, bool recursive = false)
    {
        // Searches only below inside and never matches inside itself; returns null when nothing
        // matches.
        for (int i = 0; i < inside.transform.childCount; i++)
        {
            Transform child = inside.transform.GetChild(i);
            if (child.name == wanted)
            {
                return child;
            }
            // Depth-first: a match under an earlier child is returned before a later sibling is
            // checked, even if that sibling has the wanted name.
            if (recursive)
            {
                Transform grandChild = child.GetDeepChild(wanted, true);
                if (grandChild)
                {
                    return grandChild;
                }
            }
        }
        return null;
    }
    
    /// <summary>
    /// Exact name match across the whole subtree. GetComponentsInChildren includes the transform
    /// itself, so it can appear in the result.
    /// </summary>
    public static List<Transform> FindChildren(this Transform transform, string name, bool includeInactive = false)
    {
        return transform.GetComponentsInChildren<Transform>(includeInactive).Where(t => t.name == name).ToList();
    }
    
    /// <summary>
    /// 在子物体树中查找节点
    /// </summary>
    /// <param name="aParent"></param>
    /// <param name="aName"></param>
    /// <returns></returns>
    public static Transform FindDeepChild(this Transform aParent, string aName)
    {
        // Transform.Find checks direct children first (a '/' in aName is read as a path), and only
        // then does the search descend one child at a time.
        var result = aParent.Find(aName);
        if (result != null)
            return result;
        for (int i = 0; i < aParent.childCount; i++)
        {
            result = aParent.GetChild(i).FindDeepChild(aName);
            if (result != null)
                return result;
        }
        return null;
    }
    
    /// <summary>
    /// 包括未激活

    /// </summary>
    /// <param name="transform"></param>
    /// <param name="componentList"></param>
    /// <typeparam name="T"></typeparam>
    public static List<T> GetComponentsInChildrenRecursively<T>(this Transform transform ,List<T> componentList)
    {
        // 遍历子物体
        for (int i = 0; i < transform.childCount; i++)
        {
            // Visits descendants depth-first in child order, and walks the hierarchy by hand, so
            // inactive children are included. Components on the starting transform are not added.
            Transform child = transform.GetChild(i);
            // 获取子物体的组件
            T[] childComponents = child.GetComponents<T>();
            // 遍历子物体的组件
            foreach (T component in childComponents)
            {
                if (component != null)
                {
                    componentList.Add(component);
                }
            }
            // 递归查找孙子物体
            GetComponentsInChildrenRecursively(child, componentList);
        }
        // Results are appended to the caller's list without clearing it, and the same list is
        // returned.
        return componentList;
    }

    /// <summary>
    /// Uses the Collider2D bounds center when there is an enabled collider; otherwise uses a point
    /// 0.5 units above the pivot.
    /// </summary>
    public static Vector3 GetCenter(this Transform aParent)
    {
        if (!aParent.TryGetComponent(out Collider2D collider2D) || collider2D.enabled == false)
            return aParent.position + Vector3.up * 0.5f;
        return collider2D.bounds.center;
    }
    
    /// <summary>
    /// Always the fixed 0.5-unit offset used as the fallback in GetCenter, whatever colliders
    /// exist.
    /// </summary>
    public static Vector3 GetBottomL(this Transform aParent)
    {
        return aParent.position + Vector3.up * 0.5f;
    }

    #region Rotation

    /// <summary>
    /// Sets a pure z rotation so the local up axis points along dir, replacing any x and y
    /// rotation. Counterclockwise is positive: dir (1,0) gives z = -90.
    /// </summary>
    public static void LookUp2D(this Transform source,  Vector2 dir)
    {
        source.transform.eulerAngles = new Vector3(0, 0, Vector2.SignedAngle(Vector2.up, dir.normalized));
    }

    /// <summary>
    /// Points the local right axis along dir: dir (0,1) gives z = 90.
    /// </summary>
    public static void LookRight2D(this Transform source,  Vector2 dir)
    {
        source.transform.eulerAngles = new Vector3(0, 0, Vector2.SignedAngle(Vector2.right, dir.normalized));
    }
    
    /// <summary>
    /// Measured from the left axis: dir (0,1) gives z = -90.
    /// </summary>
    public static void LookLeft2D(this Transform source,  Vector2 dir)
    {
        source.transform.eulerAngles = new Vector3(0, 0, Vector2.SignedAngle(Vector2.left, dir.normalized));
    }
    
    /// <summary>
    /// 将方向快照到最接近的轴（X、Y 或 Z）之一，在这些轴上选择符号对应方向
    /// </summary>
    public static Vector3 SnapToAxisAligned(this Vector3 inDir)
    {
        // Example: (0.3,-0.9,0.2) has the largest magnitude on y and a negative sign, so it snaps
        // to down.
        float absX = Mathf.Abs(inDir.x);
        float absY = Mathf.Abs(inDir.y);
        float absZ = Mathf.Abs(inDir.z);

        float maxComponent = Mathf.Max(absX, absY, absZ);

        // maxComponent is always one of the three values exactly, so == is reliable here. Ties
        // prefer x, then y, then z. A zero vector returns right, because x >= 0.
        if (maxComponent == absX)
        {
            return inDir.x >= 0 ? Vector3.right : Vector3.left;
        }
        else if (maxComponent == absY)
        {
            return inDir.y >= 0 ? Vector3.up : Vector3.down;
        }
        else if (maxComponent == absZ)
        {
            return inDir.z >= 0 ? Vector3.forward : Vector3.back;
        }

        // 理论上不会走到这里，兜底
        return Vector3.right;
    }
    #endregion

    
#endregion
    #region 计算扩展

    public static Vector3 RandomPointInside(this Bounds b, float delay = 0.0f)
    {
        Vector3 rv = new Vector3(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
        // center - extents is the min corner; each axis then adds a random fraction of size.
        // Example: center (0,0,0), size (2,4,0), random (0.5,0.25,r) gives (0,-1,0).
        rv = b.center - b.extents + Vector3.Scale(rv, b.size);
        return rv;
    }

    /// <summary>
    /// Draws the 12 edges with Debug.DrawLine, colored by edge, each lasting duration seconds.
    /// Bottom means the min-y face and top means the max-y face.
    /// </summary>
    public static void DrawBounds(this Bounds b, float duration = 0.01f)
    {
        // bottom
        var p1 = new Vector3(b.min.x, b.min.y, b.min.z);
        var p2 = new Vector3(b.max.x, b.min.y, b.min.z);
        var p3 = new Vector3(b.max.x, b.min.y, b.max.z);
        var p4 = new Vector3(b.min.x, b.min.y, b.max.z);

        Debug.DrawLine(p1, p2, Color.blue, duration);
        Debug.DrawLine(p2, p3, Color.red, duration);
        Debug.DrawLine(p3, p4, Color.yellow, duration);
        Debug.DrawLine(p4, p1, Color.magenta, duration);

        // top
        var p5 = new Vector3(b.min.x, b.max.y, b.min.z);
        var p6 = new Vector3(b.max.x, b.max.y, b.min.z);
        var p7 = new Vector3(b.max.x, b.max.y, b.max.z);
        var p8 = new Vector3(b.min.x, b.max.y, b.max.z);

        Debug.DrawLine(p5, p6, Color.blue, duration);
        Debug.DrawLine(p6, p7, Color.red, duration);
        Debug.DrawLine(p7, p8, Color.yellow, duration);
        Debug.DrawLine(p8, p5, Color.magenta, duration);

        // sides
        Debug.DrawLine(p1, p5, Color.white, duration);
        Debug.DrawLine(p2, p6, Color.gray, duration);
        Debug.DrawLine(p3, p7, Color.green, duration);
        Debug.DrawLine(p4, p8, Color.cyan, duration);
    }

    // Includes...
    public static bool Contains(this LayerMask mask, int layer)
    {
        // Setting the layer's bit leaves the mask unchanged only if the bit was already set.
        // Example: mask 0b0101 with layer 2 is true, with layer 1 false. C# masks int shift counts
        // to 5 bits, so layer 32 acts like layer 0.
        return mask == (mask | (1 << layer));
    }

    /// <summary>
    /// Reads a number as four decimal digits: the first two give x and the last two give y, each
    /// offset by -50. Example: 5149 gives (1,-1), and 305 pads to "0305" and gives (-47,-45).
    /// </summary>
    public static Vector2 IntPosToVec(int intPos)
    {
        Vector2 result = Vector2.zero;
        string lvlposString = intPos.ToString();
        while (lvlposString.Length < 4)
        {
            lvlposString = lvlposString.Insert(0, "0");
        }

        // Input over four digits keeps its extra digits: for 12345, removing two chars at index 2
        // leaves "125" (x 75), and removing the first two leaves "345" (y 295).
        result.x = int.Parse(lvlposString.Remove(2, 2)) - 50;
        result.y = int.Parse(lvlposString.Remove(0, 2)) - 50;
        return result;
    }


    /// <returns>返回圆心坐标(x,y)和半径(z)</returns>
    public static Vector3 GetCircleBy3Point(Vector3 p1, Vector3 p2, Vector3 p3)
    {
        // a..f are the two perpendicular-bisector equations for p1-p2 and p2-p3, solved by
        // Cramer's rule. Only x and y are used. Example: (0,0), (2,0), (0,2) give denominator 16
        // and center (1,1).
        float a = 2 * (p2.x - p1.x);
        float b = 2 * (p2.y - p1.y);
        float c = p2.x * p2.x + p2.y * p2.y - p1.x * p1.x - p1.y * p1.y;

        float d = 2 * (p3.x - p2.x);
        float e = 2 * (p3.y - p2.y);
        float f = p3.x * p3.x + p3.y * p3.y - p2.x * p2.x - p2.y * p2.y;
        float denominator = a * e - d * b;
        Vector3 center = new Vector3((c * e - f * b) / denominator, (a * f - d * c) / denominator, 0);

        // 叉积判断是否共线点
        /*
            向量Vector3.Cross：
            左手定则，大拇指指向（A,B）中靠左（越靠近逆时针）的
                |AB|*|AP|
                AB在靠左
                    CCW(A, B, P)上方 > 0
                    CCW(A, B, P) = (B[x] - A[x]) * (P[y] - A[y]) - (B[y] - A[y]) * (P[x] - A[x])
                AB在靠右
                    CCW(A, B, P)下方 < 0
         */
        float crossResult1 = Vector3.Cross(p2 - p1, center - p1).z;
        // Each z is the cross product of an edge with the vector toward the center. Equal signs on
        // all three mean the center lies inside or on the triangle; the right-angle example above
        // gives 2, 0 and 2, so it passes.
        float crossResult2 = Vector3.Cross(p3 - p2, center - p2).z;
        float crossResult3 = Vector3.Cross(p1 - p3, center - p3).z;
        // A zero denominator gives infinite or NaN coordinates, and NaN fails every comparison, so
        // such inputs also take the fallback.
        var flag = ((crossResult1 >= 0 && crossResult2 >= 0 && crossResult3 >= 0) ||
                    (crossResult1 < 0 && crossResult2 < 0 && crossResult3 < 0));
        // 共线点
        if (denominator == 0 || !flag)
        {
            // 两个最远点的线段取中点
            var p1P2Dis = (p1 - p2).sqrMagnitude;
            var p1P3Dis = (p1 - p3).sqrMagnitude;
            var p2P3Dis = (p2 - p3).sqrMagnitude;
            // The fallback returns the circle on the longest side as diameter. Example: (0,0),
            // (4,0), (1,1) has its circumcenter outside the triangle and gives (2,0) with radius
            // 2. Ties for longest fall to the p2-p3 branch.
            if (p1P2Dis > p1P3Dis && p1P2Dis > p2P3Dis)
            {
                return new Vector3((p1.x + p2.x) / 2, (p1.y + p2.y) / 2, Vector2.Distance(p1, p2) / 2);
            }
            else if (p1P3Dis > p1P2Dis && p1P3Dis > p2P3Dis)
            {
                return new Vector3((p1.x + p3.x) / 2, (p1.y + p3.y) / 2, Vector2.Distance(p1, p3) / 2);
            }
            else
            {
                return new Vector3((p2.x + p3.x) / 2, (p2.y + p3.y) / 2, Vector2.Distance(p2, p3) / 2);
            }
        }

        // The radius is stored in z, measured in x-y only, since the Vector3 arguments convert to
        // Vector2.
        center.z = Vector2.Distance(p1, center);
        return center;
    }
    
    /// <summary>
    /// 截断字符串
    /// </summary>
    /// <param name="input"></param>
    /// <param name="maxSizeInKb"></param>
    /// <returns></returns>
    public static string TrimToSize(this string input, int maxSizeInKb)
    {
        // The limit counts 1 KB as 1024 UTF-8 bytes, not characters.
        int maxSizeInBytes = maxSizeInKb * 1024;
        System.Text.Encoding encoding = System.Text.Encoding.UTF8;
        byte[] bytes = encoding.GetBytes(input);

        // Text that already fits is returned unchanged, with no copying.
        if (bytes.Length <= maxSizeInBytes)
        {
            return input;
        }
        
        byte[] trimmedBytes = new byte[maxSizeInBytes];
        Array.Copy(bytes, trimmedBytes, maxSizeInBytes);

        // A cut inside a multi-byte character decodes to the replacement char U+FFFD, which is 3
        // bytes in UTF-8, so the result can exceed the limit again.
        string trimmedString = encoding.GetString(trimmedBytes);

        // Drops trailing chars until the encoded size fits. Example: limit 1024, 1023 'a' plus one
        // 3-byte char; the cut keeps 1 stray byte, which decodes to U+FFFD (1026 bytes), and one
        // removal leaves 1023 bytes.
        while (encoding.GetByteCount(trimmedString) > maxSizeInBytes)
        {
            trimmedString = trimmedString.Remove(trimmedString.Length - 1);
        }

        return trimmedString;
    }
    #endregion
}
