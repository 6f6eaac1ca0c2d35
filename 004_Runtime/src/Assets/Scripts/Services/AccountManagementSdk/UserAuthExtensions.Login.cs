/*
 * Builds the account state from login replies and answers small platform queries. A login reply
 * becomes a User and a Session, stored as AccountStateManager.Instance.Current. A setting-status
 * reply becomes a login failure, and Then chains observable steps so a later step runs only after
 * an OK result. The static helpers read the shared AccountSdk.Instance and
 * AccountStateManager.Instance on each call, so they reflect whatever was bootstrapped last. A
 * flag in the login details can wipe the cached session, and bans are reported through a
 * replaceable dependency.
 */
namespace BraroNia.Services.Accounts
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Core;
    using CoreKit.Config;
    using Sdk;
    using UniRx;
    using UserAuthService;
    using static AccountSdk;

    public static partial class UserAuthExtensions
    {
        /// <summary>
        /// 由登录返回建立用户与会话，写入当前账号状态
        /// </summary>
        static User CreateUserFromLoginReply(UniversalSdkType type, LoginReply reply)
        {
            // A full User is built only when the reply carries both UserProfile and Player;
            // otherwise the user has just the Id from reply.User, and its other fields keep their
            // defaults.
            var user = reply.UserProfile != null && reply.Player != null ? User.From(reply) : new User { Id = reply.User.UserId };
            user.IsNewPlayer = reply.IsNewPlayer;
            user.IsFirstCreatePhoneNumber = reply.IsFirstCreatePhoneNumber;
            // SessionToken is null when the reply has no Session; Details keeps the server
            // key/value map that is later read for the internal-rate, setting-status and blacklist
            // flags.
            user.State = new UserSessionState { SessionToken = reply.Session?.Token, Details = reply.Details };

            var session = AccountAnalysis.MapSessionFromLoginReply(reply);
            session.SdkType = type;
            var manager = AccountStateManager.Instance;
            // Current is replaced by a fresh SdkState, so Progress, InternalRate and anything else
            // on the previous state are reset rather than merged.
            manager.Current = new SdkState { User = user, Session = session, CurrentLoginType = type };
            manager.Profile = reply.UserProfile;
            return user;
        }

        internal static Core.Failure<LoginErrorCode> ToLoginFailure(this InternalRateReply reply)
        {
            // The status code is mapped to a LoginErrorCode with no exception attached, and the
            // message carries the raw status; for example, status 3 gives "setting status 3".
            return new Core.Failure<LoginErrorCode>(MapLoginReplyStatus(reply.Status), null, false,
                $"setting status {reply.Status}");
        }

        /// <summary>
        /// 上一步成功时继续下一步，失败时直接返回失败
        /// </summary>
        internal static IObservable<IResult<T, E>> Then<T, E>(this IObservable<IResult<T, E>> source,
            IObservable<IResult<T, E>> next)
        {
            // Each OK item switches to a new subscription of next, whose results take its place; a
            // failed item is re-emitted unchanged, so a failure ends the chain there.
            return source.SelectMany(r => r.IsOk() ? next : Observable.Return(r));
        }

        internal static IObservable<TRes> CatchApiException<TSrc, TRes, TErr>(this IObservable<TRes> source,
            Func<ApiException<TErr>, IObservable<TRes>> handler)
        {
            // Only ApiException<TErr> is routed to handler; any other exception passes through as
            // an error.
            return source.Catch((ApiException<TErr> e) => handler(e));
        }
    }

    public static class AccountSdkExtensions
    {
        public static string EncodeEmail(string account)
        {
            return account?.Trim().ToLowerInvariant();
        }
    }

    /// <summary>
    /// 封禁时的回调提供者
    /// </summary>
    public static class AccountSdkBinder
    {
        /// <summary>
        /// Can be replaced at any time; a ban goes to whichever provider is set when it is
        /// reported.
        /// </summary>
        public static IAccountSdkDependency DependencyProvider { get; set; } = new DefaultAccountSdkDependency();
    }

    public interface IAccountSdkDependency
    {
        void PlayerBanned(User user, string banInfo);
    }

    class DefaultAccountSdkDependency : IAccountSdkDependency
    {
        public void PlayerBanned(User user, string banInfo)
        {
            // The default shows banInfo as a message under the SDK's loading parent; the user
            // argument is not used.
            Utils.CommonUiUtil.ShowMsg<object>(AccountSdkController.ShowLoadingTransformParent, banInfo, 4);
        }
    }

    /// <summary>
    /// 全局黑名单：服务器要求清除的本地账号
    /// </summary>
    public static class UserGlobalBlacklist
    {
        public static void HandleGlobalBlacklists(Dictionary<string, string> details)
        {
            // Only the exact, case-sensitive value "true" triggers the clear; a null map or a
            // missing key does nothing.
            if (details != null && details.TryGetValue("blacklist-clear", out var clear) && clear == "true")
            {
                // Removes only the persisted session cache; the in-memory Current state is left as
                // it is.
                AccountAnalysis.ClearAccountState(AccountStateManager.Instance);
            }
        }
    }

    /// <summary>
    /// B站账号的本地绑定(本机无 B 站 SDK，没有本地绑定)
    /// </summary>
    public static class BilibiliTokens
    {
        public static void UnbindLocalIfBound()
        {
        }
    }

    /// <summary>
    /// 通行证网关地址：SDK 的 HttpClient 的地址
    /// </summary>
    public static class Network
    {
        /// <summary>
        /// Evaluated on every read: it is the SDK HTTP client's BaseAddress when the SDK, core,
        /// client and address all exist, otherwise the configured ServerUrl.
        /// </summary>
        public static string GatewayAddress =>
            AccountSdk.Instance?.Core?.HttpClient?.BaseAddress?.ToString() ?? ServiceSettings.ServerUrl;
    }
}

namespace BraroNia.Services.Core.Keychain
{
}

namespace BraroNia.Services.Core.Tools
{
}

namespace CoreKit.Platform
{
    using System.Collections.Generic;
    using System.Linq;
    using BraroNia.Services.Accounts;
    using CoreKit.Config;

    /// <summary>
    /// 请求上下文：设备与渠道信息
    /// </summary>
    public class RequestContext
    {
        static string deviceId;

        public string DeviceId { get; set; }
        public string DistroId { get; set; }

        public static void InvalidateDeviceId()
        {
            // Makes the next CurrentDeviceId read fetch the id from the SDK context again.
            deviceId = null;
        }

        /// <summary>
        /// Caches the first non-null UniqueId; while the SDK or its context is missing, the result
        /// is null and nothing is cached, so the next read tries again.
        /// </summary>
        internal static string CurrentDeviceId => deviceId ??= AccountSdk.Instance?.Core?.Context?.UniqueId;
    }

    /// <summary>
    /// 当前平台信息：可用的登录方式(设备游客，及渠道配置的授权方式；账密授权含手机/邮箱/账户名；没有配置时为无账号体系)
    /// </summary>
    public class CachedPlatformInfo
    {
        public static CachedPlatformInfo Current { get; } = new CachedPlatformInfo();

        public List<int> AvailableAccountTypes
        {
            get
            {
                // Built anew on each read, with Guest always first; NoAccount is added when no
                // grant types are configured, which includes a missing SDK or config.
                var types = new List<UniversalSdkType> { UniversalSdkType.Guest };
                var grants = AccountSdk.Instance?.Config?.GetAllGrantTypeKey() ?? new List<UniversalSdkType>();
                if (grants.Count == 0) types.Add(UniversalSdkType.NoAccount);
                foreach (var grant in grants)
                {
                    types.Add(grant);
                    if (grant == UniversalSdkType.PasswordAccount)
                        types.AddRange(new[] { UniversalSdkType.Phone, UniversalSdkType.Email, UniversalSdkType.AccountName });
                }
                return types.Select(x => (int)x).ToList();
            }
        }

        public RequestContext CreateRequestContext()
        {
            // The device id comes from the shared cached value, while DistroId is read fresh from
            // the SDK context and is null before bootstrap.
            return new RequestContext
            {
                DeviceId = RequestContext.CurrentDeviceId,
                DistroId = AccountSdk.Instance?.Core?.Context?.DistroId
            };
        }
    }

    /// <summary>
    /// 网络可达性
    /// </summary>
    public static class Reachability
    {
        public static bool CanGameNetWork()
        {
            // Reports only whether the device has any network available, not whether the game
            // server answers.
            return UnityEngine.Application.internetReachability != UnityEngine.NetworkReachability.NotReachable;
        }
    }
}
