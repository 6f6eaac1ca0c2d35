/*
 * Keeps a boolean in PlayerPrefs, stored as the integer 1 or 0 under saveId. It loads the value
 * lazily on first access and uses the constructor value as the default when nothing is stored.
 * Setting a different value reports it to ValueListener in play mode, updates the field, calls
 * onValueChanged with the new and old values, then saves.
 */
using System;
using UnityEngine;

/// <summary>
/// 储存在 PlayerPrefsList 中的值
/// </summary>
public class PlayerPrefsBool
{
    /// <summary>
    /// 储存的值
    /// </summary>
    [SerializeField]
    private bool value;
    
    public string saveId; //保存索引（不填则仅储存会话）
    [NonSerialized] public Action<bool, bool> onValueChanged;
    private bool _valueBeenLoaded;

    public bool Value
    {
        get
        {
            GetValue();
            return value;
        }
        set
        {
            // Loading before comparing makes the comparison use the stored value rather than the
            // constructor default.
            if (!_valueBeenLoaded) GetValue();
            if (!Equals(this.value, value))
                SetValue(value, this.value);
        }
    }

    /// <summary>
    /// 储存在 PlayerPrefsList 中的值
    /// </summary>
    /// <param name="saveId">保存索引（不填则仅储存会话）</param>
    /// <param name="value">默认值</param>
    /// <param name="onValueChanged">值改变事件</param>
    public PlayerPrefsBool(string saveId, bool value = default, Action<bool, bool> onValueChanged = null)
    {
        this.saveId = saveId;
        this.value = value;
        this.onValueChanged = onValueChanged;
    }

    /// <summary>
    /// 设置值
    /// </summary>
    protected virtual void SetValue(bool newValue, bool oldValue)
    {
        if (Application.isPlaying)
        {
            ValueListener.OnValueChanged(saveId, newValue, oldValue);
        }

        SetValueSilently(newValue);
        onValueChanged?.Invoke(newValue, oldValue);
        Save();
    }

    /// <summary>
    /// 设置值（无事件）
    /// </summary>
    public virtual void SetValueSilently(bool newValue, bool loaded = true)
    {
        value = newValue;
        // Passing loaded as false makes the next read replace this value from PlayerPrefs.
        _valueBeenLoaded = loaded;
    }


    /// <summary>
    /// 存储数据
    /// </summary>
    protected virtual void Save()
    {
        // Without a saveId, the value lasts only for the session.
        if (string.IsNullOrEmpty(saveId)) return;
        PlayerPrefs.SetInt(saveId, value ? 1 : 0);
    }

    /// <summary>
    /// 读取数据
    /// </summary>
    protected virtual void GetValue()
    {
        if (_valueBeenLoaded) return;
        value = PlayerPrefs.GetInt(saveId, value ? 1 : 0) == 1;
        _valueBeenLoaded = true;
    }

    public override string ToString() => value.ToString();
}
