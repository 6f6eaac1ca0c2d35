/*
 * Reference to a GameObject prefab that can also spawn an instance under a parent through
 * SpawnFactory, loading it synchronously or asynchronously.
 */
using System.Threading.Tasks;
using Framework.Factory;
using UnityEngine;

namespace Framework.Resource
{
    public class GameObjectRef : Reference<GameObject>
    {
        public GameObject Instantiate(Transform parent)
        {
            return SpawnFactory.Spawn(Get(), parent);
        }

        public async Task<GameObject> InstantiateAsync(Transform parent)
        {
            return SpawnFactory.Spawn(await GetAsync(), parent);
        }
    }
}
