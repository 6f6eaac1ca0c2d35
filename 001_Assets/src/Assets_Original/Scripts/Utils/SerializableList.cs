/*
 * Wrappers that let Unity's serializer handle a bare List or Dictionary. The list form just holds
 * the list in a serialized field. The dictionary form copies entries into parallel key and value
 * lists before serializing and rebuilds the dictionary after deserializing.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class Serialization<T>
{
    [SerializeField]
    List<T> _target;
    public List<T> ToList()
    {
        return _target;
    }
    public Serialization()
    {
    }
    public Serialization(List<T> target)
    {
        _target = target;
    }
}

[System.Serializable]
public class Serialization<TKey, TValue> : ISerializationCallbackReceiver
{
    [SerializeField]
    List<TKey> _keys = new List<TKey>();
    [SerializeField]
    List<TValue> _values = new List<TValue>();

    Dictionary<TKey, TValue> _target;

    public Dictionary<TKey, TValue> ToDictionary()
    {
        return _target;
    }

    public Serialization()
    {
    }

    public Serialization(Dictionary<TKey, TValue> target)
    {
        _target = target;
    }

    public void OnBeforeSerialize()
    {
        // Needs _target to be set; the parameterless constructor leaves it null.
        _keys = new List<TKey>(_target.Keys);
        _values = new List<TValue>(_target.Values);
    }

    public void OnAfterDeserialize()
    {
        // Pairs entries up to the shorter list, so 3 keys and 2 values give 2 entries; a repeated
        // key makes Add throw.
        var count = System.Math.Min(_keys?.Count ?? 0, _values?.Count ?? 0);
        _target = new Dictionary<TKey, TValue>(count);
        for (var i = 0; i < count; ++i)
        {
            _target.Add(_keys[i], _values[i]);
        }
    }
}
