/*
 * Account facade for a Unity game: it runs login, renewal, binding, inspection, profile reads,
 * language switching and account-panel display, mostly by delegating to AccountSdkController,
 * UIUtil and native auth services. Every Login overload and both Renew overloads funnel into
 * Login(LoginOptions). That method fills in defaults and hands a LoginContext to a UniRx
 * observable that runs the BooLogin coroutine behind a loading screen, saves account state through
 * AccountAnalysis on success, and may start one follow-up login when a renewal fails.
 * StateManager.Current holds the user and session that most methods read, often right after an
 * async call completes. Root must be assigned before the UI methods, which pass it on as the
 * parent transform. ParseExtraData fills the static DefaultValues.ExtraData from a JSON string and
 * falls back to SharedPreferences for fields still null.
 */
using BraroNia.Services.Core;
using System;
using System.Collections.Generic;
using BraroNia.Services.Accounts.Sdk;
using BraroNia.Services.UserAuthorization;
using BraroNia.Services.UserAuthService;
using CoreKit.Config;
using BraroNia.Services.Accounts.Utils;

using BraroNia.Services.UserSettingsService;
using UnityEngine;
using UniRx;
using UnityEngine.UI;
using Result = BraroNia.Services.UserSettingsService.Result;

namespace BraroNia.Services.Accounts
{
    public partial class AccountSdk : ISwitchLanguage
    {
        /// <summary>
        /// Set to true by ShowUiView; nothing in this class resets it.
        /// </summary>
        public bool isInit = false;

        /// <summary>
        /// Loaded once in the constructor from AccountAnalysis.GetAccountState; its Current state
        /// is what Bind, GetUserProfile, GetUserInfo and the verification paths return, and what
        /// SaveAccountState persists after a successful login.
        /// </summary>
        public AccountStateManager StateManager;

        /// <summary>
        /// Parent transform for every account UI call; the setter also copies the value into
        /// StateManager.TitleTran, so StateManager must already exist, which the constructor
        /// guarantees.
        /// </summary>
        public Transform Root
        {
            get => root;
            set
            {
                root = value;
                StateManager.TitleTran = value;
            }
        }

        Transform root;

        /// <summary>
        /// Lazily instantiates the login prefab on first read, initialises it with
        /// Confs.LoginWindow and opens page 0. Because Unity's == treats a destroyed object as
        /// null, a destroyed window is rebuilt on the next read.
        /// </summary>
        GameObject LoginWindow
        {
            get
            {
                if (loginWindow == null)
                {
                    var ptf = AccountSdkController.LoadAccountUiPrefab(DefaultValues.LoginWindow.Path);
                    loginWindow = UnityEngine.Object.Instantiate(ptf);
                    loginWindow.WindowInfo().Init(Confs.LoginWindow);
                    loginWindow.WindowInfo().GotoPage(0);
                    // Only when the window's root component is a Canvas is its worldCamera pointed
                    // at the shared account UI camera; other component types are left as they are.
                    if (loginWindow.WindowInfo().WindowComponents.Component is Canvas canvas)
                    {
                        canvas.worldCamera = BraroNia.Services.Core.BraroNiaServices.services.core.AccountUICamera;
                    }
                }

                return loginWindow;
            }
            // Assigning null makes the next read build a fresh instance from the prefab.
            set => loginWindow = value;
        }

        GameObject loginWindow;

        /// <summary>
        /// Private, so instances are created only from inside this class; state comes from
        /// AccountAnalysis rather than from the core argument.
        /// </summary>
        AccountSdk(BraroNiaServiceCore core)
        {
            StateManager = AccountAnalysis.GetAccountState();
        }

        void AgentLogout(UniversalSdkType type)
        {
        }

        /// <summary>
        /// Builds the deletion endpoint for the current user, for example with user id 42 the
        /// result is "&lt;domain&gt;/api/users/42/deletion". StateManager.Current.User must be
        /// non-null.
        /// </summary>
        public string GetLogOffURL()
        {
            var id = StateManager.Current.User.Id;
            // Debug.isDebugBuild is true in the editor and in development builds, so those builds
            // use the beta domain and release players use the release domain.
            var url = Debug.isDebugBuild ? DefaultValues.LogOffDomain.Beta : DefaultValues.LogOffDomain.Release;
            url = $"{url}/api/users/{id}/deletion";
            return url;
        }

        /// <summary>
        /// Shows the loading window, then opens the phone-binding panel; the profile is refreshed
        /// only when binding succeeded, but the loading window is hidden and the account UI reshown
        /// in both cases.
        /// </summary>
        public void BindPhone()
        {
            AccountSdkController.ShowLoadingWindow(Root);
            UIUtil.BindPhoneNumberPanel((bindSuccess) =>
            {
                if (bindSuccess)
                {
                    AccountSdkController.RefreshUserProfileState();
                }

                AccountSdkController.HideLoadingWindow(Root);
                AccountSdkController.ShowAccountUI(Root);
            });
        }

        /// <summary>
        /// Same flow as BindPhone, using the email-binding panel.
        /// </summary>
        public void BindEmail()
        {
            AccountSdkController.ShowLoadingWindow(Root);
            UIUtil.BindEmailPanel((bindSuccess) =>
            {
                if (bindSuccess)
                {
                    AccountSdkController.RefreshUserProfileState();
                }

                AccountSdkController.HideLoadingWindow(Root);
                AccountSdkController.ShowAccountUI(Root);
            });
        }

        /// <summary>
        /// 申请销毁账号
        /// </summary>
        public void LogOff()
        {
            // When the deletion panel invokes its callback, the local account is logged out and
            // the account UI is shown again. The callback carries no success flag, so this runs
            // whenever the panel calls it.
            AccountSdkController.ShowLoadingWindow(Root);
            UIUtil.LogOffPanel(() =>
            {
                AccountSdkController.Logout();
                AccountSdkController.ShowAccountUI(Root);
            });
        }

        /// <summary>
        /// 绑定渠道账号
        /// </summary>
        /// <param type="type">绑定账号类型</param>
        /// <param extra="extra">额外数据</param>
        /// <returns></returns>
        public IObservable<IResult<SdkState, Failure<BindErrorKind>>> Bind(UniversalSdkType type = default,
            string extra = "")
        {
            // Every value emitted by the native bind is replaced with an Ok wrapping
            // StateManager.Current as it is at that moment, so callers never see a bind failure as
            // a value here; errors reach them only as OnError.
            return BraroNiaNativeClient.ThirdPartyAuthService
                .BindThirdPartyUserReactive(type, extra)
                .Select(_ => Answer.Ok<SdkState, Failure<BindErrorKind>>(StateManager.Current));
        }

        public IObservable<SdkState> GetUserProfile(GetUserProfileMode mode = GetUserProfileMode.Remote)
        {
            // Local mode emits the cached state synchronously on subscribe and completes, with no
            // network call.
            if (mode == GetUserProfileMode.Local)
            {
                return UniRx.Observable.Return(StateManager.Current);
            }

            // Remote mode waits for the authorization inspect call, drops its value, and emits
            // StateManager.Current as it stands when the inspect emits.
            return BraroNiaServices.services.UserAuthorizationService.InspectReactive()
                .Select(_ => StateManager.Current);
        }

        public User GetUserInfo()
        {
            // Reads the cached user only; it does not contact the server.
            return StateManager.Current.User;
        }

        public IObservable<IResult<InspectResult, Failure<InspectErrorKind>>> Inspect(
            UniversalSdkType type = default)
        {
            return BraroNiaNativeClient.AuthService.InspectReactive(type);
        }

        /// <summary>
        /// Sets only Type; the other fields stay null or false and are given defaults by
        /// Login(LoginOptions).
        /// </summary>
        LoginOptions GetDefaultLoginOptionsByLoginType(UniversalSdkType type)
        {
            return new LoginOptions
            {
                Type = type
            };
        }

        /// <summary>
        /// Nullable Type and AutoRenew let Login tell "unset" apart from an explicit value: an
        /// unset Type becomes Guest, an unset AutoRenew becomes false, and a null Extra becomes an
        /// empty string.
        /// </summary>
        public class LoginOptions
        {
            public UniversalSdkType? Type { get; set; }
            public bool? AutoRenew { get; set; }
            public string Extra { get; set; }
            /// <summary>
            /// Called by LoginContext.OnRenewResult for every login result, whether or not
            /// AutoRenew is set, with true when the result is a failure and false on success.
            /// </summary>
            public Action<bool> AfterRenew { get; set; }
            /// <summary>
            /// When true, neither the CommonUiUtil loading window nor the result UI in
            /// OnLoginResult is shown.
            /// </summary>
            public bool DisableLoadingScreen { get; set; }
            /// <summary>
            /// Stops OnRenewResult from starting a follow-up login after a failed renewal; the
            /// ServiceUnavailable retry sets it so that the retry cannot retry again.
            /// </summary>
            public bool DisableAutoLoginAfterAutoRenew { get; set; }
        }

        /// <summary>
        /// Closed subtype of the generic login result; it adds no members.
        /// </summary>
        public class LoginGenericResult : Result<SdkState, Failure<LoginErrorCode>>
        {
        }

        /// <summary>
        /// 登录(无参)
        /// </summary>
        /// <returns></returns>
        public IObservable<IResult<SdkState, Failure<LoginErrorCode>>> Login()
        {
            // Empty options resolve to a Guest login with AutoRenew false and an empty Extra.
            return Login(new LoginOptions());
        }

        /// <summary>
        /// 登录(指定类型)
        /// </summary>
        /// <param extra="type">登录类型</param>
        /// <returns></returns>
        public IObservable<IResult<SdkState, Failure<LoginErrorCode>>> Login(UniversalSdkType type)
        {
            return Login(new LoginOptions
            {
                Type = type
            });
        }

        /// <summary>
        /// 登录(指定账号与额外数据)
        /// </summary>
        /// <param name="type"></param>
        /// <param name="extra"></param>
        /// <returns></returns>
        public IObservable<IResult<SdkState, Failure<LoginErrorCode>>> Login(UniversalSdkType type, string extra)
        {
            return Login(new LoginOptions{
                Type = type,
                Extra = extra
            });
        }

        /// <summary>
        /// 登录(指定类型与更新开关)
        /// </summary>
        /// <param name="type"></param>
        /// <param name="autoRenew"></param>
        /// <returns></returns>
        public IObservable<IResult<SdkState, Failure<LoginErrorCode>>> Login(UniversalSdkType type, bool autoRenew)
        {
            return Login(new LoginOptions
            {
                Type = type,
                AutoRenew = autoRenew
            });
        }

        public bool HasSession()
        {
            // True once the core service holds any session object; validity is not checked.
            return BraroNiaServices.services.core.CurrentSession != null;
        }

        public IObservable<IResult<SdkState, Failure<LoginErrorCode>>> Renew()
        {
            // Requires a session, because CurrentSession is dereferenced directly and throws
            // NullReferenceException when it is null; check HasSession first.
            return Login(new LoginOptions
            {
                Type = BraroNiaServices.services.core.CurrentSession.SdkType,
                AutoRenew = true
            });
        }

        public IObservable<IResult<SdkState, Failure<LoginErrorCode>>> Renew(UniversalSdkType loginType)
        {
            return Login(new LoginOptions
            {
                Type = loginType,
                AutoRenew = true
            });
        }

        /// <summary>
        /// 登录(指定类型，更新开关和额外数据)
        /// </summary>
        /// <param name="options">登录选项</param>
        /// <returns></returns>
        public IObservable<IResult<SdkState, Failure<LoginErrorCode>>> Login(LoginOptions options)
        {
            // Defaults are resolved once here and stored in the context; OnRenewResult reads
            // autoRenew and type from the context, not from options.
            UniversalSdkType type = options.Type ?? UniversalSdkType.Guest;
            bool autoRenew = options.AutoRenew ?? false;
            string extra = options.Extra ?? "";
            var context = new LoginContext
            {
                options = options,
                sdk = this,
                type = type,
                autoRenew = autoRenew,
                extra = extra
            };
            // CreateWithState builds the pipeline per subscription, so nothing runs until
            // subscribe, and each subscription starts its own BooLogin coroutine and loading
            // screen. The order matters: the loading screen hides on the first result, successes
            // are saved before being passed on, OnRenewResult may replace the result with a second
            // login, and Finally hides the controller loading window on completion, error or
            // dispose.
            return UniRx.Observable.CreateWithState<IResult<SdkState, Failure<LoginErrorCode>>, LoginContext>(
                context,
                (loginContext, observer) =>
                    loginContext.WithLoadingScreen(loginContext.CreateLogin())
                        .SelectMany(result =>
                        {
                            // Success test: a successful result is emitted only after
                            // SaveAccountState finishes, and the original result is re-emitted
                            // rather than the save's own value.
                            if (result.Match(ok => true, _ => false))
                                return AccountAnalysis.SaveAccountState(StateManager)
                                    .Select(__ => result);
                            // Failures are passed on unsaved.
                            return UniRx.Observable.Return(result);
                        })
                        .SelectMany(loginContext.OnRenewResult)
                        .Finally(loginContext.HideLoading)
                        .Subscribe(observer)
            );
        }

        /// <summary>
        /// The isNeedWarning argument is not read; logout always goes through the local function
        /// below.
        /// </summary>
        public void Logout(Action onLogout = null, bool isNeedWarning = true)
        {
            void Logout()
            {
                // Reads Current.Session.SdkType, so a session must exist in StateManager or this
                // throws before the controller logout runs.
                AgentLogout(StateManager.Current.Session.SdkType);
                AccountSdkController.Logout(() => { onLogout?.Invoke(); });
            }

            Logout();
        }

        public IObservable<IResult<SdkState, Failure<VerifyErrorKind>>> VerifyPhoneNumber()
        {
            // Runs ReactivePhoneVerification through EmptyPhoneVerificationObservable.
            return EmptyPhoneVerificationObservable(ReactivePhoneVerification);
        }
        public class VerifyPhoneNumberResult : Result<SdkState, Failure<VerifyErrorKind>>
        {
        }

        public enum VerifyErrorKind
        {
            AlreadyExists,
            UnExpected,
            Timeout,
            Exit
        }

        public struct AgentLoginResponse
        {
            public string Json { get; set; }
        }

        /// <summary>
        /// UserNotExists has the implicit value 0. Explicit values start at Ok = 200 and 10000, and
        /// unassigned members continue from the previous one.
        /// </summary>
        public enum LoginErrorCode
        {
            /// <summary>
            /// 用户不存在
            /// </summary>
            UserNotExists,

            /// <summary>
            /// 成功 
            /// </summary>
            Ok = 200,

            /// <summary>
            /// 无效参数
            /// </summary>
            InvalidArgument = 10000,

            /// <summary>
            /// 未验证(token 无效)
            /// </summary>
            Unauthenticated = 10001,

            /// <summary>
            /// 接口不存在
            /// </summary>
            FunctionNotFound = 10002,

            /// <summary>
            /// 未知错误
            /// </summary>
            UnExpectError = 10003,

            /// <summary>
            /// 玩家被封禁
            /// </summary>
            PlayerHasBeenBanned = 10004,

            /// <summary>
            /// 无网络
            /// </summary>
            NetworkUnavailable = 10005,

            /// <summary>
            /// 请求超时
            /// </summary>
            Timeout = 10006,

            /// <summary>
            /// 暂不可用
            /// </summary>
            ServiceUnavailable = 10007,

            /// <summary>
            /// 第三方登录错误
            /// </summary>
            NativeClientError = 10008,

            /// <summary>
            /// 登录压力预建API无法提供服务而被限制登录
            /// </summary>
            LoginAttemptThrottled = 10009,

            /// <summary>
            /// 玩家开放测试时间未解锁
            /// </summary>
            PlayerBetaAccessNotAvailable = 10010,

            /// <summary>
            /// 玩家开放测试时间失效
            /// </summary>
            PlayerBetaAccessExpired = 10011,

            /// <summary>
            /// 玩家开放测试时间未开启
            /// </summary>
            PlayerBetaAccessNotStarted = 10012,

            /// <summary>
            /// 服务关闭
            /// </summary>
            CloseServices = 10013,

            /// <summary>
            /// 用户取消操作
            /// </summary>
            Cancelled = 100014,

            /// <summary>
            /// 内部错误
            /// </summary>
            InternalError = 100015,

            /// <summary>
            /// 淘汰服登录不允许
            /// </summary>
            DistroLoginNotAllowed = 10016,

            /// <summary>
            /// 淘汰服不允许新用户
            /// </summary>
            DistroNewPlayerNotAllowed,

            /// <summary>
            /// 注销账号中
            /// </summary>
            AccountDeactivating,
            /// <summary>
            /// These continue the count after AccountDeactivating (10018): InvalidToken is 10019,
            /// and so on up to InternalRateNotSupport at 10029.
            /// </summary>
            InvalidToken, InvalidAccountOrPassword, SwitchServerBusy, InvalidTokenOrExpired, BetaCodeInvalid, Unknown,
            LoginTypeNotSupport, ServerClose, VersionDiscard, InternalRateUnknown, InternalRateNotSupport
        }

        /// <summary>
        /// Carries the native client's error code and reason as plain public strings filled in by
        /// whoever throws it.
        /// </summary>
        public class NativeClientException : Exception
        {
            public string ErrorCode;
            public string Reason;
        }

        public enum BindErrorKind
        {
            AlreadyExists,
            NotFound,
            Unauthenticated,
            InvalidArgument,
            UnExpected,
            NativeClientError,
            Timeout
        }

        public enum GetUserProfileMode
        {
            /// <summary>
            /// 以本地缓存模式获取账号简略信息
            /// </summary>
            Local,

            /// <summary>
            /// 以在线模式获取账号简略信息 可以保证数据最新
            /// </summary>
            Remote
        }

        public class BindGenericResult : Result<SdkState, Failure<BindErrorKind>>
        {
        }

        public class InspectGenericResult : Result<InspectResult, Failure<InspectErrorKind>>
        {
        }

        public void SwitchLanguage(SystemLanguage languageStr)
        {
            // Forwards directly to the controller; the string overload below funnels into this
            // one.
            AccountSdkController.SwitchLanguage(languageStr);
        }

        /// <summary>
        /// Exact, case-sensitive match: "en" maps to English but "EN" or "zh-CN" fall to the
        /// default branch.
        /// </summary>
        public void SwitchLanguage(string languageStr)
        {
            SystemLanguage language = SystemLanguage.Unknown;
            switch (languageStr)
            {
                case "zh-cn": language = SystemLanguage.ChineseSimplified; break;
                case "zh-tw": language = SystemLanguage.ChineseTraditional; break;
                case "en": language = SystemLanguage.English; break;
                default:
                    // An unsupported code is logged and SystemLanguage.Unknown is still forwarded
                    // on the next line, so the controller receives Unknown rather than nothing.
                    Debug.LogError($"错误的语种参数: {languageStr} ,可用语种参数为 zh-cn、 zh-tw、 en");
                    break;
            }
            SwitchLanguage(language);
        }

        /// <summary>
        /// 点击UI中右下角的账号设置按钮唤起面板
        /// </summary>
        /// <returns></returns>
        public AccountSdk ShowUiView()
        {
            if (!isInit)
            {
                isInit = true;
            }
            // The panel is opened only when the area code is not "UN"; otherwise the call just
            // marks isInit and returns this for chaining.
            if (MapCenter.AreaCode != "UN")
            {
                AccountSdkController.ShowUiView(Root);
            }
            return this;
        }

        public AccountSdk ShowAccountData()
        {
            AccountSdkController.ShowAccountData(Root);
            return this;
        }

        public AccountSdk ShowCloudInfo()
        {
            AccountSdkController.ShowCloudRestore(Root);
            return this;
        }

        public AccountSdk SetCanvasSortingOrder(int order)
        {
            // When Root has no parent or the parent has no Canvas, the null-conditional chain
            // makes this a no-op; otherwise the canvas gets the given sorting order with override
            // sorting.
            Root.parent?.GetComponent<Canvas>()?.WithSortingOrderAndOverrideSorting(order);

            return this;
        }

        public AccountSdk ShowCloudSaveInfo()
        {
            AccountSdkController.ShowCloudSave(Root);
            return this;
        }

        /// <summary>
        /// Hides the real-name button through the controller; ShowUIRightBottom below is its
        /// inverse.
        /// </summary>
        public AccountSdk HideUIRightBottom()
        {
            AccountSdkController.HideRealNameButton();
            return this;
        }

        public AccountSdk ShowUIRightBottom()
        {
            AccountSdkController.ShowRealNameButton();
            return this;
        }

        /// <summary>
        /// These two toggle the manage-account button through the same controller call, differing
        /// only in the flag.
        /// </summary>
        public void ShowAccountInformationBtn()
        {
            AccountSdkController.ManageAccountButtonShow(true);
        }

        public void HideAccountInformationBtn()
        {
            AccountSdkController.ManageAccountButtonShow(false);
        }

        public AccountSdk HideUiView()
        {
            AccountSdkController.HideUiView(Root);
            return this;
        }

        public void ShowMsg(string msg)
        {
            // Binds the message view prefab to Root and sets its text.
            var go = Prefabs.MessageView;
            go.For(Root).SetMessage(msg);
        }
        internal static void ParseExtraData(string extra)
        {
            var rawJson = extra;
            // The as-cast yields null when the input is not a JSON object, such as an array, a
            // scalar or unparseable text, and then the five fields keep whatever values they
            // already had.
            var result = MiniJSON.Json.Deserialize(rawJson) as IDictionary<string, object>;
            if (result != null)
            {
                // The dictionary indexer throws KeyNotFoundException when a key is missing, and
                // ToString throws on a null value; neither is caught here, because the try block
                // below covers only the fallback.
                DefaultValues.ExtraData.extraAppId = result["extraAppId"].ToString();
                DefaultValues.ExtraData.extraAppKey = result["extraAppKey"].ToString();
                DefaultValues.ExtraData.extraServerId = result["extraServerId"].ToString();
                DefaultValues.ExtraData.extraRoleId = result["extraRoleId"].ToString();
                DefaultValues.ExtraData.extraRoleName = result["extraRoleName"].ToString();
            }
            // The fallback is entered only when extraAppId is still null, so if an earlier call or
            // the JSON set the app id, the other null fields are not filled from storage.
            if (DefaultValues.ExtraData.extraAppId == null)
            {
                try
                {
                    // Each field is read from SharedPreferences only when it is still null, under
                    // a fixed storage key; values already set are kept.
                    DefaultValues.ExtraData.extraAppId = DefaultValues.ExtraData.extraAppId ==
                                                             null
                                                             ? SharedPreferences.GetString(
                                                                 "e49eb7f5beeb116d08635d788f147cad1")
                                                             : DefaultValues.ExtraData.extraAppId;
                    DefaultValues.ExtraData.extraAppKey = DefaultValues.ExtraData.extraAppKey ==
                                                              null
                                                              ? SharedPreferences.GetString(
                                                                  "6feee322dec86bc2705df864b85f9d971")
                                                              : DefaultValues.ExtraData.extraAppKey;
                    DefaultValues.ExtraData.extraServerId = DefaultValues.ExtraData.extraServerId ==
                                                                null
                                                                ? SharedPreferences.GetString(
                                                                    "a9b53a2dfc6c24513baade3cb5ba27f51")
                                                                : DefaultValues.ExtraData.extraServerId;
                    DefaultValues.ExtraData.extraRoleId = DefaultValues.ExtraData.extraRoleId ==
                                                              null
                                                              ? SharedPreferences.GetString(
                                                                  "1da1658eb6978b641d2c320fc23e40bc1")
                                                              : DefaultValues.ExtraData.extraRoleId;
                    DefaultValues.ExtraData.extraRoleName = DefaultValues.ExtraData.extraRoleName ==
                                                                null
                                                                ? SharedPreferences.GetString(
                                                                    "0f12e2c7f4cd537be0841b8885249a32")
                                                                : DefaultValues.ExtraData.extraRoleName;
                }
                catch (Exception e)
                {
                    // If a storage read throws part way through, the error is logged and the key,
                    // server, role id and role name fields are retried one by one when still null.
                    // The app id is not retried, and an exception thrown inside this block
                    // propagates.
                    Debug.LogError(e);
                    if (DefaultValues.ExtraData.extraAppKey == null)
                    {
                        DefaultValues.ExtraData.extraAppKey = DefaultValues.ExtraData.extraAppKey ==
                                                                  null
                                                                  ? SharedPreferences.GetString(
                                                                      "6feee322dec86bc2705df864b85f9d971")
                                                                  : DefaultValues.ExtraData.extraAppKey;
                    }
                    if (DefaultValues.ExtraData.extraServerId == null)
                    {
                        DefaultValues.ExtraData.extraServerId = DefaultValues.ExtraData.extraServerId ==
                                                                    null
                                                                    ? SharedPreferences.GetString(
                                                                        "a9b53a2dfc6c24513baade3cb5ba27f51")
                                                                    : DefaultValues.ExtraData.extraServerId;
                    }
                    if (DefaultValues.ExtraData.extraRoleId == null)
                    {
                        DefaultValues.ExtraData.extraRoleId = DefaultValues.ExtraData.extraRoleId ==
                                                                  null
                                                                  ? SharedPreferences.GetString(
                                                                      "1da1658eb6978b641d2c320fc23e40bc1")
                                                                  : DefaultValues.ExtraData.extraRoleId;
                    }
                    if (DefaultValues.ExtraData.extraRoleName == null)
                    {
                        DefaultValues.ExtraData.extraRoleName = DefaultValues.ExtraData.extraRoleName ==
                                                                    null
                                                                    ? SharedPreferences.GetString(
                                                                        "0f12e2c7f4cd537be0841b8885249a32")
                                                                    : DefaultValues.ExtraData.extraRoleName;
                    }
                }
            }
        }

        /// <summary>
        /// Maps a login reply into a new SdkState, with the session built by AccountAnalysis.
        /// StateManager is not written here.
        /// </summary>
        SdkState CreateSdkState(LoginReply reply)
        {
            var session = AccountAnalysis.MapSessionFromLoginReply(reply);
            return new SdkState()
            {
                User = new User
                {
                    Id = reply.User.UserId,
                    IsNewPlayer = reply.IsNewPlayer,
                    IsFirstCreatePhoneNumber = reply.IsFirstCreatePhoneNumber
                },
                Session = session
            };
        }

        /// <summary>
        /// 根据错误码显示相应的错误提示
        /// </summary>
        /// <param name="errorCode"></param>
        /// <param name="codes"></param>
        internal static void ApplyErrorCode(int errorCode, int[] codes)
        {
            // Linear scan: a match stores errorCode and stops. For example, codes {10004, 10009}
            // with 10009 stores 10009, while 10005 stores 0. An empty array always stores 0, and a
            // null array throws.
            for (var i = 0; i < codes.Length; i++)
            {
                if (errorCode == codes[i])
                {
                    DefaultValues.ExtraData.ErrorCode = errorCode;
                    return;
                }
            }
            DefaultValues.ExtraData.ErrorCode = 0;
        }

        /// <summary>
        /// Same mapping as CreateSdkState, wrapped in an Ok verify result.
        /// </summary>
        IResult<SdkState, Failure<VerifyErrorKind>> CreateVerifyResult(LoginReply reply)
        {
            var session = AccountAnalysis.MapSessionFromLoginReply(reply);
            return Answer.Ok<SdkState, Failure<VerifyErrorKind>>(
                new SdkState()
                {
                    User = new User
                    {
                        Id = reply.User.UserId,
                        IsNewPlayer = reply.IsNewPlayer,
                        IsFirstCreatePhoneNumber = reply.IsFirstCreatePhoneNumber
                    },
                    Session = session
                });
        }

        IObservable<IResult<SdkState, Failure<VerifyErrorKind>>> CreateVerifyObservable(
            IResult<SdkState, Failure<VerifyErrorKind>> state)
        {
            // Each subscription starts the phone-verification coroutine; successful results are
            // saved through AccountAnalysis before being re-emitted, and failures pass through
            // unsaved.
            return UniRx.Observable.CreateWithState<IResult<SdkState, Failure<VerifyErrorKind>>,
                IResult<SdkState, Failure<VerifyErrorKind>>>(state, (result, observer) =>
                UniRx.Observable.FromCoroutine<IResult<SdkState, Failure<VerifyErrorKind>>>(
                        verifyObserver => BraroNiaPhoneVerification(verifyObserver)
                    )
                    .SelectMany(_ =>
                    {
                        if (_.Match(ok => true, _1 => false))
                        {
                            return AccountAnalysis.SaveAccountState(StateManager)
                                .Select(__ => _);
                        }

                        return UniRx.Observable.Return(_);
                    })
                    .Subscribe(observer)
            );
        }

        IDisposable HandlePhoneVerification(IObserver<IResult<SdkState, Failure<VerifyErrorKind>>> observer)
        {
            // Only sessions with a Facebook sub-session may need a token refresh before
            // verification; all others verify immediately.
            if (StateManager.Current.Session.FacebookSession != null)
            {
                var sessionToken =
                    StateManager.Current.Session.FacebookSession.SessionToken;
                if (!sessionToken.IsAvailable())
                {
                    // Do stores the refreshed token in the session before
                    // ReactivePhoneVerification runs, so verification sees the new token.
                    ReactiveFacebookAuthenticationLight.LoginReactive()
                        .Do(_ => { StateManager.Current.Session.FacebookSession.SessionToken = _; })
                        .Subscribe(_ => ReactivePhoneVerification(observer));
                }
                else
                {
                    ReactivePhoneVerification(observer);
                }
            }
            else
            {
                ReactivePhoneVerification(observer);
            }

            // Never emits nothing and never completes, so this subscription itself delivers no
            // results; the observer receives values only from ReactivePhoneVerification.
            return UniRx.Observable.Never<IResult<SdkState, Failure<VerifyErrorKind>>>()
                .Subscribe(observer);
        }

        /// <summary>
        /// Per-call state for one Login(LoginOptions) invocation: the raw options, the owning sdk
        /// and the resolved type, autoRenew and extra values.
        /// </summary>
        sealed class LoginContext
        {
            public LoginOptions options;
            public AccountSdk sdk;
            public UniversalSdkType type;
            public bool autoRenew;
            public string extra;

            internal IObservable<IResult<SdkState, Failure<LoginErrorCode>>> OnRenewResult(
                IResult<SdkState, Failure<LoginErrorCode>> x)
            {
                if (options.AfterRenew != null)
                    options.AfterRenew(x.Match(_ => false, _ => true));
                // A follow-up login is considered only when renewal was requested, is not
                // disabled, and the result failed. For example, Renew() failing with
                // ServiceUnavailable starts one more renewal login with the disable flag set; if
                // that one fails too, its result is returned as is.
                if (!options.DisableAutoLoginAfterAutoRenew && autoRenew && x.Match(_ => false, _ => true))
                {
                    return x.Match(_ => UniRx.Observable.Return(x), e =>
                    {
                        if (e.Type == LoginErrorCode.ServiceUnavailable)
                        {
                            AccountLog.Error("自动续登失败，继续续登");
                            // The retry login runs through its own full pipeline, including its
                            // own loading screen and saving on success.
                            return sdk.Login(new LoginOptions { Type = type, AutoRenew = true, DisableAutoLoginAfterAutoRenew = true });
                        }

                        if (e.Type == LoginErrorCode.NativeClientError)
                        {
                            AccountLog.Error("自动续登失败，需要去做登录");
                            // A plain Login(type) has AutoRenew false, so this cannot trigger
                            // another follow-up login.
                            return sdk.Login(type);
                        }

                        // Any other error code is returned unchanged.
                        return UniRx.Observable.Return(x);
                    });
                }

                return UniRx.Observable.Return(x);
            }

            internal void OnRenewFinished(IResult<SdkState, Failure<LoginErrorCode>> x)
            {
                // Shows the result message, hides the loading window, and reshows the account UI
                // for successes and for every error except a user cancel.
                AccountSdkController.ShowAccountMessageView(x);
                AccountSdkController.HideLoadingWindow(sdk.Root);
                if (x.Match(ok => true, err => err.Type != LoginErrorCode.Cancelled))
                {
                    AccountSdkController.ShowAccountUI(sdk.Root);
                }
            }

            internal IObservable<T> WithLoadingScreen<T>(IObservable<T> reactiveStream)
            {
                // The CommonUiUtil loading window is shown as soon as this is called, which in
                // Login happens at subscription time. The 15f and empty-string arguments are
                // passed through unchanged.
                if (!options.DisableLoadingScreen)
                {
                    CommonUiUtil.ShowLoadingWindow<object>(AccountSdkController.ShowLoadingTransformParent, 15f, "");
                }

                // Hidden on each emitted item; errors skip this Do, leaving cleanup to the Finally
                // in Login.
                return reactiveStream.Do(_ =>
                {
                    if (!options.DisableLoadingScreen)
                    {
                        CommonUiUtil.HideLoadingWindow<object>(AccountSdkController.ShowLoadingTransformParent);
                    }
                });
            }

            internal IObservable<IResult<SdkState, Failure<LoginErrorCode>>> CreateLogin()
            {
                // FromCoroutine defers the work: BooLogin starts only when the returned observable
                // is subscribed, and a fresh coroutine starts for each subscriber.
                return
                    UniRx.Observable
                        .FromCoroutine<IResult<SdkState, Failure<LoginErrorCode>>>(cs =>
                            sdk.BooLogin(cs, options));
            }

            /// <summary>
            /// Does nothing when the loading screen is disabled. Otherwise it shows the message and
            /// hides the loading window, then a successful or non-cancel result reopens the account
            /// UI, while a Cancelled result opens the login window instead.
            /// </summary>
            internal void OnLoginResult(IResult<SdkState, Failure<LoginErrorCode>> result)
            {
                if (options.DisableLoadingScreen == false)
                {
                    AccountSdkController.ShowAccountMessageView(result);
                }

                if (options.DisableLoadingScreen == false)
                {
                    AccountSdkController.HideLoadingWindow(sdk.Root);
                    if (result.Match(ok => true, err => err.Type != LoginErrorCode.Cancelled))
                    {
                        AccountSdkController.ShowAccountUI(sdk.Root);
                    }
                }

                if (options.DisableLoadingScreen == false)
                {
                    if (!result.Match(ok => true, err => err.Type != LoginErrorCode.Cancelled))
                    {
                        AccountSdkController.ShowLoginWindow(sdk.Root);
                    }
                }
            }

            /// <summary>
            /// Used as the Finally step in Login, so it runs on completion, error or dispose, and
            /// only when the loading screen was enabled.
            /// </summary>
            internal void HideLoading()
            {
                if (options.DisableLoadingScreen == false)
                {
                    AccountSdkController.HideLoadingWindow(sdk.Root);
                }
            }

            internal void HideLoadingAfterError()
            {
                if (options.DisableLoadingScreen == false)
                {
                    AccountSdkController.HideLoadingWindow(sdk.Root);
                }
            }

            /// <summary>
            /// Builds the same deferred BooLogin observable as CreateLogin, so each subscription
            /// starts a new attempt.
            /// </summary>
            internal IObservable<IResult<SdkState, Failure<LoginErrorCode>>> CreateRetryLogin()
            {
                return
                    UniRx.Observable
                        .FromCoroutine<IResult<SdkState, Failure<LoginErrorCode>>>(cs =>
                            sdk.BooLogin(cs, options));
            }

            internal IDisposable SubscribeLogin(IObserver<IResult<SdkState, Failure<LoginErrorCode>>> observer)
            {
                // The logout handler is notified before the new login coroutine starts.
                AccountAnalysis.OnSdkLogoutHandler(null);
                var subscription = UniRx.Observable
                        .FromCoroutine<IResult<SdkState, Failure<LoginErrorCode>>>(cs =>
                            sdk.BooLogin(cs, options))
                        .DoOnCompleted(() => { AccountSdkController.HideLoadingWindow(sdk.Root); })
                        .Where(result => result.Match(ok => true,
                            err => err.Type != LoginErrorCode.Cancelled))
                        .Where(_ =>
                        {
                            // Successes without a real name are dropped after the login-success
                            // window is shown, and failures always pass. For example, an Ok whose
                            // User.RealName is null gives hasData false, so the window opens and
                            // the observer receives nothing for that result.
                            var hasData = _.Match(val => val.User.RealName != null,
                                err => true);
                            if (hasData == false)
                            {
                                AccountSdkController.ShowLoginSuccessWindow(sdk.Root, _);
                            }

                            return hasData;
                        }).SelectMany(result =>
                        {
                            // Only successes that survived both filters are saved before being
                            // forwarded; Cancelled results were already dropped and never reach
                            // the observer.
                            if (result.Match(ok => true, err => false))
                                return AccountAnalysis.SaveAccountState(sdk.StateManager)
                                    .Select(__ => result);
                            return UniRx.Observable.Return(result);
                        })
                        .Subscribe(observer)
                    ;

                return subscription;
            }

            internal IObservable<IResult<SdkState, Failure<LoginErrorCode>>> LoginFromWindow()
            {
                // Opens the login window, then walks from the lazily created LoginWindow up to the
                // parent UserWindow and takes the "GeneralLogin" sibling of AccountLogin.
                // Transform.Find returns null when no child has that name, so the .gameObject
                // access then throws.
                AccountSdkController.ShowLoginWindow(sdk.Root);
                return sdk.LoginWindow.WindowInfo().UptoWindow<object>()
                    .ParentWindow.WindowInfo().UptoWindow<UserWindow>()
                    .AccountLogin.transform.parent
                    .Find("GeneralLogin").gameObject.ClickOnceObservable()
                    .Do(_ =>
                    {
                        // Each click first reports an account switch with LoginMethod.NA, then
                        // SelectMany starts a new login attempt for that click.
                        AccountAnalysis.NotifyOnAccountSwitch(LoginMethod.NA);
                    })
                    .SelectMany(_ => CreateLogin());
            }

            /// <summary>
            /// Same filtering as SubscribeLogin, but it returns the observable instead of
            /// subscribing and does not notify the logout handler.
            /// </summary>
            internal IObservable<IResult<SdkState, Failure<LoginErrorCode>>> LoginWithRealNameCheck()
            {
                return
                    UniRx.Observable
                        .FromCoroutine<IResult<SdkState, Failure<LoginErrorCode>>>(cs =>
                            sdk.BooLogin(cs, options))
                        .DoOnCompleted(() => { AccountSdkController.HideLoadingWindow(sdk.Root); })
                        .Where(result => result.Match(ok => true,
                            err => err.Type != LoginErrorCode.Cancelled))
                        .Where(result =>
                        {
                            var hasData = result.Match(val => val.User.RealName != null,
                                err => true);
                            if (hasData == false)
                            {
                                AccountSdkController.ShowLoginSuccessWindow(sdk.Root, result);
                            }

                            return hasData;
                        }).SelectMany(result =>
                        {
                            if (result.Match(ok => true, err => false))
                            {
                                // On a success that passed the real-name filter, the login-success
                                // window is shown before the state is saved, so a success with a
                                // null real name opens that window in the filter above and never
                                // reaches this step.
                                AccountSdkController.ShowLoginSuccessWindow(sdk.Root, result);
                                return AccountAnalysis.SaveAccountState(sdk.StateManager)
                                    .Select(__ => result);
                            }

                            return UniRx.Observable.Return(result);
                        });
            }
        }
    }
}
