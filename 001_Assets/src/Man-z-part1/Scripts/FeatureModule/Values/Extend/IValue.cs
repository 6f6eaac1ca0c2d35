/// 可被 ValueListener 按 id 追踪的数值
public interface IValue
{
    string id { set; }
}

public interface IValue<T> : IValue
{
    T value { get; }
}
