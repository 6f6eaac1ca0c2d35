using Framework.Factory;
using UnityEngine;

public static class ObjectItemExtensions
{
    /// 以此 ObjectItem 为模板在 parent 下生成一个
    public static ObjectItem Spawn(this ObjectItem prefab, Transform parent) => SpawnFactory.Spawn(prefab, parent);
}
