/*
 * Provides lifetime and messaging pieces. Class singletons are created on first access and
 * registered with SingletonContainer, which calls OnCreate, then OnUpdate every frame through the
 * UpdateEx driver, then OnDestroy when unregistered. A static bus keyed by message type dispatches
 * events. EventGroup removes a batch of listeners together, optionally when a GameObject is
 * destroyed. Typed messages are sent now or next frame, and request messages call back once every
 * listener has replied.
 */
using System;
using System.Collections.Generic;
using Builtin.Common;
using Builtin.Common.Framework;
using UnityEngine;

namespace Builtin.Common.Framework
{
    /// <summary>
    /// 单例的生命周期回调: 创建时 OnCreate, 每帧 OnUpdate, 销毁时 OnDestroy
    /// </summary>
    public interface ISingleton
    {
        void OnCreate(object createParam);
        void OnUpdate();
        void OnDestroy();
    }

    /// <summary>
    /// 普通类单例, 第一次访问 instance 时创建并登记到 SingletonContainer
    /// </summary>
    public class SingletonClass<T> where T : class, new()
    {
        private static T _instance;

        /// <summary>设为 null 时旧实例 OnDestroy, 下次访问重新创建</summary>
        public static T instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new T();
                    // Registration calls OnCreate and starts the frame driver only when T
                    // implements ISingleton; other types are just held.
                    SingletonContainer.instance.Register(_instance);
                }

                return _instance;
            }
            set
            {
                // Assigning the same reference does nothing. Otherwise the old instance is
                // unregistered first, which triggers its OnDestroy, and then the new one is
                // registered.
                if (ReferenceEquals(_instance, value)) return;
                if (_instance != null) SingletonContainer.instance.Unregister(_instance);
                _instance = value;
                if (value != null) SingletonContainer.instance.Register(value);
            }
        }
    }

    /// <summary>
    /// 按消息类型分发的事件总线
    /// </summary>
    internal static class EventBus
    {
        private static readonly Dictionary<Type, List<Delegate>> Listeners = new Dictionary<Type, List<Delegate>>();

        public static void Add(Type type, Delegate listener)
        {
            // A type's list is made on its first listener; the bus itself accepts the same
            // delegate more than once.
            if (!Listeners.TryGetValue(type, out var list))
                Listeners[type] = list = new List<Delegate>();
            list.Add(listener);
        }

        public static void Remove(Type type, Delegate listener)
        {
            if (Listeners.TryGetValue(type, out var list))
                list.Remove(listener);
        }

        public static int Count(Type type) => Listeners.TryGetValue(type, out var list) ? list.Count : 0;

        public static void Send<T>(T message)
        {
            if (!Listeners.TryGetValue(typeof(T), out var list) || list.Count == 0) return;
            // Listeners are invoked on a snapshot, so they may add or remove listeners during
            // dispatch. Each stored delegate must be an Action<T> for exactly this T, or the cast
            // throws, and a throwing listener stops the ones after it.
            foreach (var listener in list.ToArray())
                ((Action<T>)listener)(message);
        }
    }

    /// <summary>
    /// 一组监听, Dispose 时一起移除
    /// </summary>
    public class EventGroup : IDisposable
    {
        private readonly List<(Type type, Delegate listener)> _listeners = new List<(Type, Delegate)>();

        public void AddListener<T>(Action<T> listener)
        {
            // Within one group, the same type and delegate pair is added only once; delegate
            // equality compares method and target.
            if (listener == null || _listeners.Contains((typeof(T), listener))) return;
            _listeners.Add((typeof(T), listener));
            EventBus.Add(typeof(T), listener);
        }

        /// <summary>组件销毁时自动 Dispose</summary>
        public EventGroup AddTo(Component owner)
        {
            var keeper = owner.GetComponent<EventGroupKeeper>();
            // One keeper per GameObject holds every group attached to it.
            if (!keeper) keeper = owner.gameObject.AddComponent<EventGroupKeeper>();
            keeper.Keep(this);
            return this;
        }

        public void Dispose()
        {
            // After Dispose the group is empty and can take new listeners.
            foreach (var (type, listener) in _listeners)
                EventBus.Remove(type, listener);
            _listeners.Clear();
        }
    }

    /// <summary>随 GameObject 销毁释放 EventGroup</summary>
    public class EventGroupKeeper : MonoBehaviour
    {
        private readonly List<EventGroup> _groups = new List<EventGroup>();

        public void Keep(EventGroup group)
        {
            if (!_groups.Contains(group)) _groups.Add(group);
        }

        private void OnDestroy()
        {
            foreach (var group in _groups) group.Dispose();
            _groups.Clear();
        }
    }

    /// <summary>
    /// 类型化的全局消息: Send 立即分发, Post 下一帧分发
    /// </summary>
    public abstract class EventMessage<T> where T : EventMessage<T>, new()
    {
        private static T _instance;
        /// <summary>
        /// Send and Post without an argument reuse this single shared instance, so any fields set
        /// on it carry over between sends.
        /// </summary>
        protected static T instance => _instance ??= new T();

        public static void Send(T message = null)
        {
            EventBus.Send(message ?? instance);
        }

        public static void Post(T message = null)
        {
            var msg = message ?? instance;
            // The message is captured now and delivered during a Default-phase tick in a later
            // frame.
            UpdateEx.NextFrameRun(() => EventBus.Send(msg));
        }
    }

    /// <summary>
    /// 需要监听方回复结果的消息: Request 发给所有监听方, 全部 SetResult 后回调结果; 没有监听方时返回 false
    /// </summary>
    public abstract class AsyncResultMessage<T, TResult> where T : AsyncResultMessage<T, TResult>, new()
    {
        private Action<TResult> _callback;
        private int _pending;

        public static bool Request(Action<TResult> callback)
        {
            // The number of listeners is fixed when the request is made. Each listener is expected
            // to call SetResult on this message once.
            var count = EventBus.Count(typeof(T));
            if (count == 0) return false;
            var message = new T { _callback = callback, _pending = count };
            EventBus.Send(message);
            return true;
        }

        public void SetResult(TResult result)
        {
            // The callback fires on the call that brings _pending to zero, with that call's
            // result; earlier results are not kept. With three listeners, _pending goes 3→2→1→0
            // and the third reply is delivered. Later calls find _callback null and do nothing.
            if (--_pending > 0) return;
            var callback = _callback;
            _callback = null;
            callback?.Invoke(result);
        }
    }
}

namespace Builtin.Common
{
    /// <summary>
    /// 单例容器: 驱动 ISingleton 的 OnUpdate, 并登记远程调试命令
    /// </summary>
    public class SingletonContainer
    {
        private static SingletonContainer _instance;
        public static SingletonContainer instance => _instance ??= new SingletonContainer();

        private readonly List<ISingleton> _singletons = new List<ISingleton>();
        private readonly List<Type> _remoteInspectors = new List<Type>();

        internal void Register(object singleton)
        {
            if (singleton is ISingleton s)
            {
                _singletons.Add(s);
                // The driver is ensured before OnCreate, so OnUpdate starts on the next Update.
                UpdateEx.EnsureDriver();
                s.OnCreate(null);
            }
        }

        internal void Unregister(object singleton)
        {
            if (singleton is ISingleton s && _singletons.Remove(s))
                s.OnDestroy();
        }

        internal void Update()
        {
            // Count is read on every pass, so singletons registered during an update are updated
            // in the same frame. Each exception is logged and the loop continues.
            for (var i = 0; i < _singletons.Count; i++)
            {
                try
                {
                    _singletons[i].OnUpdate();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        /// <summary>登记带 [ProximaCommand] 方法的类型, 供远程调试台调用</summary>
        public void EnableRemoteInspector<T>()
        {
            if (!_remoteInspectors.Contains(typeof(T)))
                _remoteInspectors.Add(typeof(T));
        }
    }
}
