// Stand-in for Pool Manager (Path-o-logical Games): a SpawnPool component registers itself in
// PoolManager.Pools under its poolName when it wakes; Spawn reuses a despawned instance of the prefab
// or instantiates one, Despawn deactivates it under the pool (after a delay if given).
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PathologicalGames
{
    public static class PoolManager
    {
        public static readonly SpawnPoolsDict Pools = new SpawnPoolsDict();
    }

    /// <summary>The live pools, found by their poolName as it is when asked.</summary>
    public class SpawnPoolsDict
    {
        readonly List<SpawnPool> pools = new List<SpawnPool>();

        SpawnPool Find(string poolName)
        {
            pools.RemoveAll(p => p == null);
            return pools.Find(p => p.poolName == poolName);
        }

        public SpawnPool this[string key] => Find(key) ?? throw new KeyNotFoundException($"No SpawnPool named {key}");
        public bool ContainsKey(string poolName) => Find(poolName) != null;
        internal void Add(SpawnPool pool) { if (!pools.Contains(pool)) pools.Add(pool); }
        internal void Remove(SpawnPool pool) => pools.Remove(pool);
    }

    public class SpawnPool : MonoBehaviour
    {
        public string poolName = "";
        public bool dontReparent;

        readonly Dictionary<GameObject, List<Transform>> despawned = new Dictionary<GameObject, List<Transform>>();
        readonly Dictionary<Transform, GameObject> prefabOf = new Dictionary<Transform, GameObject>();
        readonly HashSet<Transform> spawned = new HashSet<Transform>();

        public Transform group => transform;

        void Awake()
        {
            if (string.IsNullOrEmpty(poolName)) poolName = gameObject.name.Replace("Pool", "").Replace("(Clone)", "");
            PoolManager.Pools.Add(this);
        }

        void OnDestroy() => PoolManager.Pools.Remove(this);

        public Transform Spawn(GameObject prefab, Vector3 pos, Quaternion rot, Transform parent)
        {
            Transform inst = null;
            if (despawned.TryGetValue(prefab, out var free))
                while (free.Count > 0 && inst == null)
                {
                    inst = free[free.Count - 1];
                    free.RemoveAt(free.Count - 1);
                }
            if (inst == null)
            {
                // Instances are made only on demand: there is no preloading, instance limit or
                // culling of despawned copies, which Pool Manager's prefab pools provide.
                var go = Instantiate(prefab, pos, rot);
                inst = go.transform;
                prefabOf[inst] = prefab;
            }
            inst.SetParent(parent != null ? parent : (dontReparent ? null : group), true);
            inst.position = pos;
            inst.rotation = rot;
            spawned.Add(inst);
            inst.gameObject.SetActive(true);
            return inst;
        }

        public void Despawn(Transform instance)
        {
            if (instance == null || !spawned.Remove(instance))
            {
                if (instance != null) Debug.LogWarning($"SpawnPool {poolName}: {instance.name} wasn't spawned from this pool.");
                return;
            }
            instance.gameObject.SetActive(false);
            if (!dontReparent) instance.SetParent(group, false);
            if (prefabOf.TryGetValue(instance, out var prefab))
            {
                if (!despawned.TryGetValue(prefab, out var free)) despawned[prefab] = free = new List<Transform>();
                free.Add(instance);
            }
        }

        public void Despawn(Transform instance, float seconds) => StartCoroutine(DespawnAfter(instance, seconds));

        IEnumerator DespawnAfter(Transform instance, float seconds)
        {
            yield return new WaitForSeconds(seconds);
            if (instance != null && instance.gameObject.activeSelf) Despawn(instance);
        }

        public bool IsSpawned(Transform instance) => instance != null && spawned.Contains(instance);
    }
}
