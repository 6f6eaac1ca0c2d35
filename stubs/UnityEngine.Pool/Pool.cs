// Stands in for UnityEngine.Pool (CollectionPool<TCollection, TItem>, ListPool<T>): shared pools of cleared
// collections; Get hands out a pooled (or new) collection, Release clears it and returns it to the pool.
using System;
using System.Collections.Generic;

namespace UnityEngine.Pool
{
    public class CollectionPool<TCollection, TItem> where TCollection : class, ICollection<TItem>, new()
    {
        private static readonly Stack<TCollection> s_Pool = new Stack<TCollection>();

        public static TCollection Get()
        {
            lock (s_Pool) return s_Pool.Count > 0 ? s_Pool.Pop() : new TCollection();
        }

        public static void Release(TCollection toRelease)
        {
            if (toRelease == null) return;
            toRelease.Clear();
            lock (s_Pool)
            {
                foreach (var c in s_Pool)
                    if (ReferenceEquals(c, toRelease))
                        throw new InvalidOperationException("Trying to release an object that has already been released to the pool.");
                s_Pool.Push(toRelease);
            }
        }
    }

    public class ListPool<T> : CollectionPool<List<T>, T> { }
}
