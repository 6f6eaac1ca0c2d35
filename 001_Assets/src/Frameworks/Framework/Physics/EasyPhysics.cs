/*
 * Wraps Physics2D queries with a default mask that excludes layer 2. The *All methods still get a
 * fresh array from Physics2D. If an array of the same length was handed to Release earlier, the
 * results are copied into that pooled array and it is returned instead. The pool maps each array
 * length to a stack of arrays. A caller must stop using an array once it is released, because a
 * later query with the same number of hits may overwrite it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Framework.Physics
{
    /// <summary>
    /// Physics2D 查询的简写. *All 返回的数组用完后交还 Release, 下次同长度查询复用.
    /// </summary>
    public static class EasyPhysics
    {
        /// <summary>Unity 的默认射线层 (除 Ignore Raycast 外全部)</summary>
        private const int kDefaultLayers = ~(1 << 2);

        private static readonly Dictionary<int, Stack<Collider2D[]>> Pool = new Dictionary<int, Stack<Collider2D[]>>();

        private static Collider2D[] Pooled(Collider2D[] found)
        {
            // Null or empty results pass through. A length that has never been released also
            // returns the fresh array, since no stack exists for it yet.
            if (found == null || found.Length == 0 || !Pool.TryGetValue(found.Length, out var stack) || stack.Count == 0)
                return found;
            var arr = stack.Pop();
            // The stack is keyed by length, so the pooled array is exactly the size of found and
            // CopyTo fills it completely.
            found.CopyTo(arr, 0);
            return arr;
        }

        /// <summary>交还 *All 查询得到的数组</summary>
        public static void Release(Collider2D[] arr)
        {
            if (arr == null || arr.Length == 0) return;
            // The array is cleared so a pooled array holds no collider references while it waits.
            System.Array.Clear(arr, 0, arr.Length);
            if (!Pool.TryGetValue(arr.Length, out var stack))
                Pool[arr.Length] = stack = new Stack<Collider2D[]>();
            // The Contains check stops one array from being pushed twice and then handed to two
            // callers.
            if (!stack.Contains(arr)) stack.Push(arr);
        }

        public static Collider2D[] OverlapBoxAll(Vector2 point, Vector2 size, float angle, int layer = kDefaultLayers) =>
            Pooled(Physics2D.OverlapBoxAll(point, size, angle, layer));

        /// <summary>
        /// The third argument here is a layer mask, not an angle, so OverlapBoxAll(p, s, 5) binds
        /// to this overload and uses mask 5 with angle 0.
        /// </summary>
        public static Collider2D[] OverlapBoxAll(Vector2 point, Vector2 size, int layerMask) =>
            OverlapBoxAll(point, size, 0f, layerMask);

        public static Collider2D OverlapBox(Vector2 point, Vector2 size, float angle, int layer = kDefaultLayers) =>
            Physics2D.OverlapBox(point, size, angle, layer);

        public static Collider2D OverlapPoint(Vector2 point, int layer = kDefaultLayers) =>
            Physics2D.OverlapPoint(point, layer);

        public static Collider2D[] OverlapPointAll(Vector2 point, int layer = kDefaultLayers) =>
            Pooled(Physics2D.OverlapPointAll(point, layer));

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layer = kDefaultLayers) =>
            Physics2D.OverlapCircle(point, radius, layer);

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layer = kDefaultLayers) =>
            Pooled(Physics2D.OverlapCircleAll(point, radius, layer));

        /// <summary>
        /// The distance defaults to infinity, so the ray is unbounded unless a limit is given.
        /// </summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity,
            int layerMask = kDefaultLayers) =>
            Physics2D.Raycast(origin, direction, distance, layerMask);

        public static RaycastHit2D Linecast(Vector2 start, Vector2 end, int layerMask = kDefaultLayers) =>
            Physics2D.Linecast(start, end, layerMask);

        /// <summary>数组长度, null 为 0</summary>
        public static int TryLength<T>(this T[] arr) => arr?.Length ?? 0;

        /// <summary>随机取一项, 空数组返回 default</summary>
        public static T TryRandomItem<T>(this T[] arr) =>
            arr == null || arr.Length == 0 ? default : arr[Random.Range(0, arr.Length)];
    }
}
