using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using CoreKit.Config;
using UniRx;
using UnityEngine;

namespace CoreKit.Agent
{
    /// <summary>A product the game sells, as the pay agents hand it to the channel.</summary>
    [Serializable]
    public class ProductItem
    {
        public string Sku;
        public string Name;
        public object Price;
        public string PriceDisplay;
        public int PccSkuCost;

        public override string ToString() => $"{{Sku:{Sku}, Name:{Name}, Price:{Price}}}";
    }

    [Serializable]
    public class ProductConfig
    {
        public List<ProductItem> unityItems = new List<ProductItem>();
    }

    public enum PayWindowState
    {
        None,
        In_Loading,
        Succeed,
        Failed
    }

    /// <summary>A delayed call on the main loop, cancellable.</summary>
    public class Timer
    {
        private IDisposable _subscription;

        public object Owner { get; private set; }

        public static Timer Delay(float milliseconds, Action<Timer> onDone, object owner, bool ignoreTimeScale = false)
        {
            var timer = new Timer { Owner = owner };
            var due = TimeSpan.FromMilliseconds(milliseconds);
            // ignoring time scale: a real-time timer brought back to the main thread
            var source = ignoreTimeScale
                ? Observable.Timer(due, Scheduler.MainThreadIgnoreTimeScale)
                : Observable.Timer(due, Scheduler.MainThread);
            timer._subscription = source.Subscribe(_ => onDone?.Invoke(timer));
            return timer;
        }

        public void Cancel() => _subscription?.Dispose();
    }

    /// <summary>Whether the game keeps its music playing while paused (ads then leave the audio listener alone).</summary>
    public static class Caches
    {
        public static bool IsSaveBgm;
    }

    /// <summary>Runs coroutines of plain objects on the hub.</summary>
    public static class LifeCoroutineStarter
    {
        public static Coroutine Start(IEnumerator routine) => AgentHub.Instance.StartCoroutine(routine);
    }

    /// <summary>Tracking events of the channel SDK (logged on this host).</summary>
    public static class SdkCommonEvent
    {
        public static void TrackLog(Dictionary<string, string> data)
        {
            Debug.Log("[SdkEvent] " + string.Join(", ", data));
        }
    }

    public static class TaskUtil
    {
        public static Task<T> GetTask<T>(T value) => Task.FromResult(value);
    }

    /// <summary>The app's pay info string a channel wants with a product.</summary>
    public static class GamePayInfo
    {
        public static string GetAppPayInfo(string extra) =>
            Newtonsoft.Json.JsonConvert.SerializeObject(new Dictionary<string, string>
            {
                ["app"] = Application.identifier,
                ["version"] = Application.version,
                ["extra"] = extra ?? string.Empty
            });
    }
}

namespace CoreKit
{
    using CoreKit.Agent;

    /// <summary>State and helpers the platform agents share.</summary>
    public static class AgentUtil
    {
        private static readonly HttpClient Http = new HttpClient();

        /// <summary>Ad placements of the distro's ad agent config.</summary>
        public static AdAgentConfig AdConfig = new AdAgentConfig { ads = new List<AdConfig>() };

        public static ProductConfig ProductConfig = new ProductConfig();

        /// <summary>The product being paid.</summary>
        public static ProductItem productItem = new ProductItem();

        public static string CurrencyUnit = string.Empty;
        public static string SecondExtra = string.Empty;
        public static string QRCodeImageUrl;
        public static string PayOrderInfo;
        public static PayWindowState payResultInMemory;
        public static string androidPurchaseActivityPropName = string.Empty;
        public static Dictionary<string, bool> needOrderCountDownInNetSwitch = new Dictionary<string, bool>();

        /// <summary>Asks the game whether unfinished store orders are to be patched (recorded); null when not asked.</summary>
        public static Func<bool> requestShouldRecordAction;

        public static string AndroidPackageName => Application.identifier;

        public static void TryCheckEnabledPatch(Action<bool> requestShouldRecord)
        {
            if (requestShouldRecordAction != null) requestShouldRecord(requestShouldRecordAction());
        }

        public static Task<string> RequestGetAPI(string url) => Http.GetStringAsync(url);

        public static Activity GetAndroidPurchaseActivity()
        {
            using var player = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            var activity = player.GetStatic<AndroidJavaObject>(androidPurchaseActivityPropName);
            return activity == null ? null : new Activity(activity);
        }

        /// <summary>The channel of a package name: its last segment before any version suffix.</summary>
        public static string MapPackageNameToChannel(string packageName)
        {
            if (string.IsNullOrEmpty(packageName)) return string.Empty;
            var parts = packageName.Split('.');
            for (var i = parts.Length - 1; i >= 0; i--)
            {
                if (!int.TryParse(parts[i], out _)) return parts[i];
            }

            return packageName;
        }

        /// <summary>The Android bridge package of an agent type.</summary>
        public static string MapAndroidTypeToPackageNameWithoutVersion(AndroidAgentType type) =>
            "com.braronia.sdk.agent." + type.ToString().ToLowerInvariant();
    }
}

namespace BraroNia.Common
{
    /// <summary>A result of the native store bridge: IsOk, an error code, and the payload (ErrorInfo).</summary>
    public interface IResult<T>
    {
        bool IsOk { get; }
        string ErrorCode { get; }
        T ErrorInfo { get; }
    }

    [Serializable]
    public class Result<T> : IResult<T>
    {
        public bool IsOk { get; set; }
        public string ErrorCode { get; set; }
        public T ErrorInfo { get; set; }
    }

    public static class Logger
    {
        public static void Log(string message) => Debug.Log(message);
    }
}
