using System;
using System.Collections.Generic;
using System.Threading;
using UniRx;

namespace BraroNia.Services.Core
{
    /// <summary>What the feature services (mail, payment) take from the rest of the SDK.</summary>
    public static class Dependency
    {
        /// <summary>Base URL of the service API, the same setting as the gateway (ServiceSettings.ServerUrl).</summary>
        public static string ServiceAPIUrl => ServiceSettings.ServerUrl;

        /// <summary>Id of the signed-in user, set by the accounts integration on sign-in (0 when signed out).</summary>
        public static long CurrentUserId { get; set; }

        public static long GetCurrentUserId() => CurrentUserId;
    }

    public static class TimestampExtensions
    {
        /// <summary>Unix time in seconds, as the payment service's order times are.</summary>
        public static long ToTimestamp(this DateTimeOffset time) => time.ToUnixTimeSeconds();
    }

    /// <summary>The SDK's loading widget. There is no widget on this host: showing it gives a handle that hides it.</summary>
    public class WidgetDependency
    {
        public static WidgetDependency Instance { get; } = new WidgetDependency();

        public int LoadingCount { get; private set; }

        public IDisposable ShowEmptyLoading()
        {
            LoadingCount++;
            return Disposable.Create(() => LoadingCount--);
        }
    }
}

namespace BraroNia.Services.Accounts.Events
{
    /// <summary>An SDK-wide event: listeners are called with each dispatched value.</summary>
    public class GlobalEvent<T>
    {
        public event Action<T> Listeners;

        public void Dispatch(T value) => Listeners?.Invoke(value);
    }

    public static class GlobalEvents
    {
        public static readonly GlobalEvent<object> OnMaiClaimTopicEvent = new GlobalEvent<object>();

        public static readonly GlobalEvent<BraroNia.Services.Core.IResult<List<BraroNia.MailService.V1.ClaimedPlatformGameItems>,
            BraroNia.Services.Accounts.Features.GetNotifyAttachmentsError>> OnNotificationAttachmentsPollingEvent =
            new GlobalEvent<BraroNia.Services.Core.IResult<List<BraroNia.MailService.V1.ClaimedPlatformGameItems>,
                BraroNia.Services.Accounts.Features.GetNotifyAttachmentsError>>();

        public static readonly GlobalEvent<BraroNia.Services.Accounts.Features.GetNotifyAttachmentsError> OnMailPollingErrorEvent =
            new GlobalEvent<BraroNia.Services.Accounts.Features.GetNotifyAttachmentsError>();
    }
}

namespace CoreKit.GStorage
{
    /// <summary>A named value in the game's local storage (PlayerPrefs).</summary>
    public class IDKey
    {
        /// <summary>Whether the SDK's own login page is in use.</summary>
        public static readonly IDKey NLOGINPAGE = new IDKey("NLOGINPAGE");

        public readonly string Name;

        public IDKey(string name)
        {
            Name = name;
        }

        public T Get<T>()
        {
            var text = UnityEngine.PlayerPrefs.GetString(Name, string.Empty);
            if (string.IsNullOrEmpty(text)) return default;
            try
            {
                return (T)Convert.ChangeType(text, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return default;
            }
        }
    }
}

namespace CoreKit.Utils
{
    /// <summary>Logging helpers of the SDK (imported by alias; the services log through UnityEngine.Debug).</summary>
    public static class LogUtils
    {
    }

    /// <summary>Local storage helpers of the SDK (imported by alias).</summary>
    public static class LocalStorageUtils
    {
    }
}

namespace CoreKit.Utils.CommonUtils
{
    /// <summary>
    /// Leaky bucket: work pushed in leaves at most <c>capacity</c> items per <c>intervalMs</c>, released by Tick().
    /// </summary>
    public class LeakyBucketThrottle
    {
        private readonly int _capacity;
        private readonly int _intervalMs;
        private readonly Queue<Action> _queue = new Queue<Action>();
        private readonly object _lock = new object();
        private DateTime _windowStart = DateTime.MinValue;
        private int _leftInWindow;

        public LeakyBucketThrottle(int capacity, int intervalMs)
        {
            _capacity = Math.Max(1, capacity);
            _intervalMs = intervalMs;
        }

        /// <summary>Queue the observable made by <paramref name="factory"/>; it is subscribed when the bucket lets it out.</summary>
        public IObservable<T> PushForceObservable<T>(Func<IObservable<T>> factory)
        {
            return Observable.Create<T>(observer =>
            {
                IDisposable inner = null;
                var cancelled = false;
                lock (_lock)
                {
                    _queue.Enqueue(() =>
                    {
                        var subscription = factory().Subscribe(observer);
                        lock (_lock)
                        {
                            if (cancelled) subscription.Dispose();
                            else inner = subscription;
                        }
                    });
                }

                return Disposable.Create(() =>
                {
                    lock (_lock)
                    {
                        cancelled = true;
                        inner?.Dispose();
                    }
                });
            });
        }

        public void Tick()
        {
            Action next = null;
            lock (_lock)
            {
                var now = DateTime.UtcNow;
                if ((now - _windowStart).TotalMilliseconds >= _intervalMs)
                {
                    _windowStart = now;
                    _leftInWindow = _capacity;
                }

                if (_leftInWindow > 0 && _queue.Count > 0)
                {
                    _leftInWindow--;
                    next = _queue.Dequeue();
                }
            }

            next?.Invoke();
        }
    }
}

namespace CoreKit.Addressable
{
}

namespace CoreKit.Projects
{
}
