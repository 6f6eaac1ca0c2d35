/*
 * Keeps released instances on a stack, so the most recently released one is reused first. A new T
 * is created only when the stack is empty. The optional callbacks run on every Get and every
 * Release.
 */
using System.Collections.Generic;
using UnityEngine.Events;

/// <summary>
/// 对象池: Get 取出 (没有空闲对象时 new 一个) 后调用 actionOnGet, Release 调用 actionOnRelease 后放回.
/// </summary>
public class ObjectPool<T> where T : new()
{
    private readonly Stack<T> _stack = new Stack<T>();
    private readonly UnityAction<T> _actionOnGet;
    private readonly UnityAction<T> _actionOnRelease;

    public ObjectPool(UnityAction<T> actionOnGet, UnityAction<T> actionOnRelease)
    {
        _actionOnGet = actionOnGet;
        _actionOnRelease = actionOnRelease;
    }

    public T Get()
    {
        var element = _stack.Count == 0 ? new T() : _stack.Pop();
        _actionOnGet?.Invoke(element);
        return element;
    }

    public void Release(T element)
    {
        // The release callback runs before the push, so it can reset the element before anyone
        // gets it again.
        _actionOnRelease?.Invoke(element);
        _stack.Push(element);
    }
}
