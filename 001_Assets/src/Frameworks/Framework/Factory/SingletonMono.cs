/*
 * Caches the first T found by FindObjectOfType. Unity's truth test treats a destroyed object as
 * false, so the next access after destruction searches again and may yield null.
 */
using UnityEngine;

namespace Framework.Factory
{
    /// <summary>
    /// 场景里唯一的组件: 第一次访问时在已加载的对象里查找, 销毁后重新查找.
    /// </summary>
    public abstract class SingletonMono<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T _instance;

        public static T Instance
        {
            get
            {
                if (!_instance) _instance = Object.FindObjectOfType<T>();
                return _instance;
            }
        }
    }
}
