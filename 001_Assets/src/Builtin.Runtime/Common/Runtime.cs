/*
 * Collects small runtime services. These are a tagged logger over the Unity log and a registry of
 * overlay canvases by layer. There is also a synchronous file loader, Unix timestamp helpers and a
 * poller that repeatedly corrects the stored server time on unscaled delays. Loom drains a locked
 * queue of actions on the main thread from its per-frame OnUpdate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Builtin.Common.Framework;
using UnityEngine;

namespace Builtin.Log
{
    /// <summary>
    /// 带标签的日志, 输出到 Unity 日志. enable 为 false 时不输出.
    /// </summary>
    public static class Debugger
    {
        /// <summary>
        /// For example, message "hi" with tag "W" becomes "[W] hi".
        /// </summary>
        private static string Format(object message, string tag) => $"[{tag}] {message}";

        public static void Info(object message, string tag = "I", bool enable = true)
        {
            if (enable) Debug.Log(Format(message, tag));
        }

        public static void Warning(object message, string tag = "W", bool enable = true)
        {
            if (enable) Debug.LogWarning(Format(message, tag));
        }

        public static void Error(object message, string tag = "E", bool enable = true)
        {
            if (!enable) return;
            // Exceptions go through LogException to keep their stack trace, and the tag is not
            // shown.
            if (message is Exception e) Debug.LogException(e);
            else Debug.LogError(Format(message, tag));
        }
    }
}

namespace Builtin.Log
{
    public static class DebuggerExtensions
    {
        /// <summary>把异常写入错误日志</summary>
        public static void Error(this Exception e, string tag = "E", bool enable = true)
        {
            Debugger.Error(e, tag, enable);
        }
    }
}

namespace Builtin.Common.UI
{
    /// <summary>
    /// 全局常驻画布, 按层级区分. 场景里带此组件的 Canvas 会登记自己; 没有时 Get 创建一个.
    /// </summary>
    [RequireComponent(typeof(Canvas))]
    public class SingletonCanvas : MonoBehaviour
    {
        public enum CanvasType
        {
            CanvasPopup = 0,
            CanvasDialog = 1,
            Top = 2,
            Overlay = 3,
        }

        public CanvasType canvasType;

        private static readonly Dictionary<CanvasType, Canvas> Canvases = new Dictionary<CanvasType, Canvas>();

        private void Awake()
        {
            // When two canvases share a type, the last to wake replaces the earlier one.
            Canvases[canvasType] = GetComponent<Canvas>();
        }

        public static Canvas Get(CanvasType type)
        {
            // Unity's bool check also catches a destroyed canvas, in which case a new one is
            // built.
            if (Canvases.TryGetValue(type, out var canvas) && canvas) return canvas;
            var go = new GameObject($"[{type}]", typeof(RectTransform));
            DontDestroyOnLoad(go);
            canvas = go.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // Each layer is 100 apart above 1000; Top (2) gets 1200 and Overlay (3) gets 1300.
            canvas.sortingOrder = 1000 + (int)type * 100;
            // Adding the component while the object is inactive delays its Awake until
            // SetActive(true), after canvasType is set, so it registers under the right type and
            // not the default CanvasPopup.
            go.SetActive(false);
            go.AddComponent<SingletonCanvas>().canvasType = type;
            go.SetActive(true);
            Canvases[type] = canvas;
            return canvas;
        }
    }
}

namespace Builtin.Runtime.Util
{
    public static class Loader
    {
        /// <summary>同步读取本地文件, 成功回调 onLoaded(bytes), 失败回调 onFailed</summary>
        public static void LoadFromPathSync(string path, Action<byte[]> onLoaded, Action onFailed = null)
        {
            byte[] bytes;
            // Any read error, such as a missing file or an IO failure, is logged as a warning and
            // reported through onFailed.
            try
            {
                bytes = File.ReadAllBytes(path);
            }
            catch (Exception e)
            {
                Debug.LogWarning($"LoadFromPathSync {path}: {e.Message}");
                onFailed?.Invoke();
                return;
            }

            // onLoaded runs outside the try, so its own exceptions reach the caller.
            onLoaded?.Invoke(bytes);
        }
    }
}

/// <summary>Unix 时间戳</summary>
public static class DateTimeUtil
{
    /// <summary>
    /// Local times keep their local offset; Utc and Unspecified times are both treated as UTC.
    /// </summary>
    private static DateTimeOffset ToOffset(DateTime time) =>
        time.Kind == DateTimeKind.Local
            ? new DateTimeOffset(time)
            : new DateTimeOffset(DateTime.SpecifyKind(time, DateTimeKind.Utc));

    /// <summary>
    /// Seconds are truncated to int; the millisecond version keeps a long.
    /// </summary>
    public static int GetUnixStamp(DateTime time) => (int)ToOffset(time).ToUnixTimeSeconds();

    public static long GetUnixStampMS(DateTime time) => ToOffset(time).ToUnixTimeMilliseconds();
}

/// <summary>
/// 定时向服务器同步时间 (写入 NtpEx)
/// </summary>
public class ServerTimePoller
{
    private static ServerTimePoller _instance;
    public static ServerTimePoller Instance => _instance ??= new ServerTimePoller();

    /// <summary>
    /// Static, so it can be set before or after Initialize; each poll checks it again.
    /// </summary>
    private static Func<IObservable<DateTimeOffset>> _syncFunc;

    private bool _isDebug;
    private float _syncInterval;
    private float _tolerance;
    private bool _running;

    public static void SetAutoSyncServerTimeFunc(Func<IObservable<DateTimeOffset>> syncFunc)
    {
        _syncFunc = syncFunc;
    }

    /// <summary>以 initialTime 为当前服务器时间, 每 syncInterval 秒同步一次; 偏差超过 tolerance 秒才改写</summary>
    public void Initialize(bool isDebug, DateTimeOffset initialTime, float syncInterval, float tolerance)
    {
        _isDebug = isDebug;
        _syncInterval = syncInterval;
        _tolerance = tolerance;
        NtpEx.SetNetworkUtcTime(initialTime);
        // A repeated Initialize updates the settings and time without starting a second polling
        // loop.
        if (_running) return;
        _running = true;
        Schedule();
    }

    private void Schedule()
    {
        // Unscaled time keeps polling while Time.timeScale is zero.
        UpdateEx.DelayRun(_syncInterval, Poll, UpdateEx.UpdateType.Default, UpdateEx.TimeType.Unscaled);
    }

    private void Poll()
    {
        // With no sync function set, the poller just waits another interval.
        if (_syncFunc == null)
        {
            Schedule();
            return;
        }

        // The next poll is scheduled only from the value or error callback, so polls do not
        // overlap while a request is pending.
        _syncFunc().Subscribe(time =>
        {
            // For example, a local time of 100.0 s against a server time of 102.5 s gives a drift
            // of 2.5; with a tolerance of 2 the time is overwritten, and with a tolerance of 3 it
            // is not.
            var drift = Math.Abs((NtpEx.UtcNow - time.UtcDateTime).TotalSeconds);
            if (drift > _tolerance) NtpEx.SetNetworkUtcTime(time);
            if (_isDebug) Debug.Log($"[ServerTimePoller] server {time:O} drift {drift:F1}s");
            Schedule();
        }, e =>
        {
            Debug.LogWarning($"[ServerTimePoller] {e.Message}");
            Schedule();
        });
    }
}

/// <summary>把其他线程的回调转到主线程 (每帧 OnUpdate 执行)</summary>
public class Loom : ISingleton
{
    /// <summary>
    /// Locked on every access because QueueOnMainThread may be called from worker threads.
    /// </summary>
    private static readonly Queue<Action> Actions = new Queue<Action>();

    [RuntimeInitializeOnLoadMethod]
    private static void CreateOnMainThread()
    {
        // This runs on the main thread at startup, so the singleton registers and the driver
        // GameObject is created there, not on a worker thread.
        var _ = SingletonClass<Loom>.instance;
    }

    public static void QueueOnMainThread(Action action)
    {
        var _ = SingletonClass<Loom>.instance;
        lock (Actions) Actions.Enqueue(action);
    }

    public void OnCreate(object createParam)
    {
    }

    public void OnUpdate()
    {
        while (true)
        {
            Action action;
            lock (Actions)
            {
                // Each action runs outside the lock, so an action may queue more work without
                // blocking. Work it adds is run in the same frame before the loop ends.
                if (Actions.Count == 0) return;
                action = Actions.Dequeue();
            }

            action?.Invoke();
        }
    }

    public void OnDestroy()
    {
    }
}
