/// <summary>
/// 存档键的扩展方法
/// </summary>
public static class SaveExtensions
{
    /// <summary>读取本地存档里 key 的值, 没有时返回 defaultValue</summary>
    public static T Load<T>(this string key, T defaultValue) => GameManager.Load(key, defaultValue);
}
