using System;
/// <summary>
/// 泛用字典类, 每次赋值都触发变化事件
/// </summary>
[Serializable]
public class GenericsDict<TKey,TValue>:LimitDict<TKey,TValue>
{
    public GenericsDict()
    {
    }

    public GenericsDict(string id) : base(id)
    {
    }
    
    protected override bool NonAssignable(TValue newValue, TValue oldValue)
    {
        return false;
    }
}

/// <summary>
/// 最大泛用字典类, 新值小于旧值不赋值
/// </summary>
[Serializable]
public class MaxDict<TK,TV>:GenericsDict<TK,TV> where TV:IComparable
{
    public MaxDict()
    {
    }

    public MaxDict(string id) : base(id)
    {
    }

    protected override bool NonAssignable(TV newValue, TV oldValue)
    {
        return newValue.CompareTo(oldValue) < 0;
    }
}

/// <summary>
/// 最小泛用字典类, 新值大于旧值不赋值
/// </summary>
[Serializable]
public class MinDict<TK,TV>:GenericsDict<TK,TV> where TV:IComparable
{
    public MinDict()
    {
    }

    public MinDict(string id) : base(id)
    {
    }

    protected override bool NonAssignable(TV newValue, TV oldValue)
    {
        return newValue.CompareTo(oldValue)>0;
    }
}

/// <summary>
/// int字典类
/// </summary>
public class IntDict : GenericsDict<string,int>
{
}

/// <summary>
/// 最大int字典类, 新值小于旧值不赋值
/// </summary>
public class IntMaxDict : MaxDict<string,int>
{
}

/// <summary>
/// 最小int字典类, 新值大于旧值不赋值
/// </summary>
public class IntMinDict : MinDict<string,int>
{
}

/// <summary>
/// long字典类
/// </summary>
public class LongDict : GenericsDict<string,long>
{
}

/// <summary>
/// 最大long字典类, 新值小于旧值不赋值
/// </summary>
public class LongMaxDict : MaxDict<string,long>
{
}

/// <summary>
/// 最小long字典类, 新值大于旧值不赋值
/// </summary>
public class LongMinDict : MinDict<string,long>
{
}
