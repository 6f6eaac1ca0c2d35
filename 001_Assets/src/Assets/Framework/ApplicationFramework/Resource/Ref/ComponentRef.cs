/*
 * Reference to a component prefab that can also spawn a copy under a parent through SpawnFactory,
 * loading the prefab synchronously or asynchronously.
 */
using System.Threading.Tasks;
using Framework.Factory;
using UnityEngine;

namespace Framework.Resource
{
    public class ComponentRef<T> : Reference<T> where T : Component
    {
        public T Instantiate(Transform parent)
        {
            return SpawnFactory.Spawn(Get(), parent);
        }

        public async Task<T> InstantiateAsync(Transform parent)
        {
            return SpawnFactory.Spawn(await GetAsync(), parent);
        }
    }
}
