/*
 * Provides the entry points the account code calls. It checks the current session and offers
 * native and third-party auth services that report the native SDK as unavailable. It also holds
 * Unity helpers for canvases, paged windows and one-shot button clicks. Localized text comes from
 * a JSON table in Resources, keyed first by language and then by key, and is loaded on first use.
 * The language is taken from PlayerPrefs, or from the system language when nothing is stored.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using BraroNia.Services.Accounts;
using BraroNia.Services.Accounts.Sdk;
using BraroNia.Services.Accounts.Utils;
using BraroNia.Services.Core;
using CoreKit.Config;
using Newtonsoft.Json;
using UniRx;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BraroNia.Services.Core
{
    /// <summary>
    /// 已启动的服务：核心与通行证的用户服务
    /// </summary>
    public class BraroNiaServices
    {
        /// <summary>
        /// One shared instance for the whole process.
        /// </summary>
        public static BraroNiaServices services { get; } = new BraroNiaServices();

        /// <summary>
        /// Null until AccountSdk.Instance exists.
        /// </summary>
        public BraroNiaServiceCore core => AccountSdk.Instance?.Core;

        public UserAuthorizationService UserAuthorizationService { get; } = new UserAuthorizationService();
    }

    public class UserAuthorizationService
    {
        /// <summary>
        /// 检查当前会话：已登录时给出当前账号状态，否则报错
        /// </summary>
        public IObservable<SdkState> InspectReactive()
        {
            // The session counts only when both the session and its token are present. The
            // observable is built synchronously, so a subscriber gets the state or the error as
            // soon as it subscribes.
            var state = AccountStateManager.Instance?.Current;
            if (state?.Session == null || string.IsNullOrEmpty(state.Session.Token))
            {
                return Observable.Throw<SdkState>(new InvalidOperationException("no signed-in session"));
            }
            return Observable.Return(state);
        }
    }
}

namespace BraroNia.Services.Accounts
{
    public class InspectResult
    {
        public UniversalSdkType Type;
        public bool Bound;
    }

    public enum InspectErrorKind
    {
        NotFound,
        NativeClientError,
        UnExpected
    }

    /// <summary>
    /// 原生(渠道/第三方) SDK 客户端：本机没有原生 SDK，全部报告不可用
    /// </summary>
    public static class BraroNiaNativeClient
    {
        public static NativeAuthService AuthService { get; } = new NativeAuthService();

        public static NativeThirdPartyAuthService ThirdPartyAuthService { get; } = new NativeThirdPartyAuthService();

        public class NativeAuthService
        {
            /// <summary>
            /// Failure arrives as an Err value through OnNext rather than OnError, so callers must
            /// Match on the result.
            /// </summary>
            public IObservable<IResult<InspectResult, Failure<InspectErrorKind>>> InspectReactive(UniversalSdkType type)
            {
                return Observable.Return(Result<InspectResult, Failure<InspectErrorKind>>.Err(
                    new Failure<InspectErrorKind>(InspectErrorKind.NativeClientError, null, false,
                        $"native sdk {type} not available")));
            }
        }

        public class NativeThirdPartyAuthService
        {
            /// <summary>
            /// Unlike the inspect call, this one fails through OnError with a
            /// NativeClientException.
            /// </summary>
            public IObservable<Unit> BindThirdPartyUserReactive(UniversalSdkType type, string extra)
            {
                return Observable.Throw<Unit>(new AccountSdk.NativeClientException
                {
                    ErrorCode = "unavailable",
                    Reason = $"native sdk {type} not available"
                });
            }
        }
    }

    /// <summary>
    /// Facebook 轻量登录(需要原生 Facebook SDK，本机不可用)
    /// </summary>
    public static class ReactiveFacebookAuthenticationLight
    {
        public static IObservable<FacebookSessionToken> LoginReactive()
        {
            return Observable.Throw<FacebookSessionToken>(new NotSupportedException("facebook sdk not available"));
        }
    }

    public static class AccountSdkUnityExtensions
    {
        public static bool IsAvailable(this FacebookSessionToken token)
        {
            // A token is usable only if it is non-empty and ExpiresAt is strictly later than the
            // current UTC time.
            return token != null && !string.IsNullOrEmpty(token.Token) && token.ExpiresAt > DateTimeOffset.UtcNow;
        }

        public static Canvas WithSortingOrderAndOverrideSorting(this Canvas canvas, int order)
        {
            // Returns the same canvas so the call can be chained.
            canvas.overrideSorting = true;
            canvas.sortingOrder = order;
            return canvas;
        }

        public static WindowInfo WindowInfo(this GameObject gameObject)
        {
            var info = gameObject.GetComponent<WindowInfo>();
            // Get-or-add, so repeated calls share a single component.
            return info != null ? info : gameObject.AddComponent<WindowInfo>();
        }

        /// <summary>
        /// 按钮的下一次点击
        /// </summary>
        public static IObservable<Unit> ClickOnceObservable(this GameObject gameObject)
        {
            // The Button is looked up once, when this method is called. The sequence emits once
            // and then completes on the first click after subscribing.
            var button = gameObject.GetComponent<Button>();
            return Observable.Create<Unit>(observer =>
            {
                // Declared before it is assigned so that the handler can remove itself by
                // reference.
                UnityAction onClick = null;
                onClick = () =>
                {
                    button.onClick.RemoveListener(onClick);
                    observer.OnNext(Unit.Default);
                    observer.OnCompleted();
                };
                button.onClick.AddListener(onClick);
                // Unsubscribing before a click also detaches the handler. Removing it again after
                // a click does nothing.
                return Disposable.Create(() => button.onClick.RemoveListener(onClick));
            });
        }
    }

    /// <summary>
    /// 分页窗口：窗口配置、当前页、上层窗口
    /// </summary>
    public class WindowInfo : MonoBehaviour
    {
        public WindowConf Conf { get; private set; }

        public int Page { get; private set; }

        /// <summary>
        /// A new wrapper around the Canvas is built on every access.
        /// </summary>
        public WindowComponents WindowComponents => new WindowComponents { Component = GetComponent<Canvas>() };

        public GameObject ParentWindow => transform.parent != null ? transform.parent.gameObject : null;

        public GameObject AccountLogin => GetComponent<UserWindow>()?.AccountLogin;

        public void Init(WindowConf conf)
        {
            Conf = conf;
        }

        /// <summary>
        /// Activates only the child at the page index. With three children, page 1 shows the second
        /// child and hides the others, and an out-of-range page hides them all.
        /// </summary>
        public void GotoPage(int page)
        {
            Page = page;
            for (var i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.SetActive(i == page);
            }
        }

        /// <summary>
        /// 向上找到带 T 组件的窗口(T 为 object 时就是本窗口)
        /// </summary>
        public WindowInfo UptoWindow<T>()
        {
            if (typeof(T) == typeof(object)) return this;
            var t = transform;
            // The search starts at this transform and climbs toward the root. It returns the
            // WindowInfo of the first match, adding one if needed, or null if no ancestor has T.
            while (t != null)
            {
                if (t.GetComponent(typeof(T)) != null) return t.gameObject.WindowInfo();
                t = t.parent;
            }
            return null;
        }
    }

    public class WindowComponents
    {
        public Component Component;
    }

    public class WindowConf
    {
        public string Name;
        public int PageCount;
    }

    public class UserWindow : MonoBehaviour
    {
        public GameObject AccountLogin;
    }

    internal static class Confs
    {
        public static readonly WindowConf LoginWindow = new WindowConf { Name = "LoginWindow", PageCount = 1 };
    }

    internal static class Prefabs
    {
        public static MessageViewPrefab MessageView { get; } = new MessageViewPrefab();
    }

    internal class MessageViewPrefab
    {
        public MessageViewHandle For(Transform root)
        {
            // A null root falls back to the account canvas.
            return new MessageViewHandle { Root = root != null ? root : AccountSdkController.ShowLoadingTransformParent };
        }
    }

    internal class MessageViewHandle
    {
        public Transform Root;

        public void SetMessage(string message)
        {
            CommonUiUtil.ShowMsg<object>(Root, message, 2);
        }
    }

    internal static class MapCenter
    {
        /// <summary>设备所在地区代码</summary>
        public static string AreaCode => RegionInfo.CurrentRegion.TwoLetterISORegionName;
    }

    internal static class SharedPreferences
    {
        public static string GetString(string key)
        {
            // Returns null when the key is absent.
            return PlayerPrefs.GetString(key, null);
        }
    }
}

namespace BraroNia.Services.Accounts.Localize
{
    /// <summary>
    /// SDK 网络文案：Resources/AccountSdkLocalization.json 中 {语言: {key: 文案}}，缺失时用默认文案
    /// </summary>
    public class Localization
    {
        public static Localization Instance { get; } = new Localization();

        Dictionary<string, Dictionary<string, string>> table;

        /// <summary>
        /// Loaded on first read. A missing or empty asset gives an empty table, so every lookup
        /// returns its default.
        /// </summary>
        Dictionary<string, Dictionary<string, string>> Table
        {
            get
            {
                if (table == null)
                {
                    var text = Resources.Load<TextAsset>("AccountSdkLocalization")?.text;
                    table = string.IsNullOrEmpty(text)
                        ? new Dictionary<string, Dictionary<string, string>>()
                        : JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(text);
                }
                return table;
            }
        }

        public string GetNetLocalization(string key, string defaultStr = "")
        {
            // Reads the language under the same key that SwitchLanguage writes.
            return GetNetLocalization(key, PlayerPrefs.GetString(AccountSdk.Localization.LANGUAGE, ""), defaultStr);
        }

        public string GetNetLocalization(string key, string language, string defaultStr)
        {
            // An empty language falls back to the system language. For example, with nothing
            // stored and a ChineseTraditional system, the table "zh-tw" is used, and a key missing
            // there returns defaultStr.
            if (string.IsNullOrEmpty(language)) language = LanguageCode(Application.systemLanguage);
            if (key != null && Table.TryGetValue(language, out var texts) && texts.TryGetValue(key, out var text))
                return text;
            return defaultStr;
        }

        public static string LanguageCode(SystemLanguage language)
        {
            // Chinese and ChineseSimplified share "zh-cn", and every other language maps to "en".
            switch (language)
            {
                case SystemLanguage.Chinese:
                case SystemLanguage.ChineseSimplified: return "zh-cn";
                case SystemLanguage.ChineseTraditional: return "zh-tw";
                default: return "en";
            }
        }
    }
}

namespace BraroNia.Services.Accounts
{
    public interface ILocalizationAccount
    {
    }

    /// <summary>旧版错误码(文案 key 为枚举名)</summary>
    public enum LegacyErrCode
    {
        Unknown,
        NetworkError,
        InvalidAccount,
        InvalidPassword
    }
}

namespace BraroNia.Services.UserAuthorization
{
}

namespace BraroNia.Services.UserSettingsService.Result
{
}

namespace BraroNia.Services.Core.Yaml
{
}

namespace BraroNia.Services.Core.Factory
{
}

namespace BraroNia.Services.Core.ConfigLoader
{
}

namespace BraroNia.Services.Types
{
}

namespace BraroNia.Services.Grpc.Core
{
}
