/*
 * Loads T for every ReferencePath in the array and returns them in the same order, with null where
 * a load finds nothing.
 */
using System.Threading.Tasks;

namespace Framework.Resource
{
    public class References<T> where T : UnityEngine.Object
    {
        public ReferencePath[] paths;

        public T[] Get()
        {
            var objs = new T[paths.Length];
            for (int i = 0; i < paths.Length; i++)
            {
                objs[i] = paths[i].Get<T>();
            }

            return objs;
        }

        public async Task<T[]> GetAsync()
        {
            var result = new T[paths.Length];
            for (int i = 0; i < paths.Length; i++)
            {
                // Each load is awaited before the next starts, so loads run one after another
                // rather than in parallel.
                result[i] = await paths[i].GetAsync<T>();
            }

            return result;
        }
    }
}
