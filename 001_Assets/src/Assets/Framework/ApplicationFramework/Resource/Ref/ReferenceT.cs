/*
 * Typed holder of one ReferencePath that loads its asset as T through AssetsLoader, synchronously
 * or asynchronously.
 */
using System.Threading.Tasks;
using UnityEngine;

namespace Framework.Resource
{
    public class Reference<T> where T : Object
    {
        public ReferencePath path;

        public T Get()
        {
            return path.Get<T>();
        }

        public async Task<T> GetAsync()
        {
            return await path.GetAsync<T>();
        }
    }
}
