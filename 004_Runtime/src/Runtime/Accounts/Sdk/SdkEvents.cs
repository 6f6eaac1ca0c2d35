/*
 * Acts as a static event hub for the account SDK. Each public method raises the matching static
 * event or delegate, so code elsewhere can react to login, sign-up, renewal, logout, binding,
 * privacy, real-name and anti-addiction notices, or supply device and data ids. Every event is
 * static, so any SdkEvents instance reaches the same subscribers, and the static methods need no
 * instance at all. Most raisers use ?. and do nothing when no handler is attached. The three
 * Func-based getters call their event directly instead, so a handler must be attached before they
 * are used.
 */
using System;
using System.Collections.Generic;
using BraroNia.MailService.V1;
using BraroNia.Services.Core;

namespace BraroNia.Services.Accounts.Sdk
{
    public class SdkEvents
    {
        public static event Action OnInitialized;

        public void Initialized()
        {
            OnInitialized?.Invoke();
        }

        /// <summary>
        /// OnMailClaimTopic, OnMailClaim, OnBindPhone, OnBindEmail and OnDisAgreePrivacy are plain
        /// public delegate fields, not events. Outside code can invoke them directly, or replace
        /// every handler at once by assigning with =.
        /// </summary>
        public static Action OnMailClaimTopic;

        public static void MailClaimTopic()
        {
            OnMailClaimTopic?.Invoke();
        }

        public static Action<List<ClaimedPlatformGameItems>> OnMailClaim;

        public static void OnMialClaim(List<ClaimedPlatformGameItems> claimedPlatformGameItems)
        {
            OnMailClaim?.Invoke(claimedPlatformGameItems);
        }

        public static Action<string, string> OnBindPhone;

        public static void BindPhone(string state, string extra)
        {
            OnBindPhone?.Invoke(state, extra);
        }

        public static Action<string, string> OnBindEmail;

        public static void BindEmail(string state, string extra)
        {
            OnBindEmail?.Invoke(state, extra);
        }

        public static Action<string> OnDisAgreePrivacy;

        public void DisAgreePrivacy(string extra)
        {
            OnDisAgreePrivacy?.Invoke(extra);
        }

        public static event Action OnShowPrivacyPolicy;

        public void ShowPrivacyPolicy()
        {
            OnShowPrivacyPolicy?.Invoke();
        }

        /// <summary>
        /// When several handlers are attached to a Func event, only the last handler's value is
        /// returned. With no handler attached, the direct call in GetLocalDeviceId throws
        /// NullReferenceException, so a provider must subscribe before any caller asks.
        /// </summary>
        public static event Func<string> OnGetLocalDeviceId;

        public string GetLocalDeviceId()
        {
            return OnGetLocalDeviceId();
        }

        public static event Func<string> OnGetLocalDataId;

        public string GetLocalDataId()
        {
            return OnGetLocalDataId();
        }

        public static event Action<IResult<AccountSuccessResult, Failure<AccountFailResult>>> LoginResultAction;

        public void OnLoginResultAction(IResult<AccountSuccessResult, Failure<AccountFailResult>> accountEventResult)
        {
            LoginResultAction?.Invoke(accountEventResult);
        }

        public static event Action<IResult<AccountSuccessResult, Failure<AccountFailResult>>> LoginResultForRealName;

        public void OnLoginResultForRealName(
            IResult<AccountSuccessResult, Failure<AccountFailResult>> accountEventResult)
        {
            LoginResultForRealName?.Invoke(accountEventResult);
            // Handlers are dropped after the first delivery. Each subscriber receives one
            // real-name login result and must subscribe again to receive the next.
            LoginResultForRealName = default;
        }

        public static event Action<string> ShouldShowRealNameView;

        public void OnShouldShowRealNameView(string extra)
        {
            ShouldShowRealNameView?.Invoke(extra);
        }

        public static event Action<string> ShouldCloseRealNameView;

        public void OnShouldCloseRealNameView(string extra)
        {
            ShouldCloseRealNameView?.Invoke(extra);
        }

        public static event Action<string> ShouldShowAntiAddictionView;

        public void OnShouldShowAntiAddictionView(string extra)
        {
            ShouldShowAntiAddictionView?.Invoke(extra);
        }

        public static event Action<string> ShouldCloseAntiAddictionView;

        public void OnShouldCloseAntiAddictionView(string extra)
        {
            ShouldCloseAntiAddictionView?.Invoke(extra);
        }

        public static event Action<bool, LogOffExtra> LogoffAction;

        public void OnLogoffAction(bool e, LogOffExtra extra)
        {
            LogoffAction?.Invoke(e, extra);
        }

        public static event Action<bool> LogoutAction;

        public void OnLogoutAction(bool e)
        {
            LogoutAction?.Invoke(e);
        }

        public static event Action<IResult<AccountSuccessResult, Failure<AccountFailResult>>> SignUpResultAction;

        public void OnSignUpResultAction(IResult<AccountSuccessResult, Failure<AccountFailResult>> accountEventResult)
        {
            SignUpResultAction?.Invoke(accountEventResult);
        }

        /// <summary>
        /// On success this event carries the whole SdkState and on failure an
        /// AccountSdk.LoginErrorCode. The login events carry AccountSuccessResult instead.
        /// </summary>
        public static event Action<IResult<SdkState, Failure<AccountSdk.LoginErrorCode>>> OnAccountChange;

        public void OnAccountChanged(IResult<SdkState, Failure<AccountSdk.LoginErrorCode>> result)
        {
            OnAccountChange?.Invoke(result);
        }

        public static event Action<IResult<AccountSuccessResult, Failure<AccountFailResult>>> RenewResultAction;

        public void OnRenewResultAction(IResult<AccountSuccessResult, Failure<AccountFailResult>> accountEventResult)
        {
            RenewResultAction?.Invoke(accountEventResult);
        }

        public static event Action OnClickBindApple;

        public void ClickBindApple()
        {
            OnClickBindApple?.Invoke();
        }

        public static event Action OnClickBindGoogle;

        public void ClickBindGoogle()
        {
            OnClickBindGoogle?.Invoke();
        }

        /// <summary>
        /// The same precondition as the id getters applies: a handler must be attached. When
        /// several are attached, the last one's answer decides.
        /// </summary>
        public static event Func<bool> OnGetLegencyAvailable;

        public bool GetLegencyAvailable()
        {
            return OnGetLegencyAvailable();
        }
    }
}
