/*
 * Wraps a dictionary so that changes made through its indexer, Add, Clear and Remove are reported
 * to ValueListener.OnDictionaryChanged under this instance's id, with key, new value and old value
 * where they apply. Subclasses supply NonAssignable, which can veto replacing an existing key's
 * value through the indexer. Setting value, calling InitValue or editing the returned Dictionary
 * directly sends no event. Each change that alters the entry count sends a Count event after its
 * own event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 复杂泛用的键值对
/// </summary>
[Serializable]
public abstract class LimitDict<TKey, TValue> : IValue<Dictionary<TKey, TValue>>
{
    [SerializeField] private Dictionary<TKey, TValue> _value = new Dictionary<TKey, TValue>();

    #region 值获取、初始化

    public string id;
    /// <summary>
    /// Returning true makes the indexer drop an assignment to a key that already exists; it is not
    /// consulted for new keys or for Add.
    /// </summary>
    protected abstract bool NonAssignable(TValue newValue, TValue oldValue);
    string IValue.id {set => id = value;}
    
    public Dictionary<TKey, TValue> value
    {
        get => _value;
        set => _value = value;
    }

    public virtual TValue this[TKey key]
    {
        get => _value[key];
        set
        {
            // An existing key is a replace: with {a:1}, this[a]=2 sends Replace(a,2,1) unless
            // vetoed, while a new key sends Add, then Count.
            if (TryGetValue(key, out var oldValue))
            {
                if (NonAssignable(value, oldValue)) return;
                _value[key] = value;
                OnDictionaryChanged(DictionaryEventType.Replace, key,value,oldValue);
            }
            else
            {
                _value[key] = value;
                OnDictionaryChanged(DictionaryEventType.Add, key,value);
                OnDictionaryChanged(DictionaryEventType.Count);
            }
        }
    }

    /// <summary>
    /// 第一次赋值
    /// </summary>
    public void InitValue(Dictionary<TKey, TValue> initValue)
    {
        _value = initValue;
    }
    
    #endregion
    #region 构造函数

    protected LimitDict()
    {
    }

    protected LimitDict(string id)
    {
        this.id = id;
    }

    #endregion

    #region IEnumerable

    /// <summary>
    /// 获取数量
    /// </summary>
    public int Count => _value.Count;

    /// <summary>
    /// 获取所有键。
    /// </summary>
    public IEnumerable<TKey> Keys => _value.Keys;

    /// <summary>
    /// 获取所有值。
    /// </summary>
    public IEnumerable<TValue> Values => _value.Values;


    /// <summary>
    /// 添加键值对。
    /// </summary>
    public void Add(TKey key, TValue value)
    {
        _value.Add(key, value);
        OnDictionaryChanged(DictionaryEventType.Add, key, value);
        OnDictionaryChanged(DictionaryEventType.Count);
    }

    /// <summary>
    /// 清空键值对
    /// </summary>
    public void Clear()
    {
        // Count is read before clearing so that a Count event is sent only if entries were
        // removed, while Reset is always sent.
        var count = Count;
        _value.Clear();
        OnDictionaryChanged(DictionaryEventType.Reset);
        if(count > 0) OnDictionaryChanged(DictionaryEventType.Count);
    }

    /// <summary>
    /// 移除键。
    /// </summary>
    public bool Remove(TKey key)
    {
        // The old value is read first so that the Remove event can carry it; a missing key returns
        // false and sends no event.
        if (!_value.TryGetValue(key, out var oldValue)) return false;
        if (!_value.Remove(key)) return false;
        OnDictionaryChanged(DictionaryEventType.Remove, key,default,oldValue);
        OnDictionaryChanged(DictionaryEventType.Count);
        return true;
    }

    private void OnDictionaryChanged(DictionaryEventType eventType, TKey key =default, TValue value=default,TValue oldValue=default)
    {
        ValueListener.OnDictionaryChanged(eventType, id, _value,key,value,oldValue);
    }

    /// <summary>
    /// 是否含有指定的键。
    /// </summary>
    public bool ContainsKey(TKey key)
    {
        return _value.ContainsKey(key);
    }

    /// <summary>
    /// 尝试获取指定键的值。
    /// </summary>
    public bool TryGetValue(TKey key, out TValue value)
    {
        return _value.TryGetValue(key, out value);
    }

    public Dictionary<TKey, TValue>.Enumerator GetEnumerator()
    {
        return _value.GetEnumerator();
    }
    #endregion
}
