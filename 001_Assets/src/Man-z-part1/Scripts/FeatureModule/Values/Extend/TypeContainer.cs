/*
 * Stores values of type T by id in two tables, one of single values and one of string-keyed
 * dictionaries. GetValue prefers the single value when key is null or empty and the id is found
 * there. Otherwise it reads key from the id's dictionary and returns default(T), such as 0 for
 * IntContainer, when the id is in neither table or the key is missing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
[Serializable]
public class TypeContainer<T>
{
    [SerializeField]
    public Dictionary<string, IValue<T>> values = new Dictionary<string, IValue<T>>();

    [SerializeField]
    public Dictionary<string,IValue<Dictionary<string,T>>>valueDict = new Dictionary<string,IValue<Dictionary<string,T>>>();

    public T GetValue(string id,string key = null)
    {
        if (string.IsNullOrEmpty(key) && values.TryGetValue(id, out var v))
        {
            return v.value;
        }
        if (!valueDict.TryGetValue(id, out var vD))
        {
            return default(T);
        }
        return GetValueOrDefault(vD.value,key);
    }
    
    private V GetValueOrDefault<K, V>(IReadOnlyDictionary<K, V> dict, K key)
    {
        return dict.TryGetValue(key, out var v) ? v : default;
    }
}

public class IntContainer : TypeContainer<int>{}
public class LongContainer : TypeContainer<long> { }
