/*
 * Holds the account state and its persistence. AccountAnalysis.GetAccountState restores the last
 * User and Session from PlayerPrefs JSON into a new AccountStateManager and makes it the shared
 * Instance. SaveAccountState and ClearAccountState write or remove that JSON. NotifyLoginResult
 * turns login results into account events and tracks user switches. Login repeats the SDK login
 * with the cached login type, and User reads the server status out of the login details kept on
 * its session state. Members that go through AccountStateManager.Instance need it set first, which
 * GetAccountState does.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BraroNia.Services.Accounts.Utils;
using BraroNia.Services.Core;
using BraroNia.Services.UserAuthService;
using CoreKit.Config;
using Newtonsoft.Json;
using UniRx;
using UnityEngine;

namespace BraroNia.Services.Accounts.Sdk
{
    public partial class SdkState
    {
        /// <summary>登录进度(80 网络可用, 90 登录方式可用, 100 完成)</summary>
        public int Progress;

        public int InternalRate;

        public SdkState()
        {
        }

        public SdkState(int progress)
        {
            Progress = progress;
        }

        public SdkState(int progress, int internalRate)
        {
            Progress = progress;
            InternalRate = internalRate;
        }
    }

    public partial class Session
    {
        public UniversalSdkType SdkType
        {
            // Alias over the generated LoginBy; reading or writing it reads or changes the same
            // value.
            get => LoginBy;
            set => LoginBy = value;
        }

        public FacebookSession FacebookSession;
    }

    public class FacebookSession
    {
        public FacebookSessionToken SessionToken;
    }

    public class FacebookSessionToken
    {
        public string Token;
        public DateTimeOffset ExpiresAt;
    }

    public partial class User
    {
        public UserSessionState State;

        public bool IsNewPlayer;

        public bool IsFirstCreatePhoneNumber;

        public string RealName;

        /// <summary>
        /// 登录返回里的服务器状态：status 非 0(关服/版本废弃/无客户端/拒绝访问)为失败
        /// </summary>
        public IObservable<object> ReactiveGetInternalRateReply()
        {
            var reply = new InternalRateReply();
            var details = State?.Details;
            if (details != null)
            {
                // int.Parse throws on a non-numeric value, and that exception is raised when this
                // method is called, not delivered through the returned observable.
                if (details.TryGetValue("internal-rate", out var rate)) reply.Internal_rate = int.Parse(rate);
                // A missing setting-status leaves Status at 0.
                if (details.TryGetValue("setting-status", out var status)) reply.Status = int.Parse(status);
            }

            // The result is boxed as object: a Success when Status equals SettingStatus.Ok,
            // otherwise a Failure carrying the whole reply; the observable emits it once and
            // completes.
            object result = reply.Status == (int)SettingStatus.Ok
                ? new Success<InternalRateReply>(reply)
                : new Failure<InternalRateReply> { Error = reply };
            return Observable.Return(result);
        }
    }

    public class UserSessionState
    {
        public string SessionToken;
        public Dictionary<string, string> Details;
    }

    public class AccountSuccessResult
    {
        public SdkState State;
        public bool IsRenew;
    }

    public class AccountFailResult
    {
        public ErrorScopeType ErrorScopeType;
        public string Account;
        public AccountSdk.LoginErrorCode Code;
        public string Message;
    }

    public enum ErrorScopeType
    {
        Network,
        Account,
        Server
    }

    /// <summary>
    /// 当前账号状态：会话、用户资料、登录缓存
    /// </summary>
    public class AccountStateManager
    {
        /// <summary>
        /// Replaced each time AccountAnalysis.GetAccountState runs.
        /// </summary>
        public static AccountStateManager Instance { get; internal set; }

        public SdkEvents Events { get; } = new SdkEvents();

        public SdkState Current { get; set; } = new SdkState();

        /// <summary>
        /// Same object as Current, not a copy.
        /// </summary>
        public SdkState State => Current;

        public UserProfile Profile { get; set; }

        public AccountCore Core { get; } = new AccountCore();

        public Transform TitleTran { get; set; }

        /// <summary>上次登录成功的用户(尚未登录时为 0)</summary>
        internal long LastUserId;

        /// <summary>
        /// 以上次的登录方式续登，失败时抛出 LoginFailError
        /// </summary>
        public IObservable<SdkState> Login()
        {
            // Reuses the cached session's login type, and falls back to Guest when there is no
            // cache, the JSON is unreadable or it has no session.
            var type = Cache.GetSdkStateCache(Core.Cache)?.Session?.LoginBy ?? UniversalSdkType.Guest;
            // AutoRenew lets the login reuse the cached token when its type matches; an Err result
            // becomes a thrown LoginFailError inside Select, so callers receive it as OnError
            // rather than as a value.
            return AccountSdk.Instance.Login(new AccountSdk.LoginOptions { Type = type, AutoRenew = true, DisableLoadingScreen = true })
                .Select(r => r.Match(ok => ok, err => throw new CoreKit.Agent.LoginFailError($"login failed: {err.Message}")));
        }
    }

    public class AccountCore
    {
        /// <summary>缓存的会话(SdkStateCache 的 json)</summary>
        public string Cache;
    }

    public enum LoginMethod
    {
        NA,
        Password,
        Credential
    }

    /// <summary>
    /// 账号状态的读写与账号事件
    /// </summary>
    public static class AccountAnalysis
    {
        /// <summary>
        /// These are the PlayerPrefs keys for the serialized SdkStateCache, the JSON list of
        /// remembered account names and the cloud-save tag.
        /// </summary>
        const string StateKey = "BraroNia.Accounts.SdkStateCache";
        const string AccountsKey = "BraroNia.Accounts.UsedAccounts";
        internal const string CloudSaveTagKey = "BraroNia.Accounts.CloudSaveTag";

        public static AccountStateManager GetAccountState()
        {
            // A new manager is created on every call and replaces Instance, so an earlier manager
            // and its Events stop being the shared ones.
            var manager = new AccountStateManager();
            manager.Core.Cache = PlayerPrefs.GetString(StateKey, null);
            var cache = Cache.GetSdkStateCache(manager.Core.Cache);
            if (cache != null)
            {
                // Only User and Session are restored, and the status is set to LoggedOut; with no
                // cache or an unreadable one, Current stays a default SdkState.
                manager.Current = new SdkState { User = cache.User, Session = cache.Session, Status = LoginStatus.LoggedOut };
            }
            AccountStateManager.Instance = manager;
            return manager;
        }

        public static IObservable<Unit> SaveAccountState(AccountStateManager manager)
        {
            // Deferred, so nothing is written until the observable is subscribed, and each
            // subscription serializes and saves the current User and Session again.
            return Observable.Defer(() =>
            {
                var json = JsonConvert.SerializeObject(new SdkStateCache
                {
                    User = manager.Current.User,
                    Session = manager.Current.Session
                });
                manager.Core.Cache = json;
                PlayerPrefs.SetString(StateKey, json);
                PlayerPrefs.Save();
                return Observable.Return(Unit.Default);
            });
        }

        internal static void ClearAccountState(AccountStateManager manager)
        {
            manager.Core.Cache = null;
            PlayerPrefs.DeleteKey(StateKey);
            PlayerPrefs.Save();
        }

        public static Session MapSessionFromLoginReply(LoginReply reply)
        {
            return Session.From(reply.Session);
        }

        public static void NotifyOnAccountSwitch(LoginMethod method)
        {
            Debug.Log($"[AccountSdk] account switch by {method}");
        }

        public static void OnSdkLogoutHandler(object reason)
        {
            // A null reason is passed to the logout event as true, and any other reason as false.
            AccountStateManager.Instance.Events.OnLogoutAction(reason == null);
        }

        /// <summary>
        /// 广播登录结果(登录/续登/账号切换)
        /// </summary>
        internal static void NotifyLoginResult(UniversalSdkType type, bool renew,
            IResult<SdkState, Failure<AccountSdk.LoginErrorCode>> result)
        {
            var events = AccountStateManager.Instance.Events;
            // Errors are scoped as Account for InvalidAccountOrPassword, Network for
            // NetworkUnavailable and Server for every other code; Account is the most recently
            // remembered name, or null when none is stored.
            var accountResult = result.Match(
                ok => Result<AccountSuccessResult, Failure<AccountFailResult>>.Ok(new AccountSuccessResult { State = ok, IsRenew = renew }),
                err => Result<AccountSuccessResult, Failure<AccountFailResult>>.Err(new Failure<AccountFailResult>(
                    new AccountFailResult
                    {
                        Code = err.Type,
                        Message = err.Message,
                        Account = GetRememberedAccounts().LastOrDefault(),
                        ErrorScopeType = err.Type == AccountSdk.LoginErrorCode.InvalidAccountOrPassword
                            ? ErrorScopeType.Account
                            : err.Type == AccountSdk.LoginErrorCode.NetworkUnavailable ? ErrorScopeType.Network : ErrorScopeType.Server
                    }, err.Exception, false, err.Message)));
            // A renewal fires the renew event first and then the ordinary login event, so login
            // listeners also hear about renewals.
            if (renew)
            {
                events.OnRenewResultAction(accountResult);
            }
            events.OnLoginResultAction(accountResult);
            var previousUserId = AccountStateManager.Instance.LastUserId;
            // On success LastUserId is updated inside the condition, becoming 0 when User is null,
            // and OnAccountChanged fires only when the id changed from a non-zero one. For
            // example, 0 to 42 fires nothing, 42 to 57 fires it, and a failure leaves LastUserId
            // as it was.
            if (result.IsOk() && (AccountStateManager.Instance.LastUserId = result.Unwrap().User?.Id ?? 0) != previousUserId && previousUserId != 0)
            {
                events.OnAccountChanged(result);
            }
        }

        internal static void RememberAccount(string account)
        {
            // Removing before adding keeps each name once and moves a reused one to the end, so
            // the list runs from oldest to most recent use.
            var list = GetRememberedAccounts();
            list.Remove(account);
            list.Add(account);
            PlayerPrefs.SetString(AccountsKey, JsonConvert.SerializeObject(list));
        }

        internal static List<string> GetRememberedAccounts()
        {
            var json = PlayerPrefs.GetString(AccountsKey, null);
            // An absent or empty value gives a new empty list.
            return string.IsNullOrEmpty(json) ? new List<string>() : JsonConvert.DeserializeObject<List<string>>(json);
        }
    }
}

namespace BraroNia.Services.Accounts.Utils
{
    using BraroNia.Services.Accounts.Sdk;

    public static class Cache
    {
        public static SdkStateCache GetSdkStateCache(string cache)
        {
            // Returns null both for empty input and for JSON that fails to parse, so callers treat
            // a corrupt cache like no cache.
            if (string.IsNullOrEmpty(cache)) return null;
            try
            {
                return JsonConvert.DeserializeObject<SdkStateCache>(cache);
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}
