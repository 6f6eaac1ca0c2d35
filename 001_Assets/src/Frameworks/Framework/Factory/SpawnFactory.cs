using UnityEngine;

namespace Framework.Factory
{
    /// <summary>
    /// 实例化与 UI 子节点复用: 取 parent 下第 index 个子节点, 不够时按模板克隆补足, 取到的节点会被激活.
    /// </summary>
    public static class SpawnFactory
    {
        /// <summary>在 parent 下实例化 prefab</summary>
        public static T Spawn<T, TParent>(T prefab, TParent parent) where T : Object where TParent : Transform
        {
            return Object.Instantiate(prefab, parent);
        }

        /// <summary>parent 下第 index 个子节点, 不够时克隆 template</summary>
        public static T Get<T>(int index, GameObject template, Transform parent) where T : Component
        {
            while (parent.childCount <= index)
                Object.Instantiate(template, parent);
            var child = parent.GetChild(index);
            child.gameObject.SetActive(true);
            return child.GetComponent<T>();
        }

        /// <summary>以第一个子节点为模板, 取第 index 个子节点</summary>
        public static T EasyGet<T>(int index, Transform parent) where T : Component
        {
            return Get<T>(index, parent.GetChild(0).gameObject, parent);
        }

        /// <summary>parent.EasyGet&lt;T&gt;(index): 以第一个子节点为模板, 取第 index 个子节点</summary>
        public static T EasyGet<T>(this Transform parent, int index) where T : Component
        {
            return EasyGet<T>(index, parent);
        }

        /// <summary>第一个子节点只作模板, 取它之后的第 index 个子节点</summary>
        public static T ExcludeFirstGet<T>(int index, Transform parent) where T : Component
        {
            return Get<T>(index + 1, parent.GetChild(0).gameObject, parent);
        }
    }
}
