/*
 * Holds one value of type T. Its setter lets the subclass's NonAssignable veto a change; otherwise
 * it stores the new value and reports id, new value and old value to ValueListener.OnValueChanged.
 * InitValue sets the value without the veto or the notification.
 */
using System;
using UnityEngine;
[Serializable]
public abstract class LimitValue<T> : IValue<T>
{
    [SerializeField] private T _value;

    #region 获取、设置、初始化

    public string id;
    protected abstract bool NonAssignable(T newValue, T oldValue);
    string IValue.id {set => id = value;}

    public T value
    {
        get => _value;
        set
        {
            if (NonAssignable(value, _value)) return;
            var old = _value;
            _value = value;
            ValueListener.OnValueChanged(id, _value, old);
        }
    }

    /// <summary>
    /// 第一次赋值
    /// </summary>
    public void InitValue(T initValue)
    {
        _value = initValue;
    }

    #endregion
    #region 构造函数

    protected LimitValue()
    {
    }
    protected LimitValue(string id)
    {
        this.id = id;
    }

    #endregion
}
