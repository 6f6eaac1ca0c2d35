/*
 * Holds the player-data listeners and a reactive wrapper for a single player value.
 * PlayerEventHandle keeps one static EventGroup shared by every container in _containers, and
 * AddListener subscribes each container once. Each EventGroupContainer<T> routes
 * PlayerPropertyChanged<T> and SyncPlayerDone events from that group to its virtual handlers.
 * PlayerProperty<T, TK> reads its value through an enum-keyed getter and writes changes back
 * through a setter. It also raises a change callback and reloads itself whenever a SyncPlayer
 * event arrives.
 */
using System;
using Builtin.Common.Framework;
using Builtin.Log;

/// <para>玩家数据对象监听</para>
/// <para>提供对玩家数据的监听，当数据发生变化时，会触发对应的事件，可自动保存</para>
public static class PlayerEventHandle
{
    /// <summary>
    /// The single group through which all containers subscribe; disposing it removes every
    /// container's handlers at once.
    /// </summary>
    private static readonly EventGroup _eventGroup = new();

    /// <summary>
    /// 监听器
    /// </summary>
    private static readonly EventGroupContainer[] _containers =
    {
        new EnumHandle(), //游戏内用到的所有枚举类型 PlayerObject 数据监听模块
    };
    
    private static bool _initialized;

    /// <summary>
    /// 添加监听
    /// </summary>
    public static void AddListener()
    {
        // Prevents subscribing twice; RemoveListener clears the flag so a later call subscribes
        // again.
        if (_initialized)
        {
            return;
        }

        foreach (var container in _containers)
        {
            container.AddListener();
        }

        _initialized = true;
        Debugger.Info("数据监听 ServerItem: 成功");
    }

    /// <summary>
    /// 移除监听
    /// </summary>
    public static void RemoveListener()
    {
        foreach (var container in _containers)
        {
            container.Dispose();
        }
        
        // The containers are disposed first, then the shared group; both operate on the same
        // group.
        _eventGroup.Dispose();
        _initialized = false;
        Debugger.Info("取消数据监听 ServerItem: 成功");
    }
    
    public static void OnDestroy()
    {
        RemoveListener();
    }
    
    
    private static void OnPlayerPropertyChanged(object id, int value, int oldValue)
    {
    }
    
    /// <summary>
    /// 数据监听组件
    /// </summary>
    public class EventGroupContainer
    {
        /// <summary>
        /// 添加监听
        /// </summary>
        /// <param name="sendObjectEvent">是否更新 PlayerObject 上的 ObjectChanged 事件</param>
        public virtual void AddListener(bool sendObjectEvent = false) { }

        /// <summary>
        /// 移除监听
        /// </summary>
        public virtual void Dispose() { }
    }

    /// <summary>
    /// 数据监听组件容器
    /// </summary>
    /// <typeparam name="T">数据类型</typeparam>
    public class EventGroupContainer<T> : EventGroupContainer
    {
        private bool _initialized;
        private bool _sendObjectEvent;
        
        /// <summary>
        /// 添加监听
        /// </summary>
        /// <param name="sendObjectEvent">是否更新 PlayerObject 上的 ObjectChanged 事件</param>
        public override void AddListener(bool sendObjectEvent = false)
        {
            // The flag is stored before the guard, so calling again with a different argument
            // changes forwarding even when already subscribed.
            _sendObjectEvent = sendObjectEvent;

            if (_initialized)
            {
                return;
            }

            // The handlers are private wrappers, so subclasses override the protected virtual
            // methods instead of subscribing themselves.
            _eventGroup.AddListener<Events.PlayerPropertyChanged<T>>(BoxOnPlayerPropertyChanged);
            _eventGroup.AddListener<Events.SyncPlayerDone>(BoxOnSyncPlayerDone);

            Debugger.Info($"数据监听 {typeof(T)}: 成功");
            _initialized = true;
        }

        /// <summary>
        /// 移除监听
        /// </summary>
        public override void Dispose()
        {
            // Disposes the static shared group, not a group owned by this container, then resets
            // the flag so AddListener subscribes again.
            _eventGroup?.Dispose();
            _initialized = false;
            Debugger.Info($"取消数据监听 {typeof(T)}: 成功");
        }

        private void BoxOnPlayerPropertyChanged(Events.PlayerPropertyChanged<T> obj)
        {
            OnPlayerPropertyChanged(obj);
            if (_sendObjectEvent)
            {
                // The id is passed as object, so a value-type id is boxed.
                PlayerEventHandle.OnPlayerPropertyChanged(obj.id, obj.value, obj.oldValue);
            }
        }

        private void BoxOnSyncPlayerDone(Events.SyncPlayerDone obj)
        {
            OnSyncPlayerDone(obj);
        }

        /// <summary>
        /// 监听属性改变时
        /// </summary>
        /// <param name="obj"></param>
        protected virtual void OnPlayerPropertyChanged(Events.PlayerPropertyChanged<T> obj)
        {
        }

        /// <summary>
        /// 保存后被调用
        /// </summary>
        protected virtual void OnSyncPlayerDone(Events.SyncPlayerDone obj)
        {
        }
    }
}

/// <summary>
/// PlayerProperty
/// </summary>
/// <typeparam name="T">数据类型</typeparam>
/// <typeparam name="TK">索引</typeparam>
public class PlayerProperty<T, TK> : UniRx.ReactiveProperty<T> where TK : Enum
{
    private readonly Action<TK, T> _setter;
    private readonly Func<TK, T> _getter;
    private readonly Action<TK, T> _init;
    
    private readonly object _notifyId;
    
    private bool _needSync;     //需要同步
    private bool _initialized;  //已经初始化
    private bool _isNotify;     //需要通知数据变更

    private T _oldValue;        //旧值
    
    private readonly EventGroup _eventGroup;
    private readonly Action<TK, T, T> _changedEvent;
    private readonly Action<TK, T> _sync;
    
    private TK _key; //索引

    /// <summary>
    /// 玩家数据属性
    /// </summary>
    /// <param name="key">索引</param>
    /// <param name="setter">写入</param>
    /// <param name="getter">读取</param>
    /// <param name="init">初始化事件</param>
    /// <param name="changed">数据变更事件</param>
    /// <param name="sync">同步事件</param>
    public PlayerProperty(TK key, Action<TK, T> setter, Func<TK, T> getter, Action<TK, T> init = null, Action<TK, T, T> changed = null, Action<TK, T> sync = null)
    {
        _key = key;
        _setter = setter;
        _getter = getter;
        _init = init;
        _changedEvent = changed;
        _sync = sync;

        // Each property owns its own group, subscribed to SyncPlayer from construction even before
        // Init; the group is disposed only in the finalizer.
        _eventGroup = new EventGroup();
        _eventGroup.AddListener<Events.SyncPlayer>(SyncFromPlayer);
    }

    /// <summary>
    /// 初始化数据
    /// </summary>
    public PlayerProperty<T, TK> Init()
    {
        // Init runs only once; later calls return the same instance, which allows chaining after
        // the constructor.
        if (_initialized)
        {
            return this;
        }

        // Loads the current value while _needSync and _isNotify are still false, so the load
        // neither writes back nor fires the changed callback. The init callback then receives the
        // loaded value.
        SyncFromPlayer(null);
        _init?.Invoke(_key, Value);

        _needSync = true;
        _isNotify = true;
        _initialized = true;

        return this;
    }

    /// <summary>
    /// 当前数据值
    /// </summary>
    public T Value
    {
        // Reads always go to the getter rather than the stored base value, so Value reflects the
        // player data even between syncs.
        get => _getter(_key);
        // The UniRx setter compares with the stored base value and calls SetValue only when the
        // two differ.
        set => base.Value = value;
    }

    ~PlayerProperty()
    {
        _eventGroup.Dispose();
    }

    private void SyncFromPlayer(Events.SyncPlayer obj)
    {
        // Sync is switched off during the reload, so the value just read from the player is not
        // written back through the setter. Notification still runs once Init has finished.
        _needSync = false;
        _oldValue = base.Value;
        Value = _getter(_key);
        _needSync = true;
    }

    protected override void SetValue(T newValue)
    {
        base.SetValue(newValue);
        // The changed callback receives the previous stored value; for example, going from 3 to 5
        // invokes it with 5 and 3. _oldValue is updated only after notify and sync.
        Notify(base.Value, _oldValue);
        Sync();
        _oldValue = base.Value;
    }

    private void Notify(T newValue, T oldValue)
    {
        if (_isNotify)
        {
            _changedEvent?.Invoke(_key, newValue, oldValue);
        }
    }

    /// <summary>
    /// Writes to the player data first, then raises the sync callback, both with the stored value.
    /// </summary>
    private void Sync()
    {
        if (_needSync)
        {
            _setter?.Invoke(_key, base.Value);
            _sync?.Invoke(_key, base.Value);
        }
    }
}
