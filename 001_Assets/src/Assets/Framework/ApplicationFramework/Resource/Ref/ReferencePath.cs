/*
 * Names an asset by path plus an optional sub-asset name. Get and GetAsync load through
 * AssetsLoader: the cached single-asset load when name is empty, and the uncached sub-asset load
 * otherwise.
 */
using System.Threading.Tasks;
using UnityEngine;

namespace Framework.Resource
{
    public class ReferencePath
    {
        /// <summary>
        /// Goes through ValidKeyPath, so a short name is read as a prefab under Assets/Prefabs/Res.
        /// </summary>
        public string path;
        /// <summary>
        /// Null or empty means the whole asset at path.
        /// </summary>
        public string name;
        
        public T Get<T>() where T : UnityEngine.Object
        {
            if (!string.IsNullOrEmpty(name))
            {
                return AssetsLoader.LoadSubAssetsSync<T>(path, name);
            }

            return AssetsLoader.LoadAssetSync<T>(path);
        }

        public async Task<T> GetAsync<T>() where T : UnityEngine.Object
        {
            T obj;
            if (string.IsNullOrEmpty(name))
            {
                obj = await AssetsLoader.LoadAssetAsync<T>(path);
            }
            else
            {
                obj = await AssetsLoader.LoadSubAssetsAsync<T>(path, name);
            }

            return obj;
        }
    }
}
