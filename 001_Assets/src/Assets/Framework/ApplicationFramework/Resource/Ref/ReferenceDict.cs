/*
 * Maps keys to ReferencePath entries and loads the asset for a key only when asked. A key that is
 * not in the dictionary gives null, not an exception.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Framework.Resource
{
    public class ReferenceDict<TK, T> where T : UnityEngine.Object
    {
        /// <summary>
        /// Each value decides, through its name field, whether a whole asset or a named sub-asset
        /// is loaded.
        /// </summary>
        public Dictionary<TK, ReferencePath> paths;

        public T Get(TK key)
        {
            if (!paths.TryGetValue(key, out var path)) return default;

            return path.Get<T>();
        }

        public async Task<T> GetAsync(TK key)
        {
            if (paths.TryGetValue(key, out var path))
            {
                return await path.GetAsync<T>();
            }

            return default;
        }
    }
}
