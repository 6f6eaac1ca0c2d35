/*
 * Central event hub that channel agents call into. Each On... method raises the matching event
 * with the reporting agent, so game code subscribes once whichever SDK is active. Login, ad, pay
 * and system events use null-checked invocation, so raising one with no subscriber does nothing.
 * The two DLC results are deferred by 500 ms through Timer.Delay. QueryOrder, IsUmpFormRequired
 * and ShowUmpPrivacyForm invoke a single delegate without a null check, so a handler must be in
 * place before they are called.
 */
using System;
using System.Threading.Tasks;

namespace CoreKit.Agent
{
    /// <summary>
    /// 渠道SDK的回调信息，需要在对应的sdk中进行调用，进而触发对应的回调函数
    /// </summary>
    public class SdkCallback
    {
        /// <summary>
        /// Carries the raw login string, not a parsed ParamLogin.
        /// </summary>
        public event Action<string, SdkAgent> onLogin;

        public event Action<SdkError, SdkAgent> onLoginFail;

        public event Action<SdkAgent> onLogout;

        public event Action<string, SdkAgent> onSwitchUser;

        public event Action<string, SdkAgent> onRecvRealName;

        public event Action<string, string, SdkAgent> onRealNameResult;

        public event Action<string, SdkAgent> onAddition;

        /// <summary>
        /// The BaseAccountAgent is passed where SdkAgent is expected, so subscribers see it through
        /// the base type.
        /// </summary>
        public void OnLogin(string paramLogin, BaseAccountAgent agent)
        {
            onLogin?.Invoke(paramLogin, agent);
        }

        public void OnLoginFail(SdkError sdkError, BaseAccountAgent agent)
        {
            onLoginFail?.Invoke(sdkError, agent);
        }

        public void OnLogout(BaseAccountAgent agent)
        {
            onLogout?.Invoke(agent);
        }

        public void OnSwitchUser(string loginParam, BaseAccountAgent agent)
        {
            onSwitchUser?.Invoke(loginParam, agent);
        }

        public void OnRealNameResult(string extra, string uid, BaseAccountAgent agent)
        {
            onRealNameResult?.Invoke(extra, uid, agent);
        }

        public void OnAddition(string extra, BaseAccountAgent agent)
        {
            onAddition?.Invoke(extra, agent);
        }
        
        public event Action<string> onDisAgreePrivacy;
        
        public void OnDisAgreePrivacy(string extra)
        {
            onDisAgreePrivacy?.Invoke(extra);
        }
        
        
        /// <summary>
        /// 玩家选择暂不更新 应用官方更新 内部版本更新
        /// </summary>
        public event Action<string> onCancelUpdate;

        /// <summary>
        /// 玩家选择暂不更新 应用官方更新 内部版本更新
        /// </summary>
        public void OnCancelUpdate(string extra)
        {
            onCancelUpdate?.Invoke(extra);
        }

        public event Action<ParamPay, PayState, SdkAgent> onPay;

        /// <summary>
        /// A Func event: with several subscribers, invoking it returns only the last handler's
        /// task.
        /// </summary>
        public event Func<long, Task<bool>> onQueryOrder;

        public event Action<ParamPay, SdkAgent> onRestoreSuccess;

        /// <summary>
        /// Private, so outside code reports outcomes through the four wrappers below, each of which
        /// fixes the PayState.
        /// </summary>
        void OnPay(ParamPay paramPay, PayState payState, BasePayAgent agent)
        {
            onPay?.Invoke(paramPay, payState, agent);
        }

        /// <summary>
        /// A handler must be subscribed before this is called. With none, onQueryOrder is null and
        /// the call throws.
        /// </summary>
        public async Task<bool> QueryOrder(long orderId)
        {
            return await onQueryOrder(orderId);
        }

        public void OnRestoreSuccess(ParamPay paramPay, BasePayAgent agent)
        {
            onRestoreSuccess?.Invoke(paramPay, agent);
        }

        public void OnPaySuccess(ParamPay paramPay, BasePayAgent agent)
        {
            OnPay(paramPay, PayState.Success, agent);
        }

        public void OnPayFail(ParamPay paramPay, BasePayAgent agent)
        {
            OnPay(paramPay, PayState.Fail, agent);
        }

        public void OnPayCancel(ParamPay paramPay, BasePayAgent agent)
        {
            OnPay(paramPay, PayState.Cancel, agent);
        }

        public void OnPayUnknown(ParamPay paramPay, BasePayAgent agent)
        {
            OnPay(paramPay, PayState.Unknown, agent);
        }

        public event Action<string, SdkAgent> onAdShow;

        public event Action<string, SdkAgent> onAdClose;

        public event Action<string, SdkAgent> onAdComplete;

        public event Action<string, SdkAgent> onAdClick;

        public event Action<string> onScreenShotNoPermission;

        public event Action<string> onDetectScreenShot;

        public event Action<string> onMediaChange;

        public event Action<string> onAudioFocus;

        public event Action<string> onSdkAccountIsNull;

        public event Action<string> onConfigurationChanged;

        public event Action<string> onDLCQueryResult;

        public event Action<string> onDLCPurchaseResult;

        public void OnAdShow(string placeId, BaseAdAgent agent)
        {
            this.onAdShow?.Invoke(placeId, agent);
        }

        public void OnAdClose(string placeId, BaseAdAgent agent)
        {
            this.onAdClose?.Invoke(placeId, agent);
        }

        public void OnAdClick(string placeId, BaseAdAgent agent)
        {
            this.onAdClick?.Invoke(placeId, agent);
        }

        public void OnAdComplete(string placeId, BaseAdAgent agent)
        {
            this.onAdComplete?.Invoke(placeId, agent);
        }

        public void OnScreenShotNoPermission(string extra)
        {
            this.onScreenShotNoPermission?.Invoke(extra);
        }

        public void OnDetectScreenShot(string extra)
        {
            this.onDetectScreenShot?.Invoke(extra);
        }

        public void OnMediaChange(string extra)
        {
            this.onMediaChange?.Invoke(extra);
        }

        public void OnAudioFocus(string extra)
        {
            this.onAudioFocus?.Invoke(extra);
        }

        public void OnConfigurationChanged(string extra)
        {
            this.onConfigurationChanged?.Invoke(extra);
        }

        /// <summary>
        /// The lambda reads onDLCQueryResult only when the delay ends, so subscribers added during
        /// the 500 ms still receive the result.
        /// </summary>
        public void OnDLCQueryResult(string extra)
        {
            Timer.Delay(500, _ =>
            {
                this.onDLCQueryResult?.Invoke(extra);
            }, this, ignoreTimeScale: true);
            
        }

        /// <summary>
        /// Same 500 ms deferral as the query result, with subscribers read when the delay ends.
        /// </summary>
        public void OnDLCPurchaseResult(string extra)
        {
            Timer.Delay(500, _ =>
            {
                this.onDLCPurchaseResult?.Invoke(extra);
            }, this, ignoreTimeScale: true);
            
        }
        
        /// <summary>
        /// A plain field rather than an event, so assigning it replaces any earlier handler.
        /// </summary>
        public Func<bool> isUmpFormRequired;

        public Action showUmpPrivacyForm;
        
        
        /// <summary>
        /// isUmpFormRequired must be assigned first. A null delegate throws here, and the same
        /// holds for showUmpPrivacyForm below.
        /// </summary>
        public bool IsUmpFormRequired()
        {
            return this.isUmpFormRequired();
        }
        
        public void ShowUmpPrivacyForm()
        {
            this.showUmpPrivacyForm();
        }
        
        public void OnSdkAccountIsNull(string extra)
        {
            this.onSdkAccountIsNull?.Invoke(extra);
        }
    }
}
