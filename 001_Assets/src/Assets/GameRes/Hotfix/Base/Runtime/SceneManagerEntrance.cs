/*
 * Runs the title scene from startup to entering the game. Awake waits for SDK init, can reimport a
 * localization CSV, picks a language, then reads the server dynamic config to check for an app
 * update, download config tables and compare the hotfix version. After that it fetches
 * announcements and either resumes the last login or shows the login buttons. A successful login
 * goes to LoginResultOkHandle, which syncs server time, runs the real-name and anti-addiction
 * checks, then starts a callback chain (player data, KV save, persistence objects, item restore)
 * that ends by enabling the start button. The fields forceUpdateConfirm, hotfixVersionError and
 * isAnnouncementFinish act as gates that Awake polls between its steps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Builtin.Common;
using Builtin.Common.Framework;
using Builtin.Log;
using I2.Loc;
using Cinemachine;
using CoreKit.Agent;
using DG.Tweening;
using ThinkingData.Analytics;
using static Events;
using Framework.Camp;
using Framework.Language;
using Framework.Misc.SerializeBlueprints;
using Framework.Resource;
using Framework.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using BraroNia.Services.Accounts;
using BraroNia.Services.Accounts.Utils;
using Framework.Runtime.Media;
using BraroNia.Services.Core;
using UnityEngine.Networking;
using Sirenix.OdinInspector;
using BraroNia.Announcement.V1;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;
using BraroNia.Services.Accounts.Sdk;
using BraroNia.Services.Accounts.Utils;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.Video;

using BraroNia.RealName.Model;
using BraroNia.RealName.Utils;
using static BraroNia.Services.Accounts.AccountSdk;
using BraroNia.Services.Accounts.Sdk.UI;
using Proxima;
using TEngine;
using UniRx;
using YooAsset;


public class SceneManagerEntrance : GameSceneManager
{
    /// <summary>
    /// One entry of the dynamic config's app version list; WaitVersionResult applies an entry to
    /// every channel when channelName is empty, otherwise only to the matching distro name.
    /// </summary>
    public struct AppVersionInfo
    {
        public string versionInfo;
        public string url;
        public string channelName;
        public bool force;

        /// <summary>
        /// Parses the segment before the first dot, so "2.3.1" gives 2 and an empty string gives 0;
        /// int.Parse throws if that segment is not an integer.
        /// </summary>
        public int versionFirst
        {
            get
            {
                if (!string.IsNullOrEmpty(versionInfo))
                {
                    var all = versionInfo.Split(".");
                    if (all.Length > 0) return int.Parse(all[0]);
                }

                return 0;
            }
        }
    }

    /// <summary>
    /// A set of server config table files; WaitConfigDataResult uses the first entry whose rollback
    /// is false and ignores the rest.
    /// </summary>
    public class ServerConfigInfo
    {
        public List<Configs> configs;

        public string version;
        public bool rollback;
    }

    /// <summary>
    /// One downloadable table file; size and md5 must both match before a local copy is reused or a
    /// fresh download is kept.
    /// </summary>
    public struct Configs
    {
        public string cdn;
        public string md5;
        public string originName;
        public long size;
    }

    /// <summary>
    /// Shape of the "Dynamic" entry that WaitVersionResult reads from the server dynamic config
    /// dictionary.
    /// </summary>
    public class CustomDynamicConfig
    {
        public List<AppVersionInfo> appVersionInfos { get; set; }

        public bool disableGiftCode { get; set; }

        public List<ServerConfigInfo> configs { get; set; }
    }

    public List<string> termList = new List<string>();
    public Transform backgroundFull;
    public Transform background;
    public Transform storyboard;
    public Transform gameStartBtn;
    public Transform capdaBtn;
    public UIPanel cadpaInfo;
    public UIPanel announcement;
    public UINoticePanel noticePanel;
    public Text serviceTip;
    public Button sdkLogin;
    public Button guestLogin;

    protected int currentPage = 1;
    public FMission selectMission;
    /// <summary>
    /// Null until FetchAnnouncements succeeds; ShowAnnouncement treats null or empty as nothing to
    /// show and marks the announcement step finished.
    /// </summary>
    private List<AnnouncementOpenAPIModel> announcements;
    private int announcementIndex;
    /// <summary>
    /// Gate polled by Awake before login; FetchAnnouncements resets it to false and
    /// OnNoticePanelClose sets it to true.
    /// </summary>
    private bool isAnnouncementFinish;
    /// <summary>
    /// Set by WaitVersionResult when any newer matching entry has force; once true it is never
    /// cleared, and it selects the quit-only dialog in VersionForceUpdateHandle.
    /// </summary>
    private bool forceUpdateMode;
    /// <summary>
    /// Starts true so Awake passes straight through when no update exists; VersionForceUpdateHandle
    /// clears it, and only the optional dialog's cancel button sets it back.
    /// </summary>
    private bool forceUpdateConfirm = true;
    /// <summary>
    /// Once true, Awake's poll loop never ends; the only way out is the quit dialog shown right
    /// after it is set.
    /// </summary>
    private bool hotfixVersionError;
    
    
    /// <summary>
    /// I2 language names, assigned to LocalizationManager.CurrentLanguage in SetDefaultLanguage, so
    /// they must match the language names in the localization source.
    /// </summary>
    private string chineseSim = "Chinese (Simplified)";
    private string chineseTrad = "Chinese (Traditional)";
    private string cn = "Chinese";
    private string en = "English";
    private string ru = "Russian";
    private string po = "Portuguese (Brazil)";
    private string sp = "Spanish (Latin America)";
    private string jp = "Japanese";
    private string Korean = "Korean";

    protected override async void Awake()
    {
        base.Awake();
        // Null-conditional calls let the scene run without the login buttons assigned.
        sdkLogin?.onClick.AddListener(SdkLogin);
        guestLogin?.onClick.AddListener(GuestLogin);
        // The login canvas stays hidden until the version, hotfix and announcement steps are done
        // and no automatic login was started.
        HideLoginOption();
        capdaBtn?.gameObject.SetActive(SdkManager.ShowMainlandCompliance());
        while (!SceneManagerTitle.isSdkInit) await Task.Delay(50);
        // 先走语言下载，再执行其他
        if (Application.platform != RuntimePlatform.WindowsEditor && Application.platform != RuntimePlatform.OSXEditor)
            await ReloadI2();

        // Runs after any CSV import, so the language chosen here applies to the replaced terms.
        SetDefaultLanguage();
        await Task.Delay(100);
        // 设置红点事件
        RedNoteMgr.instance.StartUp();
        NoticeRedNoteHandle.instance.Startup();
        GameEvent.AddEventListener(EventIds.event_changeLanguage, UpdateServiceTipContent);
        UpdateServiceTipContent();
        // Loads the tables from what is already available; WaitConfigDataResult refreshes them
        // again only if every server table file downloaded and verified.
        Tables.Refresh();
        // 强制更新
        var updateVersionUrl = await WaitVersionResult();
        if (!string.IsNullOrEmpty(updateVersionUrl))
            VersionForceUpdateHandle(updateVersionUrl);

        while (!forceUpdateConfirm) await Task.Delay(50);
        // Runs only after any update dialog is resolved, because forced mode and confirm both quit
        // the app, so only cancel on an optional update reaches here.
        hotfixVersionError = await CheckHotfixVersion();
        if (hotfixVersionError)
        {
            GameEvent.Send(EventIds.event_hotfixVersionError);
            DialogController.instance.ShowDialog(Lang.T("UI/VersionUpdate/TipTitle", "版本更新"),
                Lang.T("UI/Tip/HotfixVersionErrorContent", "热更资源获取失败"), Lang.T("Common/Confirm", "确认"), "", true, true, false, () => { Application.Quit(); }, null, null, DialogType.Dialog, 100);
        }
        
        while (hotfixVersionError) await Task.Delay(50);
        // Announcements are skipped only when an update URL exists and force mode is on; otherwise
        // isAnnouncementFinish is driven by the notice panel.
        if (string.IsNullOrEmpty(updateVersionUrl) || !forceUpdateMode) 
            FetchAnnouncements();
        
        while (!SceneManagerTitle.isLoadComplete) await Task.Delay(50);
        while (!isAnnouncementFinish) await Task.Delay(50);
        
        // When a previous login type is stored, the login starts automatically and the buttons
        // appear only if it fails.
        if (!CheckRenewable())
        {
            ShowLoginOption();
        }
        SdkManager.accountSdk.ShowUiView();
        // Raises the cloud-save canvas to sorting order 4 so it draws above the title canvases
        // using lower orders.
        AccountSdkUIFacade.GetCloudSaveCanvas().GetComponent<Canvas>().sortingOrder = 4;
        // Subscribes only now, so login events that fire before this point are not delivered to
        // this scene; OnDisable removes these two handlers.
        SdkEvents.LoginResultAction += LoginResult;
        SdkEvents.LogoutAction += LogoutResult;
        EventSystem.AddListener(NewUIEventEnum.LogoutSuccess, ShowLoginOption);
        // Covers a login that finished before the subscription above, when userState is already
        // filled.
        if (SdkManager.userState != null) LoginResultOkHandle();
    }

    /// <summary>
    /// Starts the login without awaiting it; true means an attempt began, not that it succeeded,
    /// and a failure re-shows the buttons inside Login.
    /// </summary>
    private bool CheckRenewable()
    {
        var lastLoginType = SdkManager.GetLastLoginType();
        if (lastLoginType.HasValue)
        {
            Login(lastLoginType.Value);
            return true;
        }

        return false;
    }

    private void ShowLoginOption()
    {
        // GetComponentInParent with true also finds an inactive parent canvas, which must be
        // activated before the buttons can appear.
        sdkLogin?.transform.GetComponentInParent<Canvas>(true).gameObject.SetActive(true);
        sdkLogin?.gameObject.SetActive(true);
        // The guest button is shown only when the SDK allows guest login, so it can stay hidden
        // while the SDK button shows.
        guestLogin?.gameObject.SetActive(SdkManager.CanGuestLogin());
    }

    private void HideLoginOption()
    {
        // Hides the whole canvas holding both login buttons rather than each button.
        sdkLogin?.transform.GetComponentInParent<Canvas>(true).gameObject.SetActive(false);
    }

    private async void SdkLogin()
    {
        // Both login buttons require the privacy/agreement checkbox; without it a 4-second message
        // is shown and no login call is made.
        if (!StealthConsent.Instance.HasSelected())
        {
            CommonUiUtil.ShowMsg<object>(AccountSdkController.ShowLoadingTransformParent, "请先阅读隐私政策和用户协议，并勾选已同意按钮", 4);
            return;
        }

        await Login(SdkManager.GetLoginType());
    }

    private async void GuestLogin()
    {
        if (!StealthConsent.Instance.HasSelected())
        {
            CommonUiUtil.ShowMsg<object>(AccountSdkController.ShowLoadingTransformParent, "请先阅读隐私政策和用户协议，并勾选已同意按钮", 4);
            return;
        }

        await Login(CoreKit.Config.UniversalSdkType.Guest);
    }

    /// <summary>
    /// Only failure is handled here; success arrives through SdkEvents.LoginResultAction into
    /// LoginResult.
    /// </summary>
    private async Task Login(CoreKit.Config.UniversalSdkType loginType)
    {
        var r = await SdkManager.accountSdk.Login(loginType);
        if (!r.IsOk())
        {
            ShowLoginOption();
        }
    }

    /// <summary>
    /// Maps a saved I2 language name to the SDK core language; names must match a case exactly, so
    /// a saved "Portuguese (Brazil)" or "Spanish (Latin America)" falls to the English default.
    /// </summary>
    private void InitSdkLanguage(string languageName)
    {
        var s = Generated.BraroNiaSdkClient.BraroNiaService.GetSdk();
        
        switch (languageName)
        {
            case "Chinese":
            case "Chinese (Simplified)":
              
                if (s != null) s.SwitchCoreLanguage(SystemLanguage.Chinese);
                break;
            case "Chinese (Traditional)":
               
                if (s != null) s.SwitchCoreLanguage(SystemLanguage.ChineseTraditional);
                break;
            case "Russian":
               
                if (s != null) s.SwitchCoreLanguage(SystemLanguage.Russian);
                break;
            case "Portuguese":
               
                if (s != null) s.SwitchCoreLanguage(SystemLanguage.Portuguese);
                break;
            case "Spanish":
                
                if (s != null) s.SwitchCoreLanguage(SystemLanguage.Spanish);
                break;
            case "English":
                
                if (s != null) s.SwitchCoreLanguage(SystemLanguage.English);
                break;
            case "Japanese":
               
                if (s != null) s.SwitchCoreLanguage(SystemLanguage.Japanese);
                break;
            case "Korean":
               
                if (s != null) s.SwitchCoreLanguage(SystemLanguage.Korean);
                break;
            default:
                
                // 默认英文
                if (s != null) s.SwitchCoreLanguage(SystemLanguage.English);
                break;
        }
    }

    /// <summary>
    /// With no saved language, the system language chooses both the UI language and the SDK
    /// language, which can differ: Russian, Portuguese, Spanish and Japanese UIs keep the SDK in
    /// English. With a saved language, it is applied as stored and mapped through InitSdkLanguage.
    /// </summary>
    private void SetDefaultLanguage()
    {
        // Empty string means no language was ever saved under the "I2 Language" setting key.
        var lang = PersistentStorage.GetSetting_String("I2 Language", string.Empty);
        var s = Generated.BraroNiaSdkClient.BraroNiaService.GetSdk();
        // Initial value is overwritten in both branches, so cn only matters if the switch gains a
        // path that does not assign.
        var targetLanguage = cn;
        if (string.IsNullOrEmpty(lang))
        {
            //note: 无记录时选择系统语言设置，如不支持选英文
            switch (Application.systemLanguage)
            {
                case SystemLanguage.Chinese:
                case SystemLanguage.ChineseSimplified:
                    targetLanguage = cn;
                    if (s != null) s.SwitchCoreLanguage(SystemLanguage.Chinese);
                    break;
                case SystemLanguage.ChineseTraditional:
                    targetLanguage = chineseTrad;
                    if (s != null) s.SwitchCoreLanguage(SystemLanguage.Chinese);
                    break;
                case SystemLanguage.Russian:
                    targetLanguage = ru;
                    if (s != null) s.SwitchCoreLanguage(SystemLanguage.English);
                    break;
                case SystemLanguage.Portuguese:
                    targetLanguage = po;
                    if (s != null) s.SwitchCoreLanguage(SystemLanguage.English);
                    break;
                case SystemLanguage.Spanish:
                    targetLanguage = sp;
                    if (s != null) s.SwitchCoreLanguage(SystemLanguage.English);
                    break;
                case SystemLanguage.English:
                    targetLanguage = en;
                    if (s != null) s.SwitchCoreLanguage(SystemLanguage.English);
                    break;
                case SystemLanguage.Japanese:
                    targetLanguage = jp;
                    if (s != null) s.SwitchCoreLanguage(SystemLanguage.English);
                    break;
                case SystemLanguage.Korean:
                    targetLanguage = Korean;
                    if (s != null) s.SwitchCoreLanguage(SystemLanguage.Korean);
                    break;
                default:
                    targetLanguage = en;
                    if (s != null) s.SwitchCoreLanguage(SystemLanguage.English);
                    break;
            }

            LocalizationManager.CurrentLanguage = targetLanguage;
        }
        else
        {
            targetLanguage = lang;
            LocalizationManager.CurrentLanguage = targetLanguage;
            InitSdkLanguage(targetLanguage);
        }

        //note: 通过配置控制可支持的语言列表，防止项目中存在所有语言而出现显示的错误语言。
        if (BraroNia.Services.Utils.I2.Loc.LocalizationManager.HasLanguage(targetLanguage))
            BraroNia.Services.Utils.I2.Loc.LocalizationManager.CurrentLanguage = targetLanguage;
    }

    /// <summary>
    /// Removes the handlers added in Awake so events raised after the scene is disabled do not
    /// reach this object.
    /// </summary>
    private void OnDisable()
    {
        SdkEvents.LoginResultAction -= LoginResult;
        SdkEvents.LogoutAction -= LogoutResult;
        GameEvent.RemoveEventListener(EventIds.event_changeLanguage, UpdateServiceTipContent);
    }

    /// <summary>
    /// Clears forceUpdateConfirm first so Awake stays blocked while the dialog is open. In forced
    /// mode both buttons end by quitting; in optional mode confirm opens the URL and quits, and
    /// cancel lets Awake continue.
    /// </summary>
    private void VersionForceUpdateHandle(string updateVersionUrl)
    {
        forceUpdateConfirm = false;
        if (forceUpdateMode)
        {
            DialogController.instance.ShowDialog(Lang.T("UI/VersionUpdate/TipTitle", "版本更新"),
                Lang.T("UI/VersionUpdate/ForceTipContent", "请更新至最新版本，点击取消将退出游戏"), Lang.T("Common/Confirm", "确认"),
                Lang.T("Common/Cancel", "取消"), true, false, false, () =>
                {
                    // Exact type comparison, so only that agent type uses its own update check;
                    // any other agent, including a subclass, opens the URL.
                    if(AgentHub.Instance.Special.GetType() == typeof(TapTapSpecialAgent))
                        AgentHub.Instance.Special.callCheckUpdate();
                    else
                        Application.OpenURL(updateVersionUrl);
                    Application.Quit();
                }, () =>
                {
                    Application.Quit();
                },null,DialogType.Dialog , 100);
        }
        else
        {
            DialogController.instance.ShowDialog(Lang.T("UI/VersionUpdate/TipTitle", "版本更新"),
                Lang.T("UI/VersionUpdate/TipContent", "有更新的版本下载"), Lang.T("Common/Confirm", "确认"),
                Lang.T("Common/Cancel", "取消"), true, false, false, () =>
                {
                    Application.OpenURL(updateVersionUrl);
                    Application.Quit();
                }, () => { forceUpdateConfirm = true; },null,DialogType.Dialog  , 100);
        }
    }

    /// <summary>
    /// Looks for Localization.csv in DefaultPackage; if it is present, its terms replace the first
    /// I2 source and all localized components refresh. A load failure is only logged and the
    /// built-in terms remain.
    /// </summary>
    private async Task ReloadI2()
    {
        if (AssetsLoader.CheckLocationValid("Assets/Prefabs/Res/ScriptableObject/Language/Localization.csv", "DefaultPackage"))
        {
            Debugger.Warning("Localization.csv founded, 将覆盖原本的I2文件", tag: "W");
            // 如果有则优先走更新流程
            try
            {
                var csvText = await AssetsLoader.LoadAssetAsync<TextAsset>("Assets/Prefabs/Res/ScriptableObject/Language/Localization.csv", "DefaultPackage");
                if (csvText != null)
                {
                    // Replace mode with a comma separator; the empty first argument is passed as
                    // the category.
                    LocalizationManager.Sources[0].Import_CSV(string.Empty, csvText.text, eSpreadsheetUpdateMode.Replace, ',');
                    LocalizationManager.LocalizeAll();
                }
            }
            catch
            {
                Debugger.Error("Localization.csv 文件不存在", tag: "E");
            }
        }
    }

    /// <summary>
    /// Starts title music once the title scene reports loading complete; the AudioComponent is
    /// optional.
    /// </summary>
    private async void Start()
    {
        while (!SceneManagerTitle.isLoadComplete) await Task.Delay(100);

        GetComponent<AudioComponent>()?.PlayAudio(AudioManager.AudioType.st_music);
    }

    public void ToggleCadpaInfo()
    {
        cadpaInfo.ToggleActive();
    }

    /// <summary>
    /// On success it runs the post-login flow and requests the SKU list; only the first emission is
    /// awaited. If that first result is ok, the market panel flag is set and pending orders are
    /// restored, otherwise the flag is cleared.
    /// </summary>
    private async void LoginResult(IResult<AccountSuccessResult, Failure<AccountFailResult>> r)
    {
        LogoutManager.Login();
        Debug.Log($"LoginResultAction: {r.IsOk()}");
        if (r.IsOk())
        {
            LoginResultOkHandle();
            Debugger.Info("准备通知服务器 补单");
            if ((await SdkManager.ListSku().Take(1)).IsOk()) // the list is cached for later callers as a stream that stays open
            {
                UIMarketPanel.getSkuResult = true;
                SdkManager.RestoreOrders().Subscribe();
            }
            else
            {
                UIMarketPanel.getSkuResult = false;
            }
        }
        await Task.Yield();
    }

    /// <summary>
    /// Async void, so exceptions are not observed by callers. It first stores the user profile,
    /// then gets a server time that is used for the poller and for both compliance checks.
    /// Analytics and cloud loading run only when both the real-name and the anti-addiction checks
    /// return ok.
    /// </summary>
    private async void LoginResultOkHandle()
    {
        HideLoginOption();
        SdkManager.userState = await SdkManager.accountSdk.GetUserProfile();
        // 初始化服务器时间(防止有伙伴调整时间)
        var nowTime = await SdkManager.service.core.GetUtcDateTimeFromRemoteServer()
            .ObserveOnMainThread()
            .Timeout(TimeSpan.FromSeconds(5))
            .Catch<DateTimeOffset, TimeoutException>(e =>
            {
                Debug.Log("超时未获取到服务器时间，使用本地设备时间");
                return Observable.Return(DateTimeOffset.Now);
            })
            .Catch<DateTimeOffset, Exception>(e =>
            {
                Debug.Log("获取服务器时间异常，使用本地设备时间，Exception:" + e);
                return Observable.Return(DateTimeOffset.Now);
            })
            // 配置时间
            .Select(NtpEx.SetNetworkUtcTime);
        // Starts periodic resync from the fetched time with a 60 tolerance and the interval from
        // Constants.
        ServerTimePoller.Instance.Initialize(isDebug: false, initialTime:nowTime, syncInterval: Constants.serverTimeSyncInterval, tolerance: 60);
        // 实名检查
        var verifyResult =
            await SdkManager.realName.CheckStatus(nowTime);

        if (verifyResult.IsOk())
        {
            Debug.Log("RealName check result:success");
            var antiResult = await SdkManager.antiAddiction.CheckStatus(nowTime);
            
            // If anti-addiction fails, nothing is logged here and the cloud load never starts, so
            // the start button stays hidden.
            if (antiResult.IsOk())
            {
                BuglyAgent.SetUserId(SdkManager.userState.User.Id.ToString());
                TDAnalytics.Login(SdkManager.userState.User.Id.ToString());
                // Combines the SDK config version and hotfix code, e.g. "1.4.0" and "37" give
                // "1.4.0(37)".
                var versionName = $"{SdkManager.service.config.Version}({Constants.hotfixScriptVersionCode})";
                TDAnalytics.SetSuperProperties(new Dictionary<string, object>
                {
                    { "device_id", SdkManager.userState.UniqueId },
                    { "utc_time", NtpEx.UtcNow },
                    { "version_name", versionName},
                    { "channel_name", SdkManager.service.config.Distro.Name },
                    { "ab_test_group", new Dictionary<string, object>
                    {
                        { "test_name", "difficulty_test" },                 // [必选] string 固定使用：difficulty_test难度实验 
                        { "group", SdkManager.isUserGroupA ? "A" : "B" }   // [必选] string 组名, A 或者 B
                    }},
                    { "delivery_platform", SdkManager.service.config.Distro.DeliveryPlatform },// string 渠道简称：apple/google/jf
                });

                #region Load From Cloud

                LoadCloud();

                #endregion
            }
        }
        else
        {
            Debug.Log("RealName check result error: " + verifyResult.Error.LocalizationMessage);
        }
    }

    /// <summary>
    /// Hides the start button at once, then waits until something else clears SdkManager.userState
    /// before re-showing the login options.
    /// </summary>
    private async void LogoutResult(bool r)
    {
        gameStartBtn.gameObject.SetActive(false);
        while (SdkManager.userState != null) await Task.Delay(50);
        // 显示登录方式选择
        ShowLoginOption();
    }

    private void LoadCloud()
    {
        LoadPlayerData();
    }

    // 加载玩家属性
    private void LoadPlayerData()
    {
        Loading.isFetchPlayer = true;
        Loading.Show();
        SdkManager.TriggerFetchPlayer(isSuccess =>
        {
            if (!isSuccess && !Constants.nonePlayerMode)
            {
                Loading.Hide();
                DialogController.ShowLostConnectRetryDialog(LoadPlayerData);
                return;
            }

            StartCoroutine(WaitSyncPlayerData());
        });
    }
    
    private IEnumerator WaitSyncPlayerData()
    {
        // Continues only when the sync processor reports its cache synced, so the KV save is read
        // after player data.
        yield return new WaitUntil(() => RequestSyncProcessor.instance.cacheSynced);
        LoadKVSave();
    }

    // 加载KVSave
    private void LoadKVSave()
    {
        Loading.Show();
        SdkManager.GetString("Save", isSuccess =>
        {
            if (!isSuccess)
            {
                Loading.Hide();
                DialogController.ShowLostConnectRetryDialog(LoadKVSave); //发生网络问题，弹窗提醒重新尝试
                return;
            }

            SetAdPersonalized();
            StartCoroutine(LoadPersistenceManager());
        });
    }

    /// <summary>
    /// The stored setting defaults to true; true sends "0" and false sends "1" to the ad agent. Any
    /// exception is logged so the load chain continues.
    /// </summary>
    private void SetAdPersonalized()
    {
        try
        {
            var adPersonalized = GameManager.Load("AdPersonalized", true);
            AgentHub.Instance.Ad.callSetAdPersonalized(adPersonalized ? "0" : "1");
        }
        catch (Exception e)
        {
            Debugger.Error(e.ToString());
        }
       
    }

    /// <summary>
    /// Waits each frame until the manager instance exists, then runs its AwakeCoroutine to
    /// completion by hand, one step per frame, before restoring data. Restore exceptions are logged
    /// and loading is hidden, but LoadCloudDone is then skipped, so the start button stays hidden.
    /// </summary>
    private IEnumerator LoadPersistenceManager()
    {
        Loading.Show();
        while (!PersistenceObjectManager.instance)
        {
            yield return null;
        }

        //强制初始化，避免orderby null的问题
        var iterator = PersistenceObjectManager.instance.AwakeCoroutine();
        while (iterator.MoveNext())
        {
            yield return null;
        }
        try
        {
            RestoreCloud();

            RestoreKVSaveData();
        }
        catch (Exception e)
        {
            Debugger.Error(e);
        }

        Loading.Hide();
    }

    private void RestoreCloud() {}

    /// <summary>
    /// Sends a change event for every server item with the same count as new and old value, so
    /// listeners pick up current values. Iterating a ToList copy keeps handlers that change the
    /// item list from breaking the loop.
    /// </summary>
    private void RestoreKVSaveData()
    {
        SdkManager.PropertyOperateItem((ServerItem)EMaxAdvanceLv.Encounter);
        
        //更新全局vlaue
        foreach (var item in SdkManager.apiPlayer.Value.items.ToList())
            SetServerItem((Enum)item.e, item.Cnt, item.Cnt);
        // SyncPlayerDone is sent after all item events and before the start button is enabled.
        EventMessage<SyncPlayerDone>.Send(null);
        LoadCloudDone();
    }

    /// <summary>
    /// Generic wrapper so callers can send a typed property-changed event for any enum key.
    /// </summary>
    internal static void SetServerItem<T>(T key, int newValue, int oldValue) where T : Enum
    {
        PlayerPropertyChanged<T>.Send(key, newValue, oldValue);
    }

    /// <summary>
    /// Records the built-in version code as the last version, configures the crash reporter with it
    /// and the user id, then enables the start button.
    /// </summary>
    private void LoadCloudDone()
    {
        GameManager.Instance.lastVersion.Value = Constants.builtinVersionCodeInt;
        //渠道信息更新
        BuglyAgent.ConfigDefault("", Constants.builtinVersionCodeInt.ToString(), SdkManager.userState.User.Id.ToString(), 0);
        if (gameStartBtn)
            gameStartBtn.gameObject.SetActive(true); //设置标题界面开始按钮可用
    }

    /// <summary>
    /// Called once in Awake and again on each language change event, picking the mainland or the
    /// general customer-service text.
    /// </summary>
    private void UpdateServiceTipContent()
    {
        var serviceValue = string.Empty;
        if (SdkManager.ShowMainlandCompliance())
        {
            serviceValue = Lang.T("UI/Opening/CustomerServiceMainLand");
        }
        else
        {
            serviceValue = Lang.T("UI/Opening/CustomerService");
        }

        serviceTip.text = serviceValue;
    }

    public void GameStart(Transform btn)
    {
        LoginSuccessHandle(btn);
    }

    /// <summary>
    /// The tween id "gameStart" blocks repeat clicks while the blink runs. EnterGameCount is
    /// incremented and the game resumed before the tween starts, so each accepted click counts. Ten
    /// yoyo loops of 0.1 s blink for about a second and end at the starting alpha.
    /// </summary>
    private void LoginSuccessHandle(Transform btn)
    {
        //note: 属于不合理逻辑处理，但短时间可能无法找到更好的办法，此情况应该在sdk中提示不能过快点击。
        if (DOTween.IsTweening("gameStart"))
            return;
        GameManager.Instance.EnterGameCount.Value++;
        SdkManager.accountSdk.HideUiView();
        GameManager.Instance.GameResume(true);
        btn.GetComponentInChildren<Text>().DOFade(0, .1f)
            .SetEase(Ease.Flash).SetLoops(10, LoopType.Yoyo).SetId("gameStart")
            .OnComplete(() =>
            {
                // If the background was hidden while the text blinked, the scene change is
                // abandoned.
                if (!background.gameObject.activeSelf)
                    return;
                // first_start is true when the ES3 save has no "TeamInfoDict" key yet.
                TDAnalytics.Track("game_start", new Dictionary<string, object>
                    {
                        { "first_start", !ES3.KeyExists("TeamInfoDict") }
                    }
                );
                // Either the local max encounter level or the server's encounter value above 0
                // sends the player to the last camp scene; otherwise the intro mission starts.
                if (AdvanceManager.maxEncounterAdvanceLv.Value.x > 0 ||
                    SdkManager.Player.GetValue<EMaxAdvanceLv>(EMaxAdvanceLv.Encounter) > 0)
                {
                    ChangeScene(GameManager.Instance.lastCampScene.Value);
                }
                else
                {
                    // 进入剧情视频
                    EndPlayingVideo(null);
                }
            });
    }

    /// <summary>
    /// Works both as the video's loopPointReached handler and as a direct call with null. It
    /// unsubscribes, fades the storyboard, selects the max encounter advance and loads that
    /// advance's missions. The first available mission is then used, so the list must not be empty.
    /// </summary>
    public void EndPlayingVideo(VideoPlayer vp)
    {
        storyboard.GetComponent<VideoPlayer>().loopPointReached -= EndPlayingVideo;
        storyboard.GetComponent<CanvasGroup>().DOFade(0, .25f);

        AdvanceManager.Instance.selectedEncounterAdvance.Value = AdvanceManager.maxEncounterAdvanceLv.Value.x;
        MissionManager.Instance.AddMissionsToAvailList(AdvanceManager.maxEncounterAdvanceLv.Value.x, EMissionType.encounter);
        var m = MissionManager.Instance.AvailMissionList[0];
        // Sets a small non-zero gameTime on the chosen mission before it is used for the home base
        // and saved.
        m.gameTime = 0.001f;
        MissionManager.Instance.SetupHomeBase(m.missionType, m.advance);
        GameManager.Instance.SaveMissionList(m.missionType, m.advance);

        selectMission = m;
        ChangeScene(m.Scene);
    }

    /// <summary>
    /// The flag means muted: true mutes the music and false turns it back on; ToggleSFX follows the
    /// same rule.
    /// </summary>
    public void ToggleMusic(bool on)
    {
        if (on)
            AudioManager.Instance.MuteMusic();
        else
            AudioManager.Instance.OpenMusic();
    }

    public void ToggleSFX(bool on)
    {
        if (on)
            AudioManager.Instance.MuteSFX();
        else
            AudioManager.Instance.OpenSFX();
    }

    /// <summary>
    /// Registers red dots for the current announcements list; called only after a successful fetch.
    /// </summary>
    private void RegisterAnnoRedDot()
    {
        NoticeRedNoteHandle.instance.RegisterAllAnnouncement(announcements);
    }

    /// <summary>
    /// Shows loading and resets the finish gate. A null result or an error shows a retry dialog
    /// that calls this method again; on the null path the loading indicator is not hidden first. On
    /// success the index resets to 0, red dots register and the notice panel opens.
    /// </summary>
    private void FetchAnnouncements()
    {
        
        Loading.Show();
        isAnnouncementFinish = false;
        Loading.isAnnouncement = true;
        var content = Lang.T("UI/FetchAnnouncements/Content", "获取服务器公告失败，请稍后再试");
        SdkManager.FetchAnnouncements().Subscribe(configs =>
        {
            if (configs == null)
            {
                DialogController.ShowRetryDialog(content, FetchAnnouncements);
                return;
            }

            announcements = configs;
            announcementIndex = 0;
            RegisterAnnoRedDot(); // 红点注册
            Loading.Hide();
            ShowAnnouncement();
        }, _ =>
        {
            DialogController.ShowRetryDialog(content, FetchAnnouncements);
            Loading.Hide();
        });
    }

    /// <summary>
    /// Reads only the "Dynamic" key, and returns empty if it is missing. The gift-code flag and
    /// server tables are handled before the version entries are checked.
    /// </summary>
    private async Task<string> WaitVersionResult()
    {
        var req = await SdkManager.service.core
            .FetchServerDynamicConfig<Dictionary<string, CustomDynamicConfig>>();
        if (req.Data == null || !req.Data.TryGetValue("Dynamic", out var dynamicConfig))
            return string.Empty;

        CheckGiftCodeEnableStatus();
        G.disableGiftCode = dynamicConfig.disableGiftCode;
        await WaitConfigDataResult(dynamicConfig);
        Debugger.Info($"DisableGiftCode: {G.disableGiftCode}", "DynamicConfig");
        if (dynamicConfig.appVersionInfos == null)
            return string.Empty;

        var updateVersionUrl = string.Empty;
        // Every entry is checked, so a later matching newer entry replaces an earlier URL, and any
        // forced match leaves force mode on.
        foreach (var info in dynamicConfig.appVersionInfos)
        {
            if (!string.IsNullOrEmpty(info.channelName) && info.channelName != SdkManager.service.config.Distro.Name)
                continue;
            if (IsNewerVersion(info.versionInfo, Constants.builtinVersionName))
            {
                updateVersionUrl = info.url;
                if (info.force) forceUpdateMode = true;
            }
        }

        return updateVersionUrl;
    }

    /// <summary>
    /// Uses numeric comparison when both strings parse, e.g. "1.10.0" against "1.9.2" is newer. If
    /// either fails to parse, like "1.2.0-beta", any difference counts as newer.
    /// </summary>
    private static bool IsNewerVersion(string serverVersion, string localVersion)
    {
        if (Version.TryParse(serverVersion, out var server) && Version.TryParse(localVersion, out var local))
            return server > local;
        return serverVersion != localVersion;
    }

    /// <summary>
    /// Picks the highest versionCode among entries whose rollback is false and returns true when it
    /// differs from the local hotfix code in either direction. For example, codes 12 (rollback), 11
    /// and 10 select 11, and a local code of 11 returns false.
    /// </summary>
    private async Task<bool> CheckHotfixVersion()
    {
        var req = await SdkManager.service.core
            .FetchServerDynamicConfig<Dictionary<string, HotfixData>>();

        if (req.Data != null && req.Data.TryGetValue("Hotfix", out var hotfixData))
        {
            // Starting at int.MinValue lets any non-rollback version code become the first target.
            var targetVersionCode = int.MinValue;
            HotfixConfig targetHotfixConfig = null;
            foreach (var hotfixConfig in hotfixData.configs)
            {
                if(!hotfixConfig.rollback && hotfixConfig.versionCode > targetVersionCode)
                {
                    targetHotfixConfig = hotfixConfig;
                    targetVersionCode = hotfixConfig.versionCode;
                }
            }
            if (targetHotfixConfig != null) {
                if (targetHotfixConfig.versionCode != int.Parse(Constants.hotfixScriptVersionCode))
                {
                    Debugger.Info($"server: {targetHotfixConfig.versionCode} local: {Constants.hotfixScriptVersionCode}");
                    try
                    {
                        // Diagnostics only: logs the globally held hotfix list and whether the
                        // latest script file exists; errors here are logged and the result stays
                        // true.
                        if (Global.hotfixData == null ||Global.hotfixData.configs == null || Global.hotfixData.configs.Count == 0)
                        {
                            Debugger.Info($"Global.hotfixData is empty ",nameof(CheckHotfixVersion));
                        }
                        else
                        {
                            var log = new System.Text.StringBuilder();
                            foreach (var c in Global.hotfixData.configs)
                            {
                                log.Append($"{c.versionCode}:{c.rollback},");
                            }
                            Debugger.Info($"{log}",nameof(CheckHotfixVersion));
                        }
                        var scriptPath = PathHelper.GetScriptLatestPath(Constants.hotfixAssemble);
                        Debugger.Info($"File.Exists(scriptPath): {File.Exists(scriptPath)} ",nameof(CheckHotfixVersion));
                    }
                    catch (Exception e)
                    {
                        Debugger.Error(e);
                    }
                    return true;
                }
            }
        }
        return false;
    }

    // 提前检查兑换码入口是否应该隐藏
    public void CheckGiftCodeEnableStatus()
    {
        // IOS平台必须隐藏
        if (SdkManager.IsiOS()) G.disableGiftCode = true;
    }

    /// <summary>
    /// Uses the first non-rollback config set. Each file lives under
    /// persistentDataPath/serverConfig/originName and is reused when size and MD5 match, otherwise
    /// deleted and downloaded. Server tables are switched on and saved with this version only if
    /// every file succeeds.
    /// </summary>
    private async Task WaitConfigDataResult(CustomDynamicConfig dynamicConfig)
    {
        if (dynamicConfig.configs == null)
            return;
        ServerConfigInfo realInfo = null;
        foreach (var info in dynamicConfig.configs)
        {
            if (info.rollback) continue;
            realInfo = info;
            break;
        }

        if (realInfo == null)
            return;
        bool downloadState = true;
        // Server-table mode stays off while downloading so a partly downloaded set is never used.
        Tables.serverConfigMode = false;
        foreach (var data in realInfo.configs)
        {
            // originName may contain subfolders, so the parent directory is created before
            // writing.
            var filePath = Path.Combine(Application.persistentDataPath, "serverConfig", data.originName);
            var directoryPath = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(directoryPath) && !Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }

            if (File.Exists(filePath))
            {
                if (CalculateMD5(filePath, data.size).Equals(data.md5, StringComparison.OrdinalIgnoreCase))
                {
                    Debugger.Info("local file " + data.originName + " exist and md5 equal");
                    continue;
                }
                
                File.Delete(filePath);
            }
            using (var webRequest = UnityWebRequest.Get(data.cdn))
            {
                var asyncOperation = webRequest.SendWebRequest();
                // Polls the request once per Task.Yield instead of awaiting the operation
                // directly.
                while (!asyncOperation.isDone)
                {
                    await Task.Yield(); 
                }

                if (webRequest.result == UnityWebRequest.Result.ConnectionError || webRequest.result == UnityWebRequest.Result.ProtocolError)
                {
                    downloadState = false;
                    Debug.LogError("Error downloading file " + data.originName + ": " + webRequest.error);
                }
                else
                {
                    var tempFilePath = filePath ?? "";
                    await File.WriteAllBytesAsync(tempFilePath, webRequest.downloadHandler.data);
                    var md5 = CalculateMD5(tempFilePath, data.size);
                    if (md5.Equals(data.md5, StringComparison.OrdinalIgnoreCase))
                    {
                        Debug.Log("File " + data.originName + " downloaded and MD5 verified successfully.");
                    }
                    else
                    {
                        // A file whose hash does not match is deleted, so the next launch
                        // downloads it again.
                        downloadState = false;
                        File.Delete(tempFilePath);
                        Debug.LogError("MD5 mismatch for file " + data.originName + ". Expected: " + data.md5 + ", Got: " + md5);
                    }
                }
            }
        }

        try
        {
            Tables.serverConfigMode = downloadState;
            if (downloadState)
            {
                Tables.Refresh();
                Tables.SaveConfigVersion(realInfo.version);
                Debugger.Info("更新服务器配置表信息：" + realInfo.version);
            }
        }
        catch (Exception e)
        {
            Debug.LogError(e);
        }
    }

    /// <summary>
    /// Returns empty for a missing file or a length different from the expected size, so a size
    /// mismatch fails the caller's comparison without hashing the file.
    /// </summary>
    private static string CalculateMD5(string path, long size)
    {
        if(!File.Exists(path))
            return string.Empty;
        using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read)) {
            if (stream.Length != size) {
                return string.Empty;
            }
        }
        return MD5.GetHashFromFile(path, 1);
    }

    /// <summary>
    /// Registered as the notice panel's close callback and also called directly when there is
    /// nothing to show.
    /// </summary>
    public void OnNoticePanelClose()
    {
        isAnnouncementFinish = true;
    }

    /// <summary>
    /// Automatic calls (click false) skip opening the panel when UINoticePanel.isOn is set and mark
    /// the step finished. Button clicks always open it. The close callback is removed before being
    /// added so repeated opens do not register it twice.
    /// </summary>
    public void ShowAnnouncement(bool click = false)
    {
        if (announcements != null && announcements.Count> 0)
        {
            if (!click)
            {
                if (UINoticePanel.isOn)
                {
                    announcement.SetActive(false);
                    OnNoticePanelClose();
                    return;
                }
            }
            noticePanel.RemoveCloseCallBack(OnNoticePanelClose);
            noticePanel.AddCloseCallBack(OnNoticePanelClose);
            noticePanel.SetActive(true, announcements);
        } else {
            OnNoticePanelClose();
            return;
        }
        announcement.SetActive(false);
    }

    /// <summary>
    /// Sets the banner text and replaces all click listeners with clickAction before showing the
    /// banner.
    /// </summary>
    public void ShowAnnouncement(string text, UnityAction clickAction)
    {
        announcement.transform.FindDeepChild("info").GetComponentInChildren<Text>().text = text;
        announcement.GetComponentInChildren<Button>().onClick.RemoveAllListeners();
        announcement.GetComponentInChildren<Button>().onClick.AddListener(clickAction);
        announcement.SetActive(true);
    }

    public void OnAnnouncementButtonClick()
    {
        ShowAnnouncement(true);
    }

    public void OnDiscordBtnClick()
    {
        Application.OpenURL("https://discord.com/invite/example/");
    }
}
