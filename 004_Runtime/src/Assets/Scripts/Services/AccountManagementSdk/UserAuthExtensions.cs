/*
 * Builds the reactive password and credential login pipelines. Each pipeline chains with Then a
 * network reachability check (SdkState 80), then a check that the account type is among the
 * platform's available types (SdkState 90), and then the login request itself. Each login reply
 * becomes a user, has its ban details handled, and is switched to the user's internal-rate query,
 * whose result becomes SdkState 100 or a login failure. Server ApiException<ErrorResponse> errors
 * are turned into LoginErrorCode failures instead of ending the stream with an error.
 */
namespace BraroNia.Services.Accounts
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using Core;
    using Core.Errors;
    using Core.Keychain;
    using Core.Tools;
    using CoreKit;
    using CoreKit.Config;
    using CoreKit.Platform;
    using Grpc.Core;
    using Sdk;
    using UniRx;
    using UserAuthService;
    using static AccountSdk;

    public static partial class UserAuthExtensions
    {
        /// <summary>
        /// The blacklist handler always sees the details first, even when no ban text is present.
        /// Only a found ban text triggers the logout and the ban notice.
        /// </summary>
        internal static void HandleBanInfo(this BraroNia.Services.Accounts.Sdk.User user,
            Dictionary<string, string> details)
        {
            // 洗号的逻辑
            UserGlobalBlacklist.HandleGlobalBlacklists(details);
            
            // ban 文本的信息
            if (!details.TryGetBanInfo(out string banInfo))
            {
                // No ban text means the session stays logged in and nothing is reported.
                return;
            }
            
            // 登录且不能进入游戏 & 获取到了 ban 信息：logout & 弹框
            GenericLoginResultExtensions.Logout(user.State.SessionToken);
            // The logout runs before the ban is reported, so the session token is already revoked
            // when the dependency provider reacts.
            AccountSdkBinder.DependencyProvider.PlayerBanned(user, banInfo);
        }
        
        /// <summary>
        /// 对方有 ApiException<ErrorResponse> 异常，翻译为对应的 Failure 列表
        /// </summary>
        /// <param name="expectedError"></param>
        /// <returns></returns>
        internal static Core.Failure<LoginErrorCode> ToLoginFailure(
            this ApiException<ErrorResponse> expectedError)
        {
            
            // Matching is on the exact error string. For example, "AlreadyExists" gives
            // SwitchServerBusy. An empty or null error with status 404 gives NetworkUnavailable,
            // and with status 200 gives Unknown. An unrecognized text such as "Foo" gives Unknown
            // whatever the status.
            var code = expectedError.Response.Error switch {
                "InvalidToken" => LoginErrorCode.InvalidToken,
                "NetworkUnavailable" => LoginErrorCode.NetworkUnavailable,
                "InvalidArgument" => LoginErrorCode.InvalidAccountOrPassword,
                "AlreadyExists" => LoginErrorCode.SwitchServerBusy,
                "Unauthenticated"  => LoginErrorCode.InvalidTokenOrExpired,
                "PlayerBetaAccessNotAvailable" => LoginErrorCode.BetaCodeInvalid,
                _ => string.IsNullOrEmpty(expectedError.Response.Error) && expectedError.StatusCode >= 400
                         ? LoginErrorCode.NetworkUnavailable
                         : LoginErrorCode.Unknown,
            };
            
            
            // The server's Detail text travels as the failure's message, so the user-facing detail
            // comes from the response and not from the code.
            return new Core.Failure<LoginErrorCode>(code, null, false, expectedError.Response.Detail);
        }

        /// <summary>
        /// 查询 SettingInfo 和 InternalRateReply，收集 ban 信息
        /// </summary>
        /// <param name="type"></param>
        /// <param name="reactiveLoginReply"></param>
        /// <returns></returns>
        private static IObservable<IResult<SdkState, Core.Failure<LoginErrorCode>>>
            SetupAgentHubUserInfoAndCatchApiException(
                UniversalSdkType type,
                IObservable<LoginReply> reactiveLoginReply)
        {
            // Switch drops the previous internal-rate subscription whenever a newer login reply
            // arrives. Only the latest reply's result reaches the mapping below.
            return reactiveLoginReply
                .Select(x =>
                {
                    BraroNia.Services.Accounts.Sdk.User user = CreateUserFromLoginReply(type, x);
                    user.HandleBanInfo(x.Details);
                    // This repeats the ban check HandleBanInfo already made, because HandleBanInfo
                    // returns nothing the pipeline could use.
                    if (x.Details.TryGetBanInfo(out string _))
                    {
                        // For a banned user, Take(0) emits nothing and completes. The pipeline
                        // therefore ends without any SdkState after the logout and ban notice.
                        return user.ReactiveGetInternalRateReply().Take(0);
                    }
                    // Items that are neither Success nor Failure of InternalRateReply are mapped
                    // to null by the switch below.
                    return user.ReactiveGetInternalRateReply();
                }).Switch()
                .Select<object, IResult<SdkState, Core.Failure<LoginErrorCode>>>(x => x switch
                {
                    Success<InternalRateReply> {Value: var v} => new Success<SdkState,
                        Core.Failure<
                            LoginErrorCode>>(new SdkState(100, v.Internal_rate)),
                    Failure<InternalRateReply> {Error: var v} => new Failure<SdkState,
                        Core.Failure<
                            LoginErrorCode>>(v.ToLoginFailure()),
                    _ => null
                })
                .CatchApiException<LoginReply, IResult<SdkState, Core.Failure<LoginErrorCode>>, ErrorResponse>(
                    e => Observable.Return(new Failure<SdkState, Core.Failure<LoginErrorCode>>(e.ToLoginFailure())));
        }

        /// <summary>
        /// Unbinds any locally bound token first, then revokes the latest session with a fresh
        /// request context. Being async void, callers cannot await it or catch its exceptions.
        /// </summary>
        public static async void RevokeLatestSessionOrDefault(
            this UserProfileClient user)
        {
            // 尝试解绑 Bili 账号
            BraroNia.Services.Accounts.BilibiliTokens.UnbindLocalIfBound();
            
            // 尝试登出
            LogoutReply reply = await user
                .RevokeLatestSessionAsync(CoreKit.Platform.CachedPlatformInfo.Current.CreateRequestContext());
        }
        
        /// <summary>
        ///  执行邮箱登录操作
        /// </summary>
        /// <param name="user"></param>
        /// <param name="type"></param>
        /// <param name="account"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public static IObservable<IResult<SdkState, Core.Failure<LoginErrorCode>>> LoginByPassword(
            this UserAuthClient user,
            UniversalSdkType type,
            string account,
            string password)
        {
            // Only the account goes through EncodeEmail; the password is sent unchanged. Defer
            // holds back the request, and the creation of its request context, until subscription.
            // The two checks before it run as soon as this method is called.
            return InternetReachabilityCheck(new SdkState(80))
                .Then(AccountTypeCheck(type))
                .Then(SetupAgentHubUserInfoAndCatchApiException(type,
                    Observable.Defer(() =>
                        user.LoginByPasswordAsync(type,
                                AccountSdkExtensions.EncodeEmail(account),
                                password,
                                CachedPlatformInfo.Current.CreateRequestContext())
                            .ToObservable().Select(x => x.result))));
        }

        /// <summary>
        /// 证书校验自动登录：1. 网络可用性检查 2. 平台支持检查 3. 基础请求 4. 查询 SettingInfo 和 InternalRateReply，收集 ban 信息
        /// </summary>
        /// <param name="user"></param>
        /// <param name="type"></param>
        /// <param name="credential"></param>
        public static IObservable<IResult<SdkState, Core.Failure<LoginErrorCode>>> LoginByCredential(
            this UserAuthClient user,
            UniversalSdkType type,
            string credential)
        {
            // Shares every stage with LoginByPassword except the request, which sends the
            // credential as given.
            return InternetReachabilityCheck(new SdkState(80))
                .Then(AccountTypeCheck(type))
                .Then(SetupAgentHubUserInfoAndCatchApiException(type,
                    Observable.Defer(() =>
                        user.LoginByCredentialAsync(type, credential,
                                CachedPlatformInfo.Current.CreateRequestContext())
                            .ToObservable().Select(x => x.result))));
        }

        /// <summary>
        /// The device id is invalidated on every call, before and regardless of the reachability
        /// result. The check runs when the pipeline is built, not when it is subscribed.
        /// </summary>
        private static IObservable<IResult<SdkState, Core.Failure<LoginErrorCode>>> InternetReachabilityCheck(
            SdkState s)
        {
            RequestContext.InvalidateDeviceId();
            if (Reachability.CanGameNetWork())
            {
                return Observable.Return(new Success<SdkState, Core.Failure<LoginErrorCode>>(s));
            }
            else
            {
                return Observable.Return(new Failure<SdkState, Core.Failure<LoginErrorCode>>(
                    new Core.Failure<LoginErrorCode>(LoginErrorCode.NetworkUnavailable, null, false,
                        "network not reachable")));
            }
        }

        private static IObservable<IResult<SdkState, Core.Failure<LoginErrorCode>>>
            AccountTypeCheck(UniversalSdkType accountType)
        {
            // The available types are compared as ints, so the enum is cast. A type missing from
            // the list yields LoginTypeNotSupport.
            if (CachedPlatformInfo.Current.AvailableAccountTypes.Contains((int) accountType))
            {
                return Observable.Return(new Success<SdkState, Core.Failure<LoginErrorCode>>(new SdkState(90)));
            }
            else
            {
                return Observable.Return(new Failure<SdkState, Core.Failure<LoginErrorCode>>(
                    new Core.Failure<LoginErrorCode>(LoginErrorCode.LoginTypeNotSupport, null, false,
                        "login type not support")));
            }
        }
        /// <summary>
        /// Only four setting statuses are mapped. Any other code throws StatusCodeMapException, so
        /// callers must pass one of these or handle the exception.
        /// </summary>
        internal static LoginErrorCode MapLoginReplyStatus(int code) {
            return code switch {
                (int)SettingStatus.ServerClosed => LoginErrorCode.ServerClose,
                (int)SettingStatus.VersionDiscard => LoginErrorCode.VersionDiscard,
                (int)SettingStatus.NoClient => LoginErrorCode.InternalRateUnknown,
                (int)SettingStatus.PlayerAccessDenied => LoginErrorCode.InternalRateNotSupport,
                _ => throw new StatusCodeMapException(code)
            };
        }
    }
}
