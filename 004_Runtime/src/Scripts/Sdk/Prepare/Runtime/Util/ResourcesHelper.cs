/*
 * Loads resources through a swappable IResources, so the singleton can use Unity Resources or any
 * injected substitute.
 */
using BraroNia.Services.Core.Libs;
using UnityEngine.Scripting;


namespace BraroNia.Services.Accounts.Utils
{
    public interface IResources
    {
        public T Load<T>(string resPath) where T : class;
    }

    public class ConcreteResources : IResources
    {
        public T Load<T>(string resPath) where T : class
        {
            return UnityEngine.Resources.Load(resPath) as T;
        }
    }

    [Preserve]
    public class ResourcesHelper : Singleton<ResourcesHelper>, IResources, Inject<IResources>
    {
        [Preserve]
        private ResourcesHelper()
        {
        }

        private IResources _resources;

        /// <summary>
        /// Inject must run before Load, because Load calls the injected instance directly.
        /// ConcreteResources loads the asset untyped and uses as T, which gives null on a type
        /// mismatch.
        /// </summary>
        public void Inject(IResources t)
        {
            _resources = t;
        }

        public T Load<T>(string resPath) where T : class
        {
            return _resources.Load<T>(resPath);
        }
    }
    
}
