/*
 * Runs the "other settings" part of a settings or pause panel. Awake wires the buttons and
 * OnDestroy unwires them, and each OnEnable shows or hides sub-panels based on which scene manager
 * exists and whether mainland compliance applies. Gift-code exchange goes through AdvancedRequest,
 * which exchanges the code and then waits for a claim notification. Logout and return-to-title
 * both pass through an SDK hook that first offers a before-event to listeners and then runs the
 * real step. That step clears UI and resumes the game, then either uploads the save before loading
 * the entrance scene or changes scene directly.
 */
using System;
using Builtin.Common.Framework;
using Builtin.Common.Util;
using BraroNia.Infra.Messaging;
using BraroNia.Infra.Storage;
using BraroNia.Services.Accounts.RealName;
using BraroNia.Services.Accounts.Sdk;
using BraroNia.Services.Core;
using BraroNia.Services.Rus.Sdk;
using Coffee.UIExtensions;
using CoreKit.Agent;
using Extensions;
using Framework.Common;
using Framework.Common.UI;
using Framework.Common.Util;
using Framework.Id3Extensions;
using Framework.Language;
using Framework.RunTime.RealName;
using I2.Loc;
using Newtonsoft.Json;
using TEngine;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class UIOtherSetting : MonoBehaviour {
    /// <summary>
    /// When true, OnEnable hides the return panel while a TD scene manager exists and the return
    /// button skips its confirm dialog. When false, the panel is left as it is and a TD scene asks
    /// for confirmation first.
    /// </summary>
    public bool hideHandle = true;

    public InputField inputField;
    public Button keyBtn;
    public Button userProtBtn;
    public Button privateProtBtn;
    public Button adPersonalizedBtn;
    public Button serviceBtn;
    public Button returnTitleBtn;
    public Button cancellationBtn;
    public Button logOutBtn;
    public Button guestBindBtn;

    public Transform returnPanel;
    public Transform filingsPanel;
    public Transform otherPanel;
    public Transform protPanel;

    public Text joinTitle;
    
    private string _linkUrl = "https://jq.qq.com/?_wv=1027&k=example";
    private string _privacyPolicyUrl = "https://www.studio.example/en/privacynotice/privacy-policy";
    /// <summary>
    /// Set to true by the claim callback subscribed in Awake.
    /// </summary>
    private ReactiveProperty<bool> _waitNotificationFlag = new ReactiveProperty<bool>(false);
    private IDisposable _waitNotificationTimeout;
    /// <summary>
    /// Only ever set to true, in ReturnTitleHandle, so once a return starts, further return clicks
    /// on this instance are ignored.
    /// </summary>
    private bool _returning;
    
    private void Awake()
    {
        AddListener();
        // This handler is separate from the per-request listener that AdvancedRequest attaches in
        // OnKeyBtnClick.
        Generated.BraroNiaServiceExtension.onGiftCodeClaimAttachmentsCallback += OnGiftCodeClaimAttachmentsCallback;
        // The key button's parent is the whole gift-code row, so the entire row hides when gift
        // codes are disabled.
        keyBtn.transform.parent.gameObject.SetActive(!G.disableGiftCode);
        // Null arguments are fine because the handler ignores its parameters. Later it reruns on
        // the bind email and bind phone events.
        ShowGuestBindBtn(null, null);
    }

    void Start()
    {
        // The default of true means a player who never toggled the setting is shown as opted in.
        bool open = GameManager.Load<bool>("AdPersonalized",true);
        Builtin.Log.Debugger.Info($"AdPersonalized {open}");
        adPersonalizedBtn.GetComponentInChildren<Text>().text = Lang.T(open ?  "UI/OtherPanel/AdPersonalizedOpen" : "UI/OtherPanel/AdPersonalizedClose", "个性化广告");      
    }

    void ShowGuestBindBtn(string s,string s1)
    {
        bool guestLogin = SdkManager.IsGuestLogin();//是否游客登录
        bool bind = SdkManager.IsGuestBind();//是否绑定
        bool showMainCompliance = SdkManager.ShowMainlandCompliance();//是否大陆审核
        bool bindPhone = SdkManager.IsBindPhone();//是否绑定手机
        
        // Shown for an unbound guest, or under mainland compliance with no phone bound. For
        // example, a bound guest without a phone under mainland rules still sees it.
        guestBindBtn.gameObject.SetActive((guestLogin && !bind) || (showMainCompliance && !bindPhone));
    
    }

    /// <summary>
    /// Mirrors AddListener and is called from OnDestroy, so the static SdkEvents handlers stop
    /// calling into this component.
    /// </summary>
    void RemoveListener()
    {
        keyBtn.onClick.RemoveAllListeners();
        userProtBtn.onClick.RemoveAllListeners();
        privateProtBtn.onClick.RemoveAllListeners();
        adPersonalizedBtn.onClick.RemoveAllListeners();
        serviceBtn.onClick.RemoveAllListeners();
        returnTitleBtn.onClick.RemoveAllListeners();
        cancellationBtn.onClick.RemoveAllListeners();
        logOutBtn.onClick.RemoveAllListeners();
        guestBindBtn.onClick.RemoveAllListeners();

        SdkEvents.OnBindEmail -= ShowGuestBindBtn;
        SdkEvents.OnBindPhone -= ShowGuestBindBtn;
    }

    void AddListener()
    {
        keyBtn.onClick.AddListener(OnKeyBtnClick);
        userProtBtn.onClick.AddListener(OnUserProtClick);
        privateProtBtn.onClick.AddListener(OnPrivateProtClick);
        adPersonalizedBtn.onClick.AddListener(OnAdPersonalizedClick);
        serviceBtn.onClick.AddListener(OnServiceBtnClick);
        returnTitleBtn.onClick.AddListener(OnReturnTitleBtnClick);
        cancellationBtn.onClick.AddListener(AccountCancellationHandle);
        logOutBtn.onClick.AddListener(LogOutHandle);
        guestBindBtn.onClick.AddListener(OnGuestBindHandle);
        
        SdkEvents.OnBindEmail += ShowGuestBindBtn;
        SdkEvents.OnBindPhone += ShowGuestBindBtn;
    }

    private void OnGiftCodeClaimAttachmentsCallback(String message, String mime) {
        _waitNotificationFlag.Value = true;
    }

    void OnKeyBtnClick()
    {
        // The two lambdas let AdvancedRequest attach and detach its own listener on the claim
        // callback. AddTo(this) disposes the request when this component is destroyed.
        new AdvancedRequest(
            listener =>
            {
                Generated.BraroNiaServiceExtension.onGiftCodeClaimAttachmentsCallback += listener;
            },
            listener =>
            {
                Generated.BraroNiaServiceExtension.onGiftCodeClaimAttachmentsCallback -= listener;
            },
            1)
            .SendRequest<IResult<GiftInfo, ExchangeGiftCodeError>, GiftCodeAttachmentsResponse>(
                SdkManager.ExchangeGiftCode(inputField.text),
                result =>
                {
                    // A successful exchange tells AdvancedRequest to keep waiting for the claim
                    // notification rather than finish. A failure shows an error dialog and
                    // cancels.
                    if (result.IsOk())
                    {
                        return AdvancedRequest.CheckType.WaitClaimNotify;
                    }
                    else
                    {
                        // The message key embeds the returned status code, with generic text as
                        // the fallback for codes that have no entry.
                        SingletonClass<DialogController>.instance.ShowDialog(
                            Lang.T("Common/OperateError", "操作失败"),
                            Lang.T($"Common/GiftCodeErrorCode/{result.Error.StatusCode}", "兑换失败，请稍后重试"),
                            Lang.T("Common/Confirm", "确认"), "", false);
                        return AdvancedRequest.CheckType.Cancel;
                    }
                },
                SdkManager.ClaimGiftCodeAttachments(),
                null,
                () =>
                {
                    // The last callback passed to SendRequest; it shows a generic exchange-failure
                    // dialog with no status code.
                    SingletonClass<DialogController>.instance.ShowDialog(
                        Lang.T("Common/OperateError", "操作失败"),
                        Lang.T("Common/GiftCodeError", "兑换失败，请稍后重试"),
                        Lang.T("Common/Confirm", "确认"), "", false);
                }).AddTo(this);
    }

    private bool ShowPrivateProtBtn
    {
        get
        {
            // Read from the distro config on every access rather than cached.
            return CoreKit.Config.SdkConfigManager.gameConfig.Distro.AdditionalRules.ShowPrivacyPolicy;
        }
    }
    
    void OnUserProtClick()
    {
        // With the distro's privacy rule on, the SDK agreement page opens, and nothing happens if
        // that SDK object is null. Otherwise the privacy policy URL opens externally.
        if (ShowPrivateProtBtn)
        {
            if (SdkManager.agreement != null)
            {
                SdkManager.agreement.ShowPrivacyPage(32766,null);
            }
        }
        else
        {
            Application.OpenURL(_privacyPolicyUrl);
        }
    }
    
    void OnPrivateProtClick()
    {
        // Same branching as OnUserProtClick. UpdateStatusByChannel decides which of the two
        // buttons is visible.
        if (ShowPrivateProtBtn)
        {
            if (SdkManager.agreement != null)
            {
                SdkManager.agreement.ShowPrivacyPage(32766,null);
            }
        }
        else
        {
            Application.OpenURL(_privacyPolicyUrl);
        }
    }

    void OnAdPersonalizedClick()
    {
        // Flips the stored flag, relabels the button, persists the new value, then tells the ad
        // agent.
        bool open = GameManager.Load<bool>("AdPersonalized",true);
        open = !open;
        adPersonalizedBtn.GetComponentInChildren<Text>().text = Lang.T(open ?  "UI/OtherPanel/AdPersonalizedOpen" : "UI/OtherPanel/AdPersonalizedClose", "个性化广告");
        GameManager.Save("AdPersonalized", open);
        try
        {
            Builtin.Log.Debugger.Info("开始设置个性化广告：" + open);
            // The agent gets "0" when personalization is turned on and "1" when off. Exceptions
            // are only logged, so a failing agent leaves the saved choice in place.
            CoreKit.Agent.AgentHub.Instance.Ad.callSetAdPersonalized(open ?  "0" : "1");
            Builtin.Log.Debugger.Info("完成设置个性化广告：" + open);
        }
        catch (Exception e)
        {
            Builtin.Log.Debugger.Error(e.ToString());
        }

    }

    void OnServiceBtnClick()
    {
        // Mainland compliance selects the group link; every other case opens the community invite
        // link.
        if (SdkManager.ShowMainlandCompliance())
        {
            Application.OpenURL(_linkUrl);
        }
        else
        {
            Application.OpenURL("https://discord.com/invite/example/");
        }
    }
    
    /// <summary>
    /// 注销账号
    /// </summary>
    void AccountCancellationHandle()
    {
        // Removing before adding keeps exactly one subscription, even if the button is pressed
        // again before the callback arrives.
        SdkEvents.LogoutAction -= OnLogoutCallback;
        SdkEvents.LogoutAction += OnLogoutCallback;
        SdkManager.accountSdk.LogOff();
    }

    /// <summary>
    /// 注销回调
    /// </summary>
    void OnLogoutCallback(bool result)
    {
        // Unsubscribes whatever the result, so after a failed logoff another press is needed to
        // listen again.
        SdkEvents.LogoutAction -= OnLogoutCallback;
        if (result)
        {
            AudioManager.Instance.ClearSettingContent();
            GameManager.Instance.SceneManager_CMP.ChangeScene(EScene.Entrance);
        }
    }
    
    void LogOutHandle()
    {
        // Accessing the Loom instance makes sure it exists before the queued callback below uses
        // it.
        var _ = SingletonClass<Loom>.instance;
        SdkManager.CustomLogout(
            (doLogout) =>
            {
                // If no listener handles BeforeLogout, Request returns false and logout runs at
                // once. Otherwise doLogout runs on the main thread once a reply arrives, whatever
                // its value.
                if (!AsyncResultMessage<Events.BeforeLogout, bool>.Request(
                        (result =>
                        {
                            Loom.QueueOnMainThread(doLogout);
                        })))
                {
                    doLogout();
                }
            }, () =>
            {
                // Runs after the SDK logout finishes: it clears audio settings, returns to title
                // and broadcasts event_loginOut.
                AudioManager.Instance.ClearSettingContent();
                this.ReturnTitleHandle();
                GameEvent.Send(EventIds.event_loginOut);
            });
    }

    void OnGuestBindHandle()
    {
        SdkManager.GuestBind();
    }

    void OnReturnTitleBtnClick()
    {
        if (_returning)
        {
            return;
        }
        // Only a TD scene with hideHandle off asks for confirmation, because returning ends the
        // current progress. Confirming runs the same wrapper as the direct path.
        if (GameManager.Instance.SceneManager_TD && !hideHandle)
        {
            SingletonClass<DialogController>.instance.ShowDialog(
                "",
                Lang.T("Common/Setting/ConfirmContent", "返回标题界面，将终止当前游戏进度。"),
                Lang.T("Common/Confirm", "确认"),
                Lang.T("Common/Cancel", "取消"),
                true, false, false,
                () =>
                {
                    ReturnTitleWrapper();
                }
            );
            return;
        }
        ReturnTitleWrapper();
    }

    private void ReturnTitleWrapper()
    {
        var _ = SingletonClass<Loom>.instance;
        SdkManager.CustomReturnTitle(
            (doReturnTitle) =>
            {
                // Same BeforeReturnTitle handshake as logout: it runs directly when nobody handles
                // the request, otherwise it is queued on the main thread after the reply.
                if (!AsyncResultMessage<Events.BeforeReturnTitle, bool>.Request(
                        (result =>
                        {
                            Loom.QueueOnMainThread(doReturnTitle);
                        })))
                {
                    doReturnTitle();
                }
            }, ReturnTitleHandle);
    }

    void ReturnTitleHandle()
    {
        // Set first so clicks during the upload or the scene change are ignored.
        _returning = true;
        // Null-conditional because the TD scene manager may be absent here.
        GameManager.Instance.SceneManager_TD?.TdQuitAnalyticsTrack();

        UIManager.Instance.ClearAllUI();
        GameManager.Instance.GameResume();
        // In a CMP scene the scene change waits for event_UploadSaveToServerSuccess after the
        // upload. Because of the return, CMP takes precedence if both managers exist.
        if(GameManager.Instance.SceneManager_CMP)
        {
            GameEvent.AddEventListener(EventIds.event_UploadSaveToServerSuccess, EnterEntranceScene);
            GameManager.Instance.SceneManager_CMP.UploadSave();
            return;
        }


        if (GameManager.Instance.SceneManager_TD)
        {
            GameManager.Instance.SceneManager_TD.ChangeScene(EScene.Entrance);
            return;
        }
    }
    
    void EnterEntranceScene()
    {
        // Removes itself first so a later upload success does not switch scene again. It then
        // raises both logout callbacks before loading the entrance.
        GameEvent.RemoveEventListener(EventIds.event_UploadSaveToServerSuccess, EnterEntranceScene);
        AccountStateManager.Instance.Events.OnLogoutAction(true);
        LogoutManager.OnLogoutCallback(true);
        GameManager.Instance.SceneManager_CMP.ChangeScene(EScene.Entrance);
    }

    void OnEnable()
    {
        if (hideHandle)
        {
            // With hideHandle on, the return panel shows only outside a TD scene.
            returnPanel.gameObject.SetActive(!GameManager.Instance.SceneManager_TD);
        }
        bool showMainlandCompliance = SdkManager.ShowMainlandCompliance();
        UpdateStatusByChannel(showMainlandCompliance);
    }
    
    void UpdateStatusByChannel(bool showMainlandCompliance)
    {
        // The other panel shows only when a GameManager exists and has a CMP scene manager;
        // checking the instance first avoids using a missing one.
        bool show = GameManager.Instance && GameManager.Instance.SceneManager_CMP;
        otherPanel.transform.gameObject.SetActive(show);
        
        joinTitle.text = showMainlandCompliance ? Lang.T("UI/GamePausePanel/JoinTipMainLand") : Lang.T("UI/GamePausePanel/JoinTip");
        // Exactly one of the two protocol buttons is shown, chosen by mainland compliance.
        userProtBtn.gameObject.SetActive(showMainlandCompliance);
        privateProtBtn.gameObject.SetActive(!showMainlandCompliance);
        // Layout is rebuilt on the next frame, after the toggled children take effect, so the
        // filings panel's parent fits the buttons now shown.
        UpdateEx.NextFrameRun(() =>
        {
            filingsPanel.parent.transform.ForceChildLayoutUpdates(true);
            LayoutRebuilder.ForceRebuildLayoutImmediate(filingsPanel.parent.rectTransform());
        }); 
    }

    void OnDestroy()
    {
        // Unwires the buttons and the bind events.
        RemoveListener();
    }

}
