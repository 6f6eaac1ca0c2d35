/*
 * Starts the account SDK and runs its logins. Bootstrap builds the AccountSdk, stores it as the
 * shared Instance and registers the static SdkEvents handlers. BooLogin is a coroutine that picks
 * a credential by login type and waits frame by frame for the native agent and the login request.
 * On success it updates StateManager and the core session, then reports one result to its observer
 * before broadcasting it through AccountAnalysis. The nested static classes are the facade the
 * account views call: Api turns login, logout and the passport routes into Task results, and Ui
 * handles hints, loading windows and view navigation. They read the static Instance, so they
 * expect Bootstrap to have run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BraroNia.Services.Accounts.Sdk;
using BraroNia.Services.Accounts.Sdk.UI;
using BraroNia.Services.Accounts.Utils;
using BraroNia.Services.Core;
using BraroNia.Services.UserAuthService;
using CoreKit.Config;
using UniRx;
using UnityEngine;

namespace BraroNia.Services.Accounts
{
    /// <summary>
    /// 账号 SDK 的启动、登录引擎与对 UI 的门面
    /// </summary>
    public partial class AccountSdk
    {
        internal static AccountSdk Instance { get; private set; }

        internal BraroNiaServiceCore Core { get; private set; }

        /// <summary>
        /// Registered as the legacy-accounts check, and always reports none.
        /// </summary>
        static bool NoLegacyAccounts() => false;

        /// <summary>
        /// Returns null until the SDK core and its context exist.
        /// </summary>
        static string LocalDeviceId() => Instance?.Core?.Context?.UniqueId;

        internal GameConfig Config { get; private set; }

        public static AccountSdk Bootstrap(AccountSdkConfig config)
        {
            var sdk = new AccountSdk(config.Core)
            {
                Core = config.Core,
                Config = config.Config
            };
            // Replaces any previously bootstrapped instance.
            Instance = sdk;
            if (sdk.StateManager.Current?.Session != null)
            {
                // A session already present in the state manager is copied onto the core as its
                // current session.
                config.Core.CurrentSession = sdk.StateManager.Current.Session;
            }
            // No accounts of the legacy system here; the device and the last password account name the local user.
            SdkEvents.OnGetLegencyAvailable -= NoLegacyAccounts;
            // Removing each handler before adding it means a repeated Bootstrap still leaves it
            // registered once.
            SdkEvents.OnGetLegencyAvailable += NoLegacyAccounts;
            SdkEvents.OnGetLocalDeviceId -= LocalDeviceId;
            SdkEvents.OnGetLocalDeviceId += LocalDeviceId;
            SdkEvents.OnGetLocalDataId -= Api.GetLastLoginAccount;
            SdkEvents.OnGetLocalDataId += Api.GetLastLoginAccount;
            // Signals initialization through a fresh SdkEvents instance; the handlers above are
            // static, so registering them does not depend on which instance is used.
            new SdkEvents().Initialized();
            return sdk;
        }

        /// <summary>
        /// 账密登录允许的账号类型：游戏指定的，否则渠道账密授权配置的，默认手机和邮箱
        /// </summary>
        internal static PasswordAuthAccountType PasswordAccountType =>
            AccountSdkConfigBuilder.Current.passwordAuthAccountType
            ?? Instance?.Config?.Distro?.GrantTypes?.OfType<PasswordAuthGrantType>().FirstOrDefault()?.AllowLogin
            ?? PasswordAuthAccountType.PhoneAndEmail;

        /// <summary>
        /// 账密登录的默认方式(只允许邮箱时为邮箱，否则手机)
        /// </summary>
        public static LoginType GetLoginType()
        {
            // Only an Email-only setting gives Email; PhoneAndEmail and every other value give
            // Phone.
            return PasswordAccountType == PasswordAuthAccountType.Email ? LoginType.Email : LoginType.Phone;
        }

        internal static bool IsPasswordType(UniversalSdkType type)
        {
            return type == UniversalSdkType.PasswordAccount || type == UniversalSdkType.Phone ||
                   type == UniversalSdkType.Email || type == UniversalSdkType.AccountName;
        }

        internal UserAuthClient CreateUserAuthClient()
        {
            // Creates a new client per call, sharing the core's HttpClient and the current gateway
            // address.
            return new UserAuthClient(Network.GatewayAddress, Core.HttpClient);
        }

        /// <summary>
        /// 登录协程：按类型选择凭据(缓存会话续登、游客设备号、渠道返回值)，登录成功后写入会话并广播结果
        /// </summary>
        internal IEnumerator BooLogin(IObserver<IResult<SdkState, Failure<LoginErrorCode>>> observer, LoginOptions options)
        {
            // A missing type means Guest, and a missing extra means an empty string.
            var type = options.Type ?? UniversalSdkType.Guest;
            var extra = options.Extra ?? "";
            var client = CreateUserAuthClient();
            IObservable<IResult<SdkState, Failure<LoginErrorCode>>> login;
            var cached = Cache.GetSdkStateCache(StateManager.Core.Cache);
            // Branch order matters: Guest and NoAccount always log in with the device id, even
            // when a cached session exists.
            if (type == UniversalSdkType.Guest || type == UniversalSdkType.NoAccount)
            {
                // 游客与无账号体系的渠道：设备即账号
                login = client.LoginByCredential(type, Core.Context.UniqueId);
            }
            else if (cached?.Session != null && cached.Session.LoginBy == type &&
                     (options.AutoRenew == true || string.IsNullOrEmpty(extra)))
            {
                // The cached token is reused only when the cached login type equals the requested
                // one and either AutoRenew is set or no extra was given; a password login with
                // typed credentials and no AutoRenew skips the cache.
                login = client.LoginByCredential(type, cached.Session.Token);
            }
            else if (IsPasswordType(type))
            {
                if (string.IsNullOrEmpty(extra))
                {
                    // A password login with no credentials only opens the login window and reports
                    // Cancelled, and no login result is broadcast for it.
                    AccountSdkController.ShowLoginWindow(Root);
                    observer.OnNext(Result<SdkState, Failure<LoginErrorCode>>.Err(
                        new Failure<LoginErrorCode>(LoginErrorCode.Cancelled, null, false, "login window opened")));
                    observer.OnCompleted();
                    yield break;
                }

                var args = extra.Split('\n');
                login = client.LoginByPassword(type, args[0], args.Length > 1 ? args[1] : "");
            }
            else
            {
                // 渠道(原生)登录：由账号代理拿到渠道凭据，再向通行证换取会话
                string credential = null;
                string failure = null;
                var callback = CoreKit.Agent.AgentHub.Instance.Callback;
                Action<string, CoreKit.Agent.SdkAgent> onLogin = (arg, _) => credential = arg;
                // The failure text prefers the error's message, then its code, then a fixed text.
                Action<CoreKit.Agent.SdkError, CoreKit.Agent.SdkAgent> onFail = (err, _) => failure = err?.message ?? err?.errorCode ?? "native login failed";
                callback.onLogin += onLogin;
                callback.onLoginFail += onFail;
                CoreKit.Agent.AgentHub.Instance.Account.callLogin(extra);
                // Polls once per frame, and the loop ends only when one of the two callbacks has
                // fired.
                while (credential == null && failure == null)
                {
                    yield return null;
                }
                // Both handlers are removed right away, so later native callbacks no longer write
                // into this coroutine's locals.
                callback.onLogin -= onLogin;
                callback.onLoginFail -= onFail;
                if (credential == null)
                {
                    var failedResult = Result<SdkState, Failure<LoginErrorCode>>.Err(
                        new Failure<LoginErrorCode>(LoginErrorCode.NativeClientError, null, false, failure));
                    observer.OnNext(failedResult);
                    observer.OnCompleted();
                    // Unlike the cancelled password case, a native failure is also broadcast as a
                    // login result.
                    AccountAnalysis.NotifyLoginResult(type, options.AutoRenew == true, failedResult);
                    yield break;
                }
                login = client.LoginByCredential(type, credential);
            }

            IResult<SdkState, Failure<LoginErrorCode>> result = null;
            Exception error = null;
            var done = false;
            // The last emitted value wins, and done is set by either OnError or OnCompleted.
            login.Subscribe(r => result = r, e =>
            {
                error = e;
                done = true;
            }, () => done = true);
            while (!done)
            {
                yield return null;
            }

            if (error != null)
            {
                // A thrown error becomes UnExpectError with the exception attached, and completing
                // without any value becomes Unknown.
                result = Result<SdkState, Failure<LoginErrorCode>>.Err(
                    new Failure<LoginErrorCode>(LoginErrorCode.UnExpectError, error, false, error.Message));
            }
            else if (result == null)
            {
                result = Result<SdkState, Failure<LoginErrorCode>>.Err(
                    new Failure<LoginErrorCode>(LoginErrorCode.Unknown, null, false, "no login reply"));
            }

            if (result.IsOk())
            {
                // On success the observer receives StateManager.Current, updated here, instead of
                // the SdkState carried in the login result.
                var state = StateManager.Current;
                state.Status = LoginStatus.LoggedIn;
                state.CurrentLoginType = type;
                state.UniqueId = Core.Context.UniqueId;
                Core.CurrentSession = state.Session;
                // The core token becomes an empty string when there is no session.
                Core.Context.Token = state.Session?.Token ?? string.Empty;
                AccountSdkController.HideView(nameof(AccountLoginView));
                AccountSdkController.ShowAccountUI(Root);
                result = Answer.Ok<SdkState, Failure<LoginErrorCode>>(state);
            }

            // The observer completes before the result is broadcast, so subscribers to this login
            // see it before the account event listeners do.
            observer.OnNext(result);
            observer.OnCompleted();
            AccountAnalysis.NotifyLoginResult(type, options.AutoRenew == true, result);
        }

        IObservable<IResult<SdkState, Failure<VerifyErrorKind>>> EmptyPhoneVerificationObservable(
            Action<IObserver<IResult<SdkState, Failure<VerifyErrorKind>>>> verification)
        {
            // Runs verification on every subscription, and the returned Disposable.Empty means
            // unsubscribing does not stop it.
            return UniRx.Observable.Create<IResult<SdkState, Failure<VerifyErrorKind>>>(observer =>
            {
                verification(observer);
                return Disposable.Empty;
            });
        }

        /// <summary>
        /// 手机号验证需要原生一键登录能力，本机不可用
        /// </summary>
        void ReactivePhoneVerification(IObserver<IResult<SdkState, Failure<VerifyErrorKind>>> observer)
        {
            // Always a single UnExpected failure followed by completion.
            observer.OnNext(Result<SdkState, Failure<VerifyErrorKind>>.Err(
                new Failure<VerifyErrorKind>(VerifyErrorKind.UnExpected, null, false, "phone verification not available")));
            observer.OnCompleted();
        }

        IEnumerator BraroNiaPhoneVerification(IObserver<IResult<SdkState, Failure<VerifyErrorKind>>> observer)
        {
            ReactivePhoneVerification(observer);
            yield break;
        }

        /// <summary>
        /// 账号界面调用的接口
        /// </summary>
        public static class Api
        {
            public static Task<IResult<SdkState, Failure<LoginErrorCode>>> LoginByPasswordRequest(AccountPasswordArgs args)
            {
                // The account is remembered before the login starts, so it is kept even if the
                // login fails.
                AccountAnalysis.RememberAccount(args.Account);
                // LoginType is cast to UniversalSdkType by its numeric value, and the account and
                // password are packed into Extra with a newline for BooLogin to split.
                return Instance.Login(new LoginOptions
                {
                    Type = (UniversalSdkType)args.Type,
                    Extra = args.Account + "\n" + args.Password,
                    DisableLoadingScreen = true
                }).ToTask();
            }

            public static Task<IResult<bool, Failure<LoginErrorCode>>> LogoutRequest()
            {
                // Always reports success; the outcome of Logout is not checked.
                AccountSdkController.Logout();
                return Task.FromResult(Answer.Ok<bool, Failure<LoginErrorCode>>(true));
            }

            // 通行证的验证码与账号修改(POST {网关}/route，错误为 {error, detail})：
            // auth/sms/send       {account, type, smsType, phoneCode, uniqueId, packageConfig} 发送短信/邮件验证码
            // auth/password/reset {account, type, password, code}                           用验证码重设密码
            // auth/email/change   {account, password, newAccount, code} (X-Token)             更换邮箱
            public static Task<IResult<bool, Failure<LoginErrorCode>>> ForgotPasswordRequest(AccountChangePasswordWithCodeArgs args)
            {
                // The account goes through EncodeEmail even when it is a phone number, where only
                // the trimming has an effect.
                return PassportRequest("auth/password/reset", new Dictionary<string, object>
                {
                    ["account"] = AccountSdkExtensions.EncodeEmail(args.Account), ["type"] = (int)args.Type,
                    ["password"] = args.Password, ["code"] = args.Code
                });
            }

            public static Task<IResult<bool, Failure<LoginErrorCode>>> SendSmsRequest(SendSmsArgs args)
            {
                // This overload sends the account unchanged and does not send Extra.
                return PassportRequest("auth/sms/send", new Dictionary<string, object>
                {
                    ["account"] = args.Account, ["type"] = (int)args.Type, ["smsType"] = args.SmsType.ToString(),
                    ["phoneCode"] = args.PhoneCode, ["uniqueId"] = args.UniqueId, ["packageConfig"] = args.PackageConfig
                });
            }

            public static Task<IResult<bool, Failure<LoginErrorCode>>> SendSmsRequest(SendChangeEmailCodeArgs args)
            {
                // Change-email codes go to the normalized new address, with the Email type and the
                // fixed SmsChangeEmail purpose.
                return PassportRequest("auth/sms/send", new Dictionary<string, object>
                {
                    ["account"] = AccountSdkExtensions.EncodeEmail(args.NewAccount), ["type"] = (int)UniversalSdkType.Email,
                    ["smsType"] = "SmsChangeEmail", ["uniqueId"] = args.UniqueId, ["packageConfig"] = args.PackageConfig
                });
            }

            public static Task<IResult<bool, Failure<LoginErrorCode>>> ChangeEmailRequest(ChangeEmailArgs args)
            {
                // ChangeEmailArgs.Type is not sent.
                return PassportRequest("auth/email/change", new Dictionary<string, object>
                {
                    ["account"] = AccountSdkExtensions.EncodeEmail(args.Account), ["password"] = args.Password,
                    ["newAccount"] = AccountSdkExtensions.EncodeEmail(args.NewAccount), ["code"] = args.Code
                });
            }

            // auth/bind {bindType, credential ("账号\n密码"), code} (X-Token)：把手机/邮箱绑定到当前账号
            public static async Task<IResult<bool, Failure<LoginErrorCode>>> BindRequest(UserAuthService.BindArgs args, string code)
            {
                var result = await PassportRequest("auth/bind", new Dictionary<string, object>
                {
                    ["bindType"] = args.BindType.ToString(), ["credential"] = args.Credential, ["code"] = code
                });
                if (result.IsOk())
                {
                    // On success the in-memory user is updated, setting Phone for a Phone bind and
                    // Email for every other bind type; nothing is written to the cache here.
                    var user = Instance.StateManager.Current.User;
                    var account = args.Credential.Split('\n')[0];
                    if (args.BindType == UniversalSdkType.Phone) user.Phone = account;
                    else user.Email = account;
                }
                return result;
            }

            // api/users/{id}/deletion (X-Token)：申请注销账号
            public static Task<IResult<bool, Failure<LoginErrorCode>>> LogOffRequest()
            {
                // The current user's id is read before the request is made, so a current User must
                // exist; the request has no body.
                return PassportRequest($"api/users/{Instance.StateManager.Current.User.Id}/deletion", null);
            }

            static async Task<IResult<bool, Failure<LoginErrorCode>>> PassportRequest(string route, object body)
            {
                try
                {
                    // Any post that does not throw counts as success, and no response value is
                    // used.
                    await JsonHttp.PostRawAsync(Instance.Core.HttpClient, Network.GatewayAddress, route, body, Passport.Error);
                    return Result<bool, Failure<LoginErrorCode>>.Ok(true);
                }
                catch (ApiException<ErrorResponse> e)
                {
                    // Passport errors map through ToLoginFailure and transport errors map to
                    // NetworkUnavailable; any other exception faults the returned Task.
                    return Result<bool, Failure<LoginErrorCode>>.Err(e.ToLoginFailure());
                }
                catch (System.Net.Http.HttpRequestException e)
                {
                    return Result<bool, Failure<LoginErrorCode>>.Err(
                        new Failure<LoginErrorCode>(LoginErrorCode.NetworkUnavailable, e, false, e.Message));
                }
            }

            public static IEnumerable<CachedAccount> GetCachedAvailableAccounts()
            {
                // Listed oldest first, because RememberAccount keeps the latest at the end.
                return AccountAnalysis.GetRememberedAccounts().Select(x => new CachedAccount { Account = x });
            }

            public static string GetLastLoginAccount()
            {
                // The most recently used account, or null when none is stored.
                return AccountAnalysis.GetRememberedAccounts().LastOrDefault();
            }

            public static bool RequireToRegister()
            {
                // True only when the rule exists and is explicitly false; a missing SDK, config or
                // rule gives false.
                return Instance?.Config?.Distro?.AdditionalRules?.ShouldLimitRegiste == false;
            }

            public static UniversalSdkType GetCurrentLoginType()
            {
                // Unknown when there is no session.
                return Instance.StateManager.Current.Session?.LoginBy ?? UniversalSdkType.Unknown;
            }

            public static string GetCurrentPlayerId()
            {
                // Null when there is no current user.
                return Instance.StateManager.Current.User?.PlayerId.ToString();
            }

            public static string GetCurrentUserChannelId()
            {
                return Instance.StateManager.Current.User?.Id.ToString();
            }
        }

        public class CachedAccount
        {
            public string Account;
        }

        /// <summary>
        /// 账号界面的提示与跳转
        /// </summary>
        public static class Ui
        {
            /// <summary>
            /// Keys of the loading windows currently shown, so each key is shown once and hidden
            /// only if it was shown.
            /// </summary>
            static readonly HashSet<AccountLoadingEnum> Loading = new HashSet<AccountLoadingEnum>();

            static Transform Parent => AccountSdkController.ShowLoadingTransformParent;

            public static void ShowErrorHint(AccountErrorEnum error, string message = null)
            {
                // An explicit message wins; otherwise the text is looked up under "account/" plus
                // the enum name, such as "account/WrongPassWord", falling back to the enum name.
                CommonUiUtil.ShowMsg<object>(Parent, message ?? Localization.GetNetLocalization("account/" + error, error.ToString()), 2);
            }

            public static void ShowLoadingHint(AccountLoadingEnum loading)
            {
                if (Loading.Add(loading))
                    CommonUiUtil.ShowLoadingWindow<object>(Parent, 15f, loading.ToString());
            }

            public static void HideLoadingHint(AccountLoadingEnum loading)
            {
                if (Loading.Remove(loading))
                    CommonUiUtil.HideLoadingWindow<object>(Parent);
            }

            public static void ShowResultHint(IResult<bool, string> result)
            {
                // Shows nothing on success or when a failure has no message.
                if (!result.IsOk() && !string.IsNullOrEmpty(result.Error))
                    CommonUiUtil.ShowMsg<object>(Parent, result.Error, 2);
            }

            public static void ShowFailResultHint<E>(Failure<E> failure)
            {
                if (failure != null)
                    CommonUiUtil.ShowMsg<object>(Parent, failure.Message, 2);
            }

            public static void HideUiByName(AccountViewName name)
            {
                AccountSdkController.HideView(name.ToString());
            }

            public static void GotoLoginView() => AccountSdkController.ShowLoginWindow(Instance.Root);

            public static void GoToLoginView() => GotoLoginView();

            /// <summary>从登录界面打开时(无参数)：验证码发往玩家在界面里输入的账号</summary>
            static readonly AccountChangePasswordOptions TypedAccount = new AccountChangePasswordOptions();

            /// <summary>
            /// Keeps TypedAccount in step with the account field, deriving the account type and
            /// phone code from the typed text.
            /// </summary>
            static void OnAccountTyped(string account)
            {
                TypedAccount.Account = account;
                TypedAccount.AccountType = (UniversalSdkType)AccountHelper.GetAccountType(account);
                TypedAccount.PhoneCode = AccountHelper.GetPhoneNumberCode(account);
            }

            public static void GoToChangePasswordView(AccountChangePasswordOptions options = null)
            {
                // Without options, the shared TypedAccount is reset from an empty account before
                // the view receives it.
                if (options == null) OnAccountTyped("");
                var view = (AccountChangePasswordView)AccountSdkController.ShowView(AccountViewName.ChangePasswordView.ToString(), options ?? TypedAccount);
                // The listener is always removed first so that reopening never stacks it, and it
                // is added again only when the view tracks the typed account.
                view.AccountInputField.onValueChanged.RemoveListener(OnAccountTyped);
                if (options == null) view.AccountInputField.onValueChanged.AddListener(OnAccountTyped);
            }

            public static void GoToChangeEmailView()
            {
                AccountSdkController.ShowView(AccountViewName.ChangeEmailView.ToString());
            }

            public static void GoToChangePhoneView()
            {
                Instance.BindPhone();
            }

            public static void GoToPrivacyView()
            {
                new SdkEvents().ShowPrivacyPolicy();
            }

            public static void ClearViews()
            {
                // Pops views until PopView returns null.
                while (Utils.UI.ViewManager.PopView() != null)
                {
                }
            }
        }

        public static class Display
        {
            public static void GoToRegisterView()
            {
                AccountSdkController.ShowView("RegisterView");
            }

            /// <summary>验证码发送时间(按界面)，用于重发倒计时</summary>
            internal static readonly Dictionary<AccountViewName, float> CountDownStart = new Dictionary<AccountViewName, float>();

            public static void GoToCountDownTime(DisplayOptions options)
            {
                // Records the send time per view, overwriting any earlier one; the time is
                // Time.realtimeSinceStartup.
                CountDownStart[options.Name] = Time.realtimeSinceStartup;
            }
        }

        public static class Event
        {
            /// <summary>
            /// Calls go through this one SdkEvents instance, not through the state manager's
            /// Events.
            /// </summary>
            static readonly SdkEvents events = new SdkEvents();

            public static bool GetLegencyAvailable() => events.GetLegencyAvailable();

            public static string GetLocalDeviceId() => events.GetLocalDeviceId();

            public static string GetLocalDataId() => events.GetLocalDataId();

            public static void ClickBindApple() => events.ClickBindApple();

            public static void ClickBindGoogle() => events.ClickBindGoogle();
        }

        /// <summary>
        /// 账号可绑定的第三方网关
        /// </summary>
        public static class UserGateway
        {
            public static List<UniversalSdkType> GetGateways(UserProfile profile)
            {
                var list = new List<UniversalSdkType>();
                var grants = Instance?.Config?.GetAllGrantTypeKey();
                if (grants == null) return list;
                // Only Apple and Google are offered, in that order, and each only when it is
                // configured as a grant type.
                foreach (var type in new[] { UniversalSdkType.Apple, UniversalSdkType.Google })
                {
                    if (grants.Contains(type)) list.Add(type);
                }
                return list;
            }

            public static void Check(UniversalSdkType type, Action<bool> canBind)
            {
                var user = Instance.StateManager.Current.User;
                // Binding is allowed when the matching link on the user is null; every type other
                // than Apple checks GooglePlay, and a missing user allows binding.
                canBind(type == UniversalSdkType.Apple ? user?.Apple == null : user?.GooglePlay == null);
            }
        }

        public static class LocalCloudSave
        {
            public static string GetCurrentTag()
            {
                // Null when no tag is stored.
                return PlayerPrefs.GetString(AccountAnalysis.CloudSaveTagKey, null);
            }
        }

        /// <summary>
        /// SDK 文案(按语言的网络文案表，缺失时用默认文案)
        /// </summary>
        public static class Localization
        {
            public const string LANGUAGE = "BraroNia.Accounts.Language";

            public static string GetNetLocalization(string key, string defaultStr = "")
            {
                // The language comes from PlayerPrefs, or an empty string when none is stored.
                return GetNetLocalization(key, PlayerPrefs.GetString(LANGUAGE, ""), defaultStr);
            }

            public static string GetNetLocalization(string key, string language, string defaultStr = "")
            {
                return BraroNia.Services.Accounts.Localize.Localization.Instance.GetNetLocalization(key, language, defaultStr);
            }
        }
    }
}
