using System.Collections.Generic;

/// <summary>
/// 复用 List: Get 取一个空列表, 用完 Release 清空放回.
/// </summary>
public static class ListPool<T>
{
    private static readonly Stack<List<T>> Pool = new Stack<List<T>>();

    public static List<T> Get()
    {
        return Pool.Count > 0 ? Pool.Pop() : new List<T>();
    }

    public static void Release(List<T> list)
    {
        if (list == null) return;
        list.Clear();
        if (!Pool.Contains(list)) Pool.Push(list);
    }
}
