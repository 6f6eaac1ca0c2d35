/*
 * Holds a float that is read from PlayerPrefs under saveId on first access and written back after
 * each change made through Value. A change to a different value notifies ValueListener (in play
 * mode), then the instance callback, then saves. SetValueSilently only replaces the value, with no
 * events and no saving.
 */
using System;
using UnityEngine;

/// <summary>
/// 储存在 PlayerPrefsList 中的值
/// </summary>
[Serializable]
public class PlayerPrefsFloat
{
    /// <summary>
    /// 储存的值
    /// </summary>
    [SerializeField]
    private float value;
    
    /// <summary>
    /// 保存索引（不填则仅储存会话）
    /// </summary>
    public string saveId;
    
    /// <summary>
    /// 值更改事件
    /// </summary>
    [NonSerialized]public Action<float, float> onValueChanged;
    
    /// <summary>
    /// While true, GetValue skips PlayerPrefs and keeps the value in memory.
    /// </summary>
    private bool _valueBeenLoaded;

    /// <summary>
    /// 当前数据值
    /// </summary>
    public float Value
    {
        get
        {
            GetValue();
            return value;
        }
        set
        {
            // Loading first means the comparison and the old value passed to events use the stored
            // value, not the constructor default.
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
    public PlayerPrefsFloat(string saveId, float value = default, Action<float, float> onValueChanged = null)
    {
        this.saveId = saveId;
        this.value = value;
        this.onValueChanged = onValueChanged;
    }

    /// <summary>
    /// 设置值
    /// </summary>
    protected virtual void SetValue(float newValue, float oldValue)
    {
        if (Application.isPlaying)
        {
            ValueListener.OnValueChanged(saveId, newValue, oldValue);
        }

        // The value is updated before the callback runs, so handlers that read Value see the new
        // number.
        SetValueSilently(newValue);
        onValueChanged?.Invoke(newValue, oldValue);
        Save();
    }

    /// <summary>
    /// 设置值（无事件）
    /// </summary>
    public virtual void SetValueSilently(float newValue, bool loaded = true)
    {
        value = newValue;
        // Passing loaded as false lets the next read replace this value with the stored one.
        _valueBeenLoaded = loaded;
    }


    /// <summary>
    /// 存储数据
    /// </summary>
    protected virtual void Save()
    {
        if (string.IsNullOrEmpty(saveId)) return;
        PlayerPrefs.SetFloat(saveId, value);
    }

    /// <summary>
    /// 读取数据
    /// </summary>
    protected virtual void GetValue()
    {
        if (_valueBeenLoaded) return;
        // The current value is the fallback, so one constructed with 5 and no stored key stays 5.
        value = PlayerPrefs.GetFloat(saveId, value);
        _valueBeenLoaded = true;
    }

    /// <inheritdoc />
    public override string ToString() => value.ToString();
}
