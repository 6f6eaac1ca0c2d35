/*
 * Runs the in-game pause panel. On activation it binds its buttons and two global events, picks a
 * status view or a settings view based on the running scene manager, and blocks player interaction
 * until deactivation completes. Pause opens it during play, and PauseEntrance opens it from the
 * main-screen entry with fewer settings tabs. Both pause the game under the "indiePanel" key, and
 * Close resumes under that same key. BackHomeHandle and Retry both leave the level: they clear all
 * UI and foam and resume the game before handing control to HomeBaseController.
 */
using UnityEngine.UI;
using UnityEngine;
using TEngine;
using Proxima;
using Builtin.Common.Framework;
using Builtin.Sdk.SaveSystem;
using I2.Loc;
using HelperExtension;
using Luban;
using TDLoginSdk;
using Framework.Language;
using Builtin.Core.Events;
using Extensions;
/// <summary>
/// Chooses which settings tabs UIPauseSetting.UpdateTab shows: Default is used in battle, and
/// Entrance comes from the main-screen entry and hides the graphics and game tabs.
/// </summary>
public enum UIPauseStyle
{
    Default = 1,
    Entrance = 2
}
public class UIPausePanel : UIPanel
{
    public static string path = "Assets/Prefabs/UI/GamePause/UIGamePausePanel.prefab";
    /// <summary>
    /// Tab highlight colours passed to SetSelectStyle: the tab being entered gets the Select pair
    /// and the other tab gets the UnSelect pair.
    /// </summary>
    [HideInInspector]
    public Color imageSelectColor = new Color(58 / 255f, 166 / 255f, 202 / 255f);
    [HideInInspector]
    public Color imageUnSelectColor = Color.black;
    [HideInInspector]
    public Color textSelectColor = Color.white;
    [HideInInspector]
    public Color textUnSelectColor = new Color(175 / 255f, 175 / 255f, 175 / 255f);

    /// <summary>
    /// Transforms of the status and settings tab buttons; InitPanel caches their Button components
    /// in _statusBtn and _settingBtn.
    /// </summary>
    public Transform statusBtn, settingBtn;
    protected Button retryBtn;
    public Button backTownBtn, saveBtn;
    public MissionChoose missionChoose;
    public UIPauseStatus status;
    public UIPauseSetting setting;
    public Transform btns;
    public Transform bgLeft, bgRight;
    public UIPanelTop uIPanelTop;

    Button _statusBtn, _settingBtn;
    [HideInInspector]
    public Image statusImg, settingImg;
    [HideInInspector]
    public Text statusText, settingText;

    /// <summary>
    /// Resolving components in Awake means they exist before OnActivate binds listeners to them.
    /// </summary>
    void Awake()
    {
        InitPanel();
    }
    public override void OnActivate(params object[] objs)
    {
        base.OnActivate(objs);
        // AddButtonCallBack strips existing listeners first, so activating the panel again does
        // not stack duplicate handlers.
        AddButtonCallBack();
        UpdatePanelStyle();
        // Interaction stays off until OnDeactivateComplete turns it back on.
        if (PlayerController.Instance) PlayerController.Instance.canInteract = false;
    }

    void InitPanel()
    {
        // Inspector references take priority, and the name lookups only fill gaps; backTownBtn is
        // looked up under the name "giveupBtn".
        if (!retryBtn) retryBtn = transform.FindDeepChild("retryBtn").GetComponent<Button>();
        if (!backTownBtn) backTownBtn = transform.FindDeepChild("giveupBtn").GetComponent<Button>();
        if (!_statusBtn) _statusBtn = statusBtn.GetComponent<Button>();
        if (!_settingBtn) _settingBtn = settingBtn.GetComponent<Button>();

        // Each tab's image comes from the button object itself, and its label Text comes from the
        // button's first child.
        statusImg = _statusBtn.GetComponent<Image>();
        statusText = _statusBtn.transform.GetChild(0).GetComponent<Text>();
        settingImg = _settingBtn.GetComponent<Image>();
        settingText = _settingBtn.transform.GetChild(0).GetComponent<Text>();
    }
    //UI事件
    void RemoveButtonCallBack()
    {
        if (_settingBtn) _settingBtn.onClick.RemoveAllListeners();
        if (_statusBtn) _statusBtn.onClick.RemoveAllListeners();
        backTownBtn.onClick.RemoveAllListeners();
        retryBtn.onClick.RemoveAllListeners();
        saveBtn.onClick.RemoveAllListeners();
        // Unsubscribing Close and SetLevelName here pairs with AddButtonCallBack and OnDestroy, so
        // each global event holds at most one subscription from this panel.
        GameEvent.RemoveEventListener(EventIds.event_loginOut, Close);
        GameEvent.RemoveEventListener(EventIds.event_changeLanguage, SetLevelName);
    }
    void AddButtonCallBack()
    {
        RemoveButtonCallBack();
        _statusBtn.onClick.AddListener(EnterStatusPanel);
        _settingBtn.onClick.AddListener(EnterSettingPanel);
        backTownBtn.onClick.AddListener(BackHome);
        retryBtn.onClick.AddListener(Retry);
        saveBtn.onClick.AddListener(BackHomeHandle);
        GameEvent.AddEventListener(EventIds.event_loginOut, Close);
        GameEvent.AddEventListener(EventIds.event_changeLanguage, SetLevelName);
    }

    /// <summary>
    /// 放弃无尽额外关卡
    /// </summary>
    private void GiveUpInfinty()
    {
        // Resets the infinity mission at the current advance before leaving through the shared
        // exit path.
        MissionManager.Instance.ResetMission(EMissionType.infinity, GameManager.Instance.SceneManager_TD.currentMission.advance);
        BackHomeHandle();
    }

    /// <summary>
    /// 进入状态界面
    /// </summary>
    public void EnterStatusPanel()
    {
        SetSelectStyle(settingImg, settingText, imageUnSelectColor, textUnSelectColor);
        SetSelectStyle(statusImg, statusText, imageSelectColor, textSelectColor);
        // Disabling the active tab's button prevents entering the same view again, and the other
        // tab is re-enabled.
        statusBtn.GetComponent<Button>().interactable = false;
        settingBtn.GetComponent<Button>().interactable = true;

        setting.gameObject.SetActive(false);
        status.gameObject.SetActive(true);
        status.Init();

        SetLevelName();
        // The background halves and the action buttons show only in the status view;
        // EnterSettingPanel hides them.
        bgLeft.gameObject.SetActive(true);
        bgRight.gameObject.SetActive(true);
        btns.gameObject.SetActive(true);

        CheckMissionChooseConfig();
    }
    /// <summary>
    /// 显示关卡命名
    /// </summary>
    void SetLevelName()
    {
        // The string stays empty when there is no TD scene manager or the mission type is not
        // listed, which clears the subtitle. For example, an encounter mission at advance 3 looks
        // up "Advance/Encounter3/Name". This also runs on every language-change event.
        var str = string.Empty;
        if (GameManager.Instance.SceneManager_TD)
        {
            switch (GameManager.Instance.SceneManager_TD.MissionType)
            {
                case EMissionType.infinity:
                    str = LocalizationManager.GetTranslation($"Advance/Infinity{GameManager.Instance.SceneManager_TD.currentMission.advance}/Name");
                    break;
                case EMissionType.encounter:
                    str = LocalizationManager.GetTranslation($"Advance/Encounter{GameManager.Instance.SceneManager_TD.currentMission.advance}/Name");
                    break;
                case EMissionType.simulateTraining:
                    str = LocalizationManager.GetTranslation($"Advance/SimulateTraining{GameManager.Instance.SceneManager_TD.currentMission.advance}/Name");
                    break;
                default:
                    break;
            }
        }
        if (uIPanelTop) uIPanelTop.SetSubName(str);
    }
    public void EnterSettingPanel()
    {
        SetSelectStyle(statusImg, statusText, imageUnSelectColor, textUnSelectColor);
        SetSelectStyle(settingImg, settingText, imageSelectColor, textSelectColor);

        statusBtn.GetComponent<Button>().interactable = true;
        settingBtn.GetComponent<Button>().interactable = false;

        status.gameObject.SetActive(false);
        setting.gameObject.SetActive(true);
        setting.Init();

        bgLeft.gameObject.SetActive(false);
        bgRight.gameObject.SetActive(false);
        btns.gameObject.SetActive(false);
    }
    private void UpdatePanelStyle()
    {
        // A CMP scene, a missing TD scene manager, or a SceneManagerTest hides the status tab and
        // opens settings. Otherwise the status details are refreshed before the status view is
        // entered.
        if (GameManager.Instance.SceneManager_CMP || GameManager.Instance.SceneManager_TD == null || GameManager.Instance.SceneManager_TD is SceneManagerTest)
        {
            statusBtn.gameObject.SetActive(false);
            EnterSettingPanel();
        }
        else
        {
            statusBtn.gameObject.SetActive(true);//困难度显示
            status.RefreshDetail();
            EnterStatusPanel();
        }
        if (GameManager.Instance.SceneManager_TD)
        {
            var mission = GameManager.Instance.SceneManager_TD.currentMission;
            // After game over, retry is offered only if the mission was not passed; during play it
            // is hidden for extra missions.
            if (GameManager.Instance.SceneManager_TD.bGameOver)
            {
                retryBtn.gameObject.SetActive(!mission.bPassed);
            }
            else
            { // 额外模式 和 无尽继续不显示重玩按钮
                retryBtn.gameObject.SetActive(!mission.extra);
            }
            //保存界面显示
            int cleardWaveCount = Mathf.Max(1, WaveManager.Instance.ClearedWaveCount);
            saveBtn.gameObject.SetActive(mission.missionType == EMissionType.infinity && cleardWaveCount >= 5);
        }
    }
    /// <summary>
    /// If either the image or the text is null, neither colour changes.
    /// </summary>
    public void SetSelectStyle(Image image, Text text, Color imgColor, Color textColor)
    {
        if (image == null || text == null)
        {
            return;
        }
        image.color = imgColor;
        text.color = textColor;
    }
    public void SetSelectStyle(Image image, Color imgColor)
    {
        if (image == null)
        {
            return;
        }
        image.color = imgColor;
    }
    protected override void OnDeactivateComplete()
    {
        base.OnDeactivateComplete();
        if (PlayerController.Instance) PlayerController.Instance.canInteract = true;
    }
    /// <summary>
    /// 打开暂停界面
    /// </summary>
    public void Pause()
    {
        // Returning early when already active means the sibling move and the pause request happen
        // once per opening.
        if (bActive) return;

        // Moving to the last sibling index draws the panel above everything else under the same
        // parent.
        int count = transform.parent.childCount;

        transform.SetSiblingIndex(count - 1);
        SetActive(true);
        if (!GameManager.Instance.SceneManager_CMP) GameManager.Instance.GamePause("indiePanel");
        if (PlayerController.Instance) PlayerController.Instance.disableEasyTouch = true;

        // Default style hides the "other" settings tab whenever a TD scene manager exists.
        setting.UpdateTab();

        // 屏蔽防守期间的 选择敌方怪物图鉴
        if (GameManager.Instance.SceneManager_TD is SceneManagerBattle battle) battle.pickEnemyBtn.gameObject.SetActive(false);
    }
    /// <summary>
    /// 打开入口页面
    /// </summary>
    public void PauseEntrance()
    {
        if (bActive) return;

        // From the entrance, the cancellation entry shows only when the account SDK reports a user
        // with a positive PlayerId, and the return-to-title entry is hidden. The container two
        // levels up is then relaid out so the remaining rows close up.
        if (setting.otherPanel.TryGetComponent<UIOtherSetting>(out var otherSetting))
        {
            var cancellationObj = otherSetting.cancellationBtn.transform.parent; // 注销按钮

            cancellationObj.gameObject.SetActive(SdkManager.accountSdk != null && SdkManager.accountSdk.GetUserInfo() != null && SdkManager.accountSdk.GetUserInfo().PlayerId > 0);

            otherSetting.returnTitleBtn.transform.parent.gameObject.SetActive(false);
            cancellationObj.parent.parent.ForceChildLayoutUpdates(true);
        }
        SetActive(true);
        setting.UpdateTab(UIPauseStyle.Entrance);  // 粗略清理冗余设置入口

        // Unlike Pause, this always pauses, and it does not change the sibling order.
        GameManager.Instance.GamePause("indiePanel");
        if (PlayerController.Instance) PlayerController.Instance.disableEasyTouch = true;
    }

    /// <summary>
    /// 返回大厅
    /// </summary>
    public void BackHome()
    {
        // Infinity missions ask for confirmation first: confirming runs GiveUpInfinty and
        // cancelling does nothing. Every other mission type leaves at once.
        if (GameManager.Instance.SceneManager_TD.MissionType == EMissionType.infinity)
        {
            DialogController.instance.ShowDialog("UI/GamePausePanel/Leave".T(), "UI/GamePausePanel/LeaveDesc".T(), "UI/Mission/Giveup".T(), "Common/Cancel".T(),
                false, false, false, GiveUpInfinty, () => { }, null, DialogType.Dialog, 140f);
        }
        else
        {
            BackHomeHandle();
        }
    }

    private void BackHomeHandle()
    {
        var sceneManagerTD = GameManager.Instance.SceneManager_TD;
        // Analytics are sent only when a TD scene manager exists.
        sceneManagerTD?.TdQuitAnalyticsTrack();
        UIManager.Instance.ClearAllUI();
        FoamManager.instance.ClearFoam();
        GameManager.Instance.GameResume(true, "");
        // BackTown runs after the resume and only if a TD scene manager is still present.
        if (GameManager.Instance.SceneManager_TD) HomeBaseController.Instance.BackTown(false);

    }
    /// <summary>
    /// 返回游戏
    /// </summary>
    public override void Close()
    {
        // Acting only while visible means a logout event received while the panel is hidden does
        // not resume the game.
        if (gameObject.activeInHierarchy)
        {
            
            SetActive(false);
            GameManager.Instance.GameResume(false, "indiePanel");
            if (PlayerController.Instance) PlayerController.Instance.disableEasyTouch = false;
            // Restores the enemy picker button that Pause hid.
            if (GameManager.Instance.SceneManager_TD is SceneManagerBattle battle) battle.pickEnemyBtn.gameObject.SetActive(true);
        }
    }
    public void Retry()
    {
        GameManager.Instance.SceneManager_TD?.TdQuitAnalyticsTrack();
        UIManager.Instance.ClearAllUI();
        FoamManager.instance.ClearFoam();
        // With the debug flag set, the AvailMissionList slot at thisLv - 1 (level 1 maps to index
        // 0) is regenerated from the same advance, level, seed and type before the retry.
        if (ValueDebug.randomRetry)
        {
            var sceneMan = GameManager.Instance.SceneManager_TD;
            MissionManager.Instance.AvailMissionList[sceneMan.thisLv - 1] = MissionManager.Instance.GenerateMission(sceneMan.thisAdvance, 0, sceneMan.thisLv, sceneMan.Seed, sceneMan.MissionType, false);
        }
        GameManager.Instance.GameResume(true, "");
        HomeBaseController.Instance.Retry(true);
    }
    /// <summary>
    /// Only scene managers that implement IMissionChooseConfig change the back button. It is shown
    /// unless this is a tutorial scene and the prologue is not yet passed, in which case both
    /// CanBack and CanNext must hold.
    /// </summary>
    public void CheckMissionChooseConfig()
    {
        if (GameManager.Instance.SceneManager_TD)
        {
            if (GameManager.Instance.SceneManager_TD is IMissionChooseConfig o)
            {
                if (MissionStoryManager.IsProloguePassed() || GameManager.Instance.SceneManager_TD is not SceneManagerTutorial)
                {
                    backTownBtn.gameObject.SetActive(true);
                }
                else
                {
                    var back = o.nextMissionMode.CanBack();
                    var next = o.nextMissionMode.CanNext();
                    backTownBtn.gameObject.SetActive(back && next);
                }
            }
        }
    }
    public void OnNextMissionButtonClick()
    {
        Close();
    }
    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Unbinds buttons and global events so GameEvent no longer calls into a destroyed panel.
        RemoveButtonCallBack();
    }
}
