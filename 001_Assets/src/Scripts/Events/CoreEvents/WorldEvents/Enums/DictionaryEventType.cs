/// <summary>
/// 字典的操作类型
/// </summary>
public enum DictionaryEventType
{
    /// <summary>
    /// 添加值
    /// </summary>
    Add,
    /// <summary>
    /// 移除值
    /// </summary>
    Remove,
    /// <summary>
    /// 替换值
    /// </summary>
    Replace,
    /// <summary>
    /// 重置
    /// </summary>
    Reset, 
    /// <summary>
    /// 个数发生改变
    /// </summary>
    Count

}
