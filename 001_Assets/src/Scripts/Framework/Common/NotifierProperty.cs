/*
 * Wraps values and collections so that reading them loads from a save store keyed by a string id,
 * and writing them saves at once and, if asked, broadcasts the change. InstantlySaveLoadCollection
 * loads on the first Collection read, then writes the whole list on every CollectionChanged event.
 * InstantlySaveLoadValue sends each changing Value assignment through SetValue: it tells
 * ValueListener, stores the value, calls onValueChanged, then saves. The typed subclasses only fix
 * defaults and equality comparers, and the Max/Min variants refuse decreases or increases.
 * IntProperty extends a UniRx reactive property to remember the previous value and a reason
 * string.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;

public class InstantlySaveLoadCollection<T>
{
    #region InstantlySaveLoadCollection
    
    /// <summary>
    /// When null or empty, the getter skips loading and the setter skips saving.
    /// </summary>
    public string saveId;

    [SerializeField]
    ObservableCollection<T> collection = new ObservableCollection<T>();
    /// <summary>
    /// Set once the load has run, so later reads return the same instance without loading again.
    /// </summary>
    bool valueBeenLoaded;
    public ObservableCollection<T> Collection
    {
        get
        {
            if (collection == null)
            {
                collection = new ObservableCollection<T>();
            }
            // Loading passes the current contents to Load and wraps the result in a new
            // ObservableCollection, then hooks the save handler onto that new instance. Handlers
            // that callers attached to the earlier instance stay on the old object.
            if (!valueBeenLoaded && collection != null && saveId != null && saveId != "")
            {
                collection = new ObservableCollection<T>(saveId.Load(collection.ToList()));
                valueBeenLoaded = true;
                collection.CollectionChanged += OnCollectionChanged;
            }

            return collection;
        }
        // Unhooks the old instance so its later edits no longer cause saves, hooks the new one,
        // then writes the new list at once when saveId is set.
        set
        {
            if (collection != null)
            {
                collection.CollectionChanged -= OnCollectionChanged;
            }
            collection = value;
            if (collection != null)
            {
                collection.CollectionChanged += OnCollectionChanged;
            }
            if (!string.IsNullOrEmpty(saveId))
            {
                GameManager.Save( saveId, value.ToList());
            }
        }
    }

    /// <summary>
    /// Saves the full list on every add, remove, replace, move or reset, so each edit costs a write
    /// of the whole collection.
    /// </summary>
    private void OnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        GameManager.Save( saveId, collection.ToList());
    }


    #endregion
}

public class InstantlySaveLoadValue<T>
{
    [SerializeField]
    private T value;
    public string saveId;
    /// <summary>
    /// While _syncMode is None, this reads NotifyConfigAttribute from the object's runtime type and
    /// falls back to Save. The result is cached, so the lookup stops once a non-None mode is
    /// stored. The constructor assigns syncMode, so the lookup only happens when None is passed
    /// there.
    /// </summary>
    public SyncMode syncMode
    {
        get
        {
            if (_syncMode == SyncMode.None)
            {
                var configAttr = GetType().IsDefined(typeof(NotifyConfigAttribute))
                    ? (NotifyConfigAttribute)GetType().GetCustomAttribute(typeof(NotifyConfigAttribute))
                    : null;
                _syncMode = configAttr?.syncMode ?? SyncMode.Save;
            }

            return _syncMode;
        }
        set => _syncMode = value;
    }
    /// <summary>
    /// Each read calls GetValue, which returns early once loaded. If the load is not yet judged
    /// final, later reads load again.
    /// </summary>
    public T Value
    {
        get
        {
            GetValue();
            
            return value;
        }
        // Loads first so the comparison sees the stored value rather than the constructor default.
        // An equal value skips SetValue entirely: no listener, no callback, no save.
        set
        {
            if (!valueBeenLoaded)
            {
                GetValue();
            }
            
            if (!EqualityComparer.Equals(this.value, value))
            {
                SetValue(value, this.value);
            }
        }
    }

    [NonSerialized]
    public Action<T, T> onValueChanged;
    private bool valueBeenLoaded;
    SyncMode _syncMode;

    
    /// <summary>
    /// Resolved once per closed type T and shared by every instance of that type.
    /// </summary>
    private static readonly IEqualityComparer<T> DefaultEqualityComparer = UnityEqualityComparer.GetDefault<T>();

    public InstantlySaveLoadValue(string saveId, T value = default, SyncMode syncMode = SyncMode.Save, Action<T, T> onValueChanged = null)
    {
        this.saveId = saveId;
        this.value = value;
        this.syncMode = syncMode;
        this.onValueChanged = onValueChanged;
    }
    
    /// <summary>
    /// Order matters: the listener runs before the field changes and receives both values. Then the
    /// value is stored, the callback runs, and the save happens last, so the callback sees the new
    /// value already in place.
    /// </summary>
    protected virtual void SetValue(T newValue, T oldValue)
    {
        // SyncMode is tested as bit flags: notify only when every bit of Notify is set in the
        // mode.
        bool notify = (syncMode & SyncMode.Notify) == SyncMode.Notify;

        // Outside play mode, for example while editing in the editor, the listener is not called,
        // but the value is still stored and saved.
        if (Application.isPlaying && notify)
        {
            ValueListener.OnValueChanged(saveId, newValue, oldValue);
        }
        SetValueSilently(newValue);
        onValueChanged?.Invoke(newValue, oldValue);

        Save();
    }
    
    /// <summary>
    /// Stores without notifying, calling back or saving. By default it also marks the value as
    /// loaded, so a later read will not overwrite it from storage; pass false to let the next read
    /// load.
    /// </summary>
    public virtual void SetValueSilently(T newValue, bool loaded = true)
    {
        value = newValue;
        valueBeenLoaded = loaded;
    }
    
    /// <summary>
    /// Nothing is written when saveId is null or empty, or when the mode lacks the Save bit.
    /// </summary>
    protected virtual void Save()
    {
        if (String.IsNullOrEmpty(saveId))
        {
            return;
        }
        bool saveValue = (syncMode & SyncMode.Save) == SyncMode.Save;
        
        if (saveValue)
        {
            GameManager.Save(saveId, value);
        }
    }
    
    /// <summary>
    /// Loads only when the mode includes Save, passing the current value to Load. The loaded flag
    /// then comes from ValueBeenLoaded, so a load made before that returns true is repeated on the
    /// next access.
    /// </summary>
    protected virtual void GetValue()
    {
        if (valueBeenLoaded)
        {
            return;
        }
        bool saveValue = (syncMode & SyncMode.Save) == SyncMode.Save;
        
        if (saveValue)
        {
            value = saveId.Load(value);
        }

        valueBeenLoaded = ValueBeenLoaded();
    }

    /// <summary>
    /// Decides whether a load counts as final. Entering from the title depends on
    /// SdkManager.KVSave.isFetched; otherwise it depends on G.isEnteredFromOther.
    /// </summary>
    static bool ValueBeenLoaded()
    {
        if (G.isEnteredFromTitle)
        {
            return SdkManager.KVSave.isFetched;
        }
        else
        {
            return G.isEnteredFromOther;
        }
    }

    /// <summary>
    /// Reads the field directly without calling GetValue, so it can show a value that has not been
    /// loaded yet.
    /// </summary>
    public override string ToString()
    {
        return value.ToString();
    }

    /// <summary>
    /// Subclasses for Unity structs override this to supply the matching UnityEqualityComparer.
    /// </summary>
    protected virtual IEqualityComparer<T> EqualityComparer { get { return DefaultEqualityComparer; } }
}

[Serializable]
public class IntNotifier : InstantlySaveLoadValue<int>
{
    /// <summary>
    /// Defaults to NotifyAndSave, unlike the base constructor's Save, and the same holds for every
    /// typed subclass below.
    /// </summary>
    public IntNotifier(string saveId, int value = 0, SyncMode syncMode = SyncMode.NotifyAndSave, Action<int, int> onValueChanged = null) : base(saveId, value, syncMode, onValueChanged)
    {
    }
}

[Serializable]
public class MaxIntNotifier : IntNotifier
{
    public MaxIntNotifier(string saveId, int value = 0, SyncMode syncMode = SyncMode.NotifyAndSave, Action<int, int> onValueChanged = null) : base(saveId, value, syncMode, onValueChanged)
    {
    }

    /// <summary>
    /// oldValue is the current, already loaded value, because the Value setter loads before calling
    /// here. With current 10, setting 7 is dropped: the value stays 10 and nothing is notified or
    /// saved. Setting 12 goes through. Equal values never reach this method.
    /// </summary>
    protected override void SetValue(int newValue, int oldValue)
    {
        if (newValue < oldValue)
        {
            return;
        }

        base.SetValue(newValue, oldValue);
    }
}

[Serializable]
public class MinIntNotifier : IntNotifier
{
    public MinIntNotifier(string saveId, int value = 0, SyncMode syncMode = SyncMode.NotifyAndSave, Action<int, int> onValueChanged = null) : base(saveId, value, syncMode, onValueChanged)
    {
    }
    
    /// <summary>
    /// Mirror of MaxIntNotifier: with current 10, setting 12 is dropped and setting 7 is stored,
    /// notified and saved.
    /// </summary>
    protected override void SetValue(int newValue, int oldValue)
    {
        if (newValue > oldValue)
        {
            return;
        }

        base.SetValue(newValue, oldValue);
    }
}

[Serializable]
public class LongNotifier : InstantlySaveLoadValue<long>
{
    public LongNotifier(string saveId, long value = 0, SyncMode syncMode = SyncMode.NotifyAndSave, Action<long, long> onValueChanged = null) : base(saveId, value, syncMode, onValueChanged)
    {
    }
}

[Serializable]
public class ByteNotifier : InstantlySaveLoadValue<byte>
{
    public ByteNotifier(string saveId, byte value = 0, SyncMode syncMode = SyncMode.NotifyAndSave, Action<byte, byte> onValueChanged = null) : base(saveId, value, syncMode, onValueChanged)
    {
    }
}

[Serializable]
public class FloatNotifier : InstantlySaveLoadValue<float>
{
    public FloatNotifier(string saveId, float value = 0, SyncMode syncMode = SyncMode.NotifyAndSave, Action<float, float> onValueChanged = null) : base(saveId, value, syncMode, onValueChanged)
    {
    }
}

[Serializable]
public class DoubleNotifier : InstantlySaveLoadValue<double>
{
    public DoubleNotifier(string saveId, double value = 0, SyncMode syncMode = SyncMode.NotifyAndSave, Action<double, double> onValueChanged = null) : base(saveId, value, syncMode, onValueChanged)
    {
    }
}

[Serializable]
public class StringNotifier : InstantlySaveLoadValue<string>
{
    public StringNotifier(string saveId, string value = null, SyncMode syncMode = SyncMode.NotifyAndSave, Action<string, string> onValueChanged = null) : base(saveId, value, syncMode, onValueChanged)
    {
    }
}

[Serializable]
public class BoolNotifier : InstantlySaveLoadValue<bool>
{

    public BoolNotifier(string saveId, bool value = false, SyncMode syncMode = SyncMode.NotifyAndSave, Action<bool, bool> onValueChanged = null) : base(saveId, value, syncMode, onValueChanged)
    {
    }
}

[Serializable]
public class Vector2Notifier : InstantlySaveLoadValue<Vector2>
{
    protected override IEqualityComparer<Vector2> EqualityComparer { get { return UnityEqualityComparer.Vector2; } }
    public Vector2Notifier(string saveId, Vector2 value = default, SyncMode syncMode = SyncMode.NotifyAndSave, Action<Vector2, Vector2> onValueChanged = null) : base(saveId, value, syncMode, onValueChanged)
    {
    }
}

[Serializable]
public class Vector2IntNotifier : InstantlySaveLoadValue<Vector2Int>
{
    protected override IEqualityComparer<Vector2Int> EqualityComparer { get { return UnityEqualityComparer.Vector2Int; } }
    public Vector2IntNotifier(string saveId, Vector2Int value = default, SyncMode syncMode = SyncMode.NotifyAndSave, Action<Vector2Int, Vector2Int> onValueChanged = null) : base(saveId, value, syncMode, onValueChanged)
    {
    }
}

[Serializable]
public class Vector3Notifier : InstantlySaveLoadValue<Vector3>
{
    protected override IEqualityComparer<Vector3> EqualityComparer { get { return UnityEqualityComparer.Vector3; } }

    public Vector3Notifier(string saveId, Vector3 value = default, SyncMode syncMode = SyncMode.NotifyAndSave, Action<Vector3, Vector3> onValueChanged = null) : base(saveId, value, syncMode, onValueChanged)
    {
    }
}

[Serializable]
public class Vector3IntNotifier : InstantlySaveLoadValue<Vector3Int>
{
    protected override IEqualityComparer<Vector3Int> EqualityComparer { get { return UnityEqualityComparer.Vector3Int; } }

    public Vector3IntNotifier(string saveId, Vector3Int value = default, SyncMode syncMode = SyncMode.NotifyAndSave, Action<Vector3Int, Vector3Int> onValueChanged = null) : base(saveId, value, syncMode, onValueChanged)
    {
    }
}

[Serializable]
public class Vector4Notifier : InstantlySaveLoadValue<Vector4>
{
    protected override IEqualityComparer<Vector4> EqualityComparer { get { return UnityEqualityComparer.Vector4; } }

    public Vector4Notifier(string saveId, Vector4 value = default, SyncMode syncMode = SyncMode.NotifyAndSave, Action<Vector4, Vector4> onValueChanged = null) : base(saveId, value, syncMode, onValueChanged)
    {
    }
}

[Serializable]
public class ColorNotifier : InstantlySaveLoadValue<Color>
{
    protected override IEqualityComparer<Color> EqualityComparer { get { return UnityEqualityComparer.Color; } }

    public ColorNotifier(string saveId, Color value = default, SyncMode syncMode = SyncMode.NotifyAndSave, Action<Color, Color> onValueChanged = null) : base(saveId, value, syncMode, onValueChanged)
    {
    }
}

[Serializable]
public class RectNotifier : InstantlySaveLoadValue<Rect>
{
    protected override IEqualityComparer<Rect> EqualityComparer { get { return UnityEqualityComparer.Rect; } }

    public RectNotifier(string saveId, Rect value = default, SyncMode syncMode = SyncMode.NotifyAndSave, Action<Rect, Rect> onValueChanged = null) : base(saveId, value, syncMode, onValueChanged)
    {
    }
}



/// <summary>
/// Has no comparer override, so changes are detected with the comparer from
/// UnityEqualityComparer.GetDefault.
/// </summary>
[Serializable]
public class AnimationCurveNotifier : InstantlySaveLoadValue<AnimationCurve>
{

    public AnimationCurveNotifier(string saveId, AnimationCurve value = default, SyncMode syncMode = SyncMode.NotifyAndSave, Action<AnimationCurve, AnimationCurve> onValueChanged = null) : base(saveId, value, syncMode, onValueChanged)
    {
    }
}

[Serializable]
public class BoundsNotifier : InstantlySaveLoadValue<Bounds>
{
    protected override IEqualityComparer<Bounds> EqualityComparer { get { return UnityEqualityComparer.Bounds; } }

    public BoundsNotifier(string saveId, Bounds value = default, SyncMode syncMode = SyncMode.NotifyAndSave, Action<Bounds, Bounds> onValueChanged = null) : base(saveId, value, syncMode, onValueChanged)
    {
    }
}

[Serializable]
public class QuaternionNotifier : InstantlySaveLoadValue<Quaternion>
{

    protected override IEqualityComparer<Quaternion> EqualityComparer { get { return UnityEqualityComparer.Quaternion; } }

    public QuaternionNotifier(string saveId, Quaternion value = default, SyncMode syncMode = SyncMode.NotifyAndSave, Action<Quaternion, Quaternion> onValueChanged = null) : base(saveId, value, syncMode, onValueChanged)
    {
    }
}

/// <summary>
/// In this code only syncMode is read, by the syncMode getter of InstantlySaveLoadValue; saveId is
/// stored but never consulted here.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]

public class NotifyConfigAttribute : Attribute
{
    #region NotifyConfig

    public NotifyConfigAttribute(string saveId, SyncMode syncMode = SyncMode.NotifyAndSave)
    {
        this.saveId = saveId;
        this.syncMode = syncMode;
    }

    public string saveId;
    public SyncMode syncMode;
    #endregion
}




/// <summary>
/// A UniRx ReactiveProperty that also exposes the value before the latest assignment and a
/// caller-supplied reason.
/// </summary>
public class IntProperty : UniRx.ReactiveProperty<int>
{
    public string reason;
    public int oldValue;
    public IntProperty(int cnt) : base(cnt)
    {
    }

    /// <summary>
    /// Captures the current Value before the base class stores the new one, so oldValue holds the
    /// previous value by the time subscribers are notified.
    /// </summary>
    protected override void SetValue(int value)
    {
        oldValue = Value;
        base.SetValue(value);
    }

    /// <summary>
    /// Stores the reason before assigning, so code reacting to the assignment can read it. The
    /// reason is kept even when the assignment does not change the value.
    /// </summary>
    public void SetValue(int value, string newReason)
    {
        reason = newReason;
        Value = value;
    }
}
