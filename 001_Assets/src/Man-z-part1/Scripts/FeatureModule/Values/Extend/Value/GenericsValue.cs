using System;

/// <summary>
/// 泛用数值类, 每次赋值都触发值改变事件
/// </summary>
[Serializable]
public class Value<T>:LimitValue<T>
{
    public Value()
    {
    }

    public Value(string id):base(id)
    {
    }

    protected override bool NonAssignable(T newValue, T oldValue)
    {
        return false;
    }
}

/// <summary>
/// 最大泛用数值类, 新值小于或等于旧值不赋值
/// </summary>
[Serializable]
public class MaxValue<T> : LimitValue<T> where T : IComparable<T>
{
    public MaxValue()
    {
    }

    public MaxValue(string id):base(id)
    {
    }
    protected override bool NonAssignable(T newValue, T oldValue)
    {
        return newValue.CompareTo(oldValue) <= 0;
    }
}

/// <summary>
/// 最小泛用数值类, 新值大于或等于旧值不赋值
/// </summary>
[Serializable]
public class MinValue<T> : LimitValue<T> where T : IComparable<T>
{
    public MinValue()
    {
    }

    public MinValue(string id):base(id)
    {
    }
    protected override bool NonAssignable(T newValue, T oldValue)
    {
        return newValue.CompareTo(oldValue) >= 0;
    }
}

/// <summary>
/// int数值类
/// </summary>
public class IntValue : Value<int> { }

/// <summary>
/// 最大int数值类, 新值小于或等于旧值不赋值
/// </summary>
public class IntMaxValue : MaxValue<int> { }

/// <summary>
/// 最小int数值类, 新值大于或等于旧值不赋值
/// </summary>
public class IntMinValue : MinValue<int> { }

/// <summary>
/// long数值类
/// </summary>
public class LongValue : Value<long> { }

/// <summary>
/// 最大long数值类, 新值小于或等于旧值不赋值
/// </summary>
public class LongMaxValue : MaxValue<long> { }

/// <summary>
/// 最小long数值类, 新值大于或等于旧值不赋值
/// </summary>
public class LongMinValue : MinValue<long> { }
