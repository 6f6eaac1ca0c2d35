/*
 * Drives the mission-selection screen: the player picks one of three modes, a story and a mission
 * in it through curve-layout carousels, then teams and skins on a select subpanel, and finally
 * starts a new run or resumes a saved one. Each mode's choices live in its own MissionConfig
 * inside _missionConfigs, keyed by the current missionType, so switching modes keeps each mode's
 * story, mission and team picks apart. The usual path is OnActivate → EnterMainPanel → SetupStory
 * → SetupMission → ShowSelectedTeams, and carousel index changes come back through
 * SetAdvanceOptionIndex. LoadMissionInfo reloads the saved run for the shown mission into the
 * shared managers, and a non-empty AvailMissionList then makes ConfirmTeam open the resume panel
 * instead of ConfirmStage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BraroNia.BirdCamp.Common.API.V1;
using DG.Tweening;
using Extensions;
using Framework.Audio;
using Framework.Factory;
using Framework.Language;
using I2.Loc;
using Luban;
using Newtonsoft.Json;
using Sirenix.OdinInspector;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Panel with three subpanels (main, team select, resume) toggled by SetActive; most methods read
/// and write the MissionConfig of the current missionType rather than fields of their own.
/// </summary>
public class UIMissionPanel : UIInteractivePanel {
    /// <summary>
    /// Set by the first Awake only; a second instance logs an error and leaves this pointing at the
    /// first, and nothing shown here clears it.
    /// </summary>
    public static UIMissionPanel instance;

    #region object

    public RectTransform bgWave;
    public RectTransform bgBlueWave;
    public RectTransform bgRedWave;
    public RectTransform mainPanel;
    public LayoutElement mainPanelTopLayoutElement;
    public UIPanelTop topUIPanelTop0;
    public Button backBtn; // click back

    public CurveLayout storyListCurveLayout;
    public Text listText1;
    public Button storyBtnLBtn;
    public Button storyBtnRBtn;
    public Button switchPanelEnocunterSwitchBtn;
    public Button switchPanelInfinitySwitchBtn;
    public Button switchPanelSimulateTrainingSwitchBtn;
    public Button advanceSwitchBtn;
    public RefreshCountDownText topRefreshCountDownTxtRefreshCountDownText;

    public RectTransform mainPanelAdvanceOptions;
    public RectTransform advanceOptionsList;
    public CurveLayout advanceOptionsListCurveLayout;
    public RectTransform listOption;
    public Button advanceOptionsLBtn;
    public Button advanceOptionsRBtn;
    public Text starText;
    public LayoutElement mainPanelBottomLayoutElement;
    public Button bottomChangeTeamBtn; // switch subpanel - select
    public RectTransform mainPanelTeamList;
    public Button confirmBtn;
    public Text confirmBtnText;
    public CanvasGroup mainPanelAdvanceDetailCanvasGroup;
    public MissionInfoCmp advanceDetailMissionInfoMissionInfoCmp;
    public MissionRewardCmp advanceDetailMissionRewardMissionRewardCmp;

    public RectTransform selectPanel;
    public UIPanelTop topUIPanelTop1;
    public Button selectTeamBackBtn; // switch subpanel - main
    public Text titleModeText;
    public Text titleLevelText;
    public CurveLayout skinListCurveLayout;
    public Button skinLftBtn;
    public Button skinRtBtn;
    public Text skinNameTxt;
    public Button skinSkinConfirmBtn;
    public RectTransform teamList;
    public Text teamRequireText;
    public RectTransform selectPanelDetail;
    public DetailInfo detailDetailInfo;
    public RectTransform scrollCardPanel;
    public Button bottomSelectedBtn; // switch subpanel - main
    public RectTransform bottomDesc;
    public ScrollableText descText;

    public RectTransform resumePanel;
    public Button backgroundBackBtn;
    public UIPauseStatus resumePanelStatusPanelUIPauseStatus;
    public DetailInfo statusPanelDetailInfo;

    #endregion

    /// <summary>
    /// Set to mainPanel by both EnterMainPanel and EnterSelectTeamPanel and to resumePanel by
    /// EnterResumePanel, so it does not tell the main and select subpanels apart.
    /// </summary>
    public SubPanel subPanelState = SubPanel.none;
    private float assistOrgPos;
    /// <summary>
    /// Key into _missionConfigs for nearly every method; starts as encounter in Awake and is
    /// changed only by SwitchAdvanceType.
    /// </summary>
    protected EMissionType missionType;
    /// <summary>
    /// One config per mode, built up front for all three modes, so lookups by missionType always
    /// find an entry; any other EMissionType value would throw on the indexer.
    /// </summary>
    private Dictionary<EMissionType, MissionConfig> _missionConfigs = new() {
        [EMissionType.encounter] = new MissionConfig(),
        [EMissionType.infinity] = new MissionConfig(),
        [EMissionType.simulateTraining] = new MissionConfig()
    };

    private Dictionary<EMissionType, Dictionary<int, List<ETeamId>>> _historyTeams = new();
    public Sprite missionPassedIcon;
    public Sprite missionUnpassedIcon;
    public Sprite missionAheadIcon;

    [SerializeField] private GameObject RandomCardPanel;

    /// <summary>
    /// Per-mode, per-stage cover sprites; SetupStory and DefaultCover fall back to the EStage.none
    /// entry, so each mode's inner dictionary needs that key or the fallback throws.
    /// </summary>
    [SerializeField] private Dictionary<EMissionType, Dictionary<EStage, Sprite>> _sprites;
    /// <summary>
    /// Per-mode, per-stage cover paths used by DefaultCover when no sprite is set for a stage; the
    /// path is handed to MissionInfo.SetCover, which delivers the sprite through a callback.
    /// </summary>
    [SerializeField] private Dictionary<EMissionType, Dictionary<EStage, string>> _defaultSpritePaths;

    /// <summary>
    /// Filled once by InitTeams with one container per team preset except none; SelectTeam indexes
    /// it directly by team id, so every id passed there must be one of those presets.
    /// </summary>
    [SerializeField] readonly private Dictionary<ETeamId, MissionTeamContainer> insideTeamContainers = new();

    // filed
    private int _enterMainCount = 0;
    /// <summary>
    /// Raised on each OnActivate and cleared by the next SetupMission, so the just-passed unlock
    /// animation check runs at most once per activation.
    /// </summary>
    private bool _needCheckShowPassed;
    /// <summary>
    /// Copied from the MissionChoose config in OnActivate; it keeps the last value when the
    /// interactable is of another type.
    /// </summary>
    private bool _hideTeamSelectMode;
    /// <summary>
    /// Set in ConfirmStage just before the scene change starts; ConfirmTeam returns early while it
    /// is true, so a second tap during the punch tween starts nothing.
    /// </summary>
    private bool _isEnterGame = false;
    /// <summary>
    /// Outline of the card or skill button whose detail is open; tapping the same button again
    /// closes the detail and clears this.
    /// </summary>
    private Outline _lastSelectOutline;
    /// <summary>
    /// Rebuilt by every SetupMission from the current story's missions to their option cards;
    /// ResetSelectOptionState uses it to find the selected mission's card.
    /// </summary>
    private Dictionary<MissionInfo, AdvanceOption> missionInfoToOptionDict = new();
    /// <summary>
    /// Red dot shown for the last skin refreshed; RefreshSkin hides it before the next skin is
    /// checked, so at most one such dot stays on.
    /// </summary>
    private Transform _lastSkinItem;
    /// <summary>
    /// Scratch list reused to build red-note keys; every user clears it before adding, so it holds
    /// only the two ids of the key being built.
    /// </summary>
    private List<ulong> _tmpList = new List<ulong>();
    /// <summary>
    /// Maps each skin of the checked team to its portrait; rebuilt by ShowSkin with reload and read
    /// by RefreshSkin to place the red dot.
    /// </summary>
    private Dictionary<ETeamSkin, Transform> _skinToSkinItemDict = new();


    /// <summary>
    /// Wires buttons and carousel callbacks once; it must run before OnActivate so the mission
    /// carousel already reports index changes when SetupStory first scrolls it.
    /// </summary>
    private void Awake() {
        if (!instance) {
            instance = this;
        }
        else {
            Debug.LogError("create two instance");
        }

        missionType = EMissionType.encounter;
        advanceSwitchBtn.transform.parent.GetComponent<Canvas>().sortingLayerName = "UI";

#region advance

        // The mode button toggles the three mode-switch buttons; each of those then calls
        // SwitchAdvanceType with its own mode.
        advanceSwitchBtn.onClick.AddListener(ShowStorySwitchButton);
        switchPanelEnocunterSwitchBtn.onClick.AddListener(() => { SwitchAdvanceType(EMissionType.encounter); });
        switchPanelInfinitySwitchBtn.onClick.AddListener(() => { SwitchAdvanceType(EMissionType.infinity); });
        switchPanelSimulateTrainingSwitchBtn.onClick.AddListener(() => { SwitchAdvanceType(EMissionType.simulateTraining); });

        advanceOptionsLBtn.onClick.AddListener(MissionScrollToLeft);
        advanceOptionsRBtn.onClick.AddListener(MissionScrollToRight);

        storyBtnLBtn.onClick.AddListener(StoryScrollToLeft);
        storyBtnRBtn.onClick.AddListener(StoryScrollToRight);

        // The mission carousel reports its new index here, and SetAdvanceOptionIndex ignores it
        // while the layout animates or is not interactable.
        advanceOptionsListCurveLayout.indexCallback = SetAdvanceOptionIndex;
        advanceOptionsListCurveLayout.endDragIndexUpdate = true;
        // Starting a drag hides the detail at once; it fades back in only when ShowSelectedTeams
        // calls ShowMissionDetail after a new selection.
        advanceOptionsListCurveLayout.onBeginDrag += HideMissionDetail;

#endregion

#region selectPanel

        bottomChangeTeamBtn.onClick.AddListener(EnterSelectTeamPanel);
        // All three exits from the select panel go through ExitSelectSkin, which rebuilds the main
        // panel and refreshes team colors.
        selectTeamBackBtn.onClick.AddListener(ExitSelectSkin);
        bottomSelectedBtn.onClick.AddListener(ExitSelectSkin);
        topUIPanelTop1.backBtn.onClick.AddListener(ExitSelectSkin);
        backBtn.onClick.AddListener(ClosePanel);
        // Tapping the open detail overlay closes it; OutlineSelectedShowDetail opens it again.
        selectPanelDetail.GetComponent<Button>().onClick.AddListener(() => selectPanelDetail.gameObject.SetActive(false));

        // The skin carousel's index drives RefreshSkin, which shows that skin and clears its red
        // note.
        skinListCurveLayout.indexCallback = RefreshSkin;
        skinListCurveLayout.endDragIndexUpdate = true;

#endregion
    }


    /// <summary>
    /// F1 closes the card or skill detail overlay, the same as tapping it.
    /// </summary>
    private void Update() {
        if (Input.GetKeyUp(KeyCode.F1)) {
            selectPanelDetail.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Shows the evaluate panel only when it has not popped yet, the x component of the best
    /// encounter advance is at least 2, and no guide is running.
    /// </summary>
    protected override void Start() {
        int currentEncounter = AdvanceManager.maxEncounterAdvanceLv.Value.x;
        if (!GameManager.Instance.PopEvaluatePanel && currentEncounter >= 2 && !GameManager.Instance.IsGuiding()) {
            UIManager.Instance.EvaluatePanel.Startup();
        }
    }

    /// <summary>
    /// EnterMainPanel runs before base.OnActivate, so the panel is built for the stored mode before
    /// the interactable's config is read; a hide-team config then empties and hides the team row
    /// that EnterMainPanel just filled.
    /// </summary>
    public override void OnActivate(params object[] objs) {
        _needCheckShowPassed = true;
        EnterMainPanel();
        base.OnActivate(objs);
        if (interactable is MissionChoose choose) {
            _hideTeamSelectMode = choose.config.hideTeamChoose;
            if (choose.config.hideTeamChoose) {
                mainPanelTeamList.parent.gameObject.SetActive(false);
                mainPanelTeamList.DeactivateAllChild();
            }
        }
    }

    /// <summary>
    /// Clears card, treasure-buff and curse state that LoadMissionInfo may have loaded into the
    /// shared managers while missions were browsed.
    /// </summary>
    public override void OnDeactivate(params object[] objs) {
        base.OnDeactivate(objs);
        BuildManager.Instance.AllCardTypeInfo.Clear();
        BuffManager.Instance.OwnedTreasureBuff.Clear();
        CurseManager.Instance.ClearCurse();
    }

    public override void RefreshPanel(params object[] objs) { }

#region mainPanel

    /// <summary>
    /// Closing goes through the interactable instead of hiding the panel directly.
    /// </summary>
    public void ClosePanel() {
        interactable.EndInteract();
    }

    /// <summary>
    /// Skin stepping passes an offset to SwitchSkin, which ignores steps past either end of the
    /// team's skin list.
    /// </summary>
    public void PreviousSkin() {
        SwitchSkin(-1);
    }

    public void NextSkin() {
        SwitchSkin(1);
    }

    /// <summary>
    /// Offset 0 scrolls the skin carousel back to checkingTeamSkinIndex; without animation it also
    /// refreshes the skin at once.
    /// </summary>
    public void FocusingSkin(bool needAnimation) {
        SwitchSkin(0, needAnimation);
    }

    /// <summary>
    /// Checks that a new run may start, copies the chosen teams, skills and empty card state into
    /// the managers, saves each under (missionType, mission index), then hands off to ConfirmStage.
    /// </summary>
    public void ConfirmTeam() {
        if (_isEnterGame) {
            return;
        }

        // Ignores taps while the mission carousel moves or is locked, so the confirmed mission is
        // the one that has settled.
        if (advanceOptionsListCurveLayout.animating || !advanceOptionsListCurveLayout.interactable) {
            return;
        }

        // A saved run was loaded for this mission by LoadMissionInfo, so the tap resumes it
        // instead of starting over.
        if (MissionManager.Instance.AvailMissionList.Count > 0) {
            EnterResumePanel();
            return;
        }

        //已解锁数量
        var curMaxStory = Managers.Base.ES3SingletonClass<MissionStoryManager>.instance.GetCurMax(missionType);
        // Both branches refuse a mission whose index is above the highest unlocked one; other
        // modes also say which encounter unlocks a level the player does not own.
        if (missionType != EMissionType.encounter) {
            // 如果可进入的光轮解锁数血量不大于为选中关卡的序号，埋头不让他进去
            if (curMaxStory < _missionConfigs[missionType].selectMission.index) {
                var advanceLv = (EInfinityAdvanceLv)_missionConfigs[missionType].selectMission.index;
                if (!SdkManager.Player.Exist(advanceLv)) {
                    var advanceLvEnum = (Enum)advanceLv;
                    // Finds the AdvanceReward row whose trigger enum equals this level and turns
                    // its trigger count into an advance, whose x is shown in the message.
                    var advance = ServerDataTable.GetConfigs("AdvanceReward").FirstOrDefault(t => t.trigger.e.Equals(advanceLvEnum)).trigger.cnt.ToAdv();
                    var text = Lang.TF("UI/Mission/UnlockInfinity", "请通过遭遇{0}解锁", advance.x);
                    UIManager.Instance.ShowInfo(text);
                }
                else {
                    var text = Lang.T("UI/Mission/AdvanceLock", "请通过前面的关卡");
                    UIManager.Instance.ShowInfo(text);
                }

                return;
            }
        }
        else {
            // 如果可进入的光轮解锁数血量不大于为选中关卡的序号，埋头不让他进去            
            if (curMaxStory < _missionConfigs[missionType].selectMission.index) {
                var text = Lang.T("UI/Mission/AdvanceLock", "请通过前面的关卡");


                UIManager.Instance.ShowInfo(text);

                return;
            }
        }


        // Infinity runs save extra data under the mission index before the shared saves below.
        if (missionType == EMissionType.infinity) {
            GameManager.Instance.SaveInfinityData(_missionConfigs[missionType].selectMission.index, true);
        }


        // The manager's selection is replaced by this mode's picks, so order and count match what
        // the team row showed.
        TeamManager.Instance.SelectedTeams.Clear();
        TeamManager.Instance.SelectedTeams.AddRange(_missionConfigs[missionType].selectingTeams);
        GameManager.Instance.SaveSelectedTeam(missionType, _missionConfigs[missionType].selectMission.index);

        //取出预设的技能
        SkillManager.Instance.SkillList.Clear();
        SkillManager.Instance.SkillIdWithUpgradeNumDict.Clear();
        foreach (var t in _missionConfigs[missionType].selectingTeams) {
            ESkillId skillId = TeamManager.Instance.TeamPresetDict[t].skill;
            SkillManager.Instance.AddSkill(skillId);
        }

        GameManager.Instance.SaveSkillIdList(missionType, _missionConfigs[missionType].selectMission.index);


        // Treasure buffs and every card pile are emptied before the save, so the new run's stored
        // card state starts empty.
        BuffManager.Instance.RemoveAllOwnedTreasure();
        BuildManager.Instance.AllCardTypeInfo.Clear();
        BuildManager.Instance.InHandCards.Clear();
        BuildManager.Instance.InPileCards.Clear();
        BuildManager.Instance.DiscardCards.Clear();
        GameManager.Instance.SaveCardAndTypeInfo(missionType, _missionConfigs[missionType].selectMission.index);

        // ConfirmStage runs only after all saves above, so the scene it loads reads the new run's
        // data.
        ConfirmStage();
    }

    /// <summary>
    /// Builds the run for the selected mission: home base, treasure buffs from the selected slot
    /// config, the available mission list and unlocked stage, each saved, then points the active
    /// scene manager at the first available mission and changes scene after the button punch.
    /// </summary>
    public void ConfirmStage() {
        var selectMission = _missionConfigs[missionType].selectMission;
        // Written for every mode, not only encounter.
        AdvanceManager.Instance.selectedEncounterAdvance.Value = selectMission.index;

        MissionManager.Instance.SetupHomeBase(selectMission.missionType, selectMission.index);
        // Only slots holding treasure buffs are added; other slot kinds are skipped.
        foreach (var buffSlot in BuffManager.Instance.SelectSlotConfig.slots) {
            if (buffSlot.buffId.IsTreasureBuff()) {
                BuffManager.Instance.AddTreasureBuff(buffSlot.buffId);
            }
        }

        GameManager.Instance.SaveHomeBase(selectMission.missionType, selectMission.index);

        GameManager.Instance.SaveOwnedTreasureBuff(selectMission.missionType, selectMission.index);
        // The index read below assumes this call leaves at least one mission in AvailMissionList.
        MissionManager.Instance.AddMissionsToAvailList(selectMission.index, missionType);
        var selectedMission = MissionManager.Instance.AvailMissionList[0];
        // A positive gameTime is what EnterScene's combat-scene branch filters on (gameTime > 0
        // and not passed) when a run is retried.
        selectedMission.gameTime = 0.001f; //lol, bug fix
        GameManager.Instance.SaveMissionList(selectedMission.missionType, selectedMission.advance);

        StageManager.Instance.UnlockedStage.AddNew(selectedMission.Stage);
        GameManager.Instance.SaveStageManagerStatus();


        // The combat scene manager is checked first; the tower-defense manager is used only when
        // it is absent.
        if (GameManager.Instance.SceneManager_CMP) {
            GameManager.Instance.SceneManager_CMP.selectMission = selectedMission;
        }
        else if (GameManager.Instance.SceneManager_TD) {
            GameManager.Instance.SceneManager_TD.currentMission = selectedMission;
        }

        // Set before the tween starts so ConfirmTeam rejects taps during the punch.
        _isEnterGame = true;
        // The scene change waits for the punch to finish; the tower-defense path first leaves the
        // home base.
        confirmBtn.transform.EasyPunch().OnComplete(() => {
            if (!GameManager.Instance.SceneManager_CMP) {
                HomeBaseController.Instance.Leave(true);
                GameManager.Instance.SceneManager_TD.ChangeScene(selectedMission.Scene);
                return;
            }

            GameManager.Instance.SceneManager_CMP.ChangeScene(selectedMission.Scene);
        });
    }

    /// <summary>
    /// Resumes the saved run: after the retry button punch it clears the extra mission and loads
    /// the scene of the first mission the active scene manager should play.
    /// </summary>
    public void EnterScene() {
        var retryBtnRectTransform = transform.FindDeepChild("retrybtn");
        retryBtnRectTransform.DOPunchScale((Vector2.one * 0.2f).ToVector3(), 0.1f).OnComplete(() => {
            // Resets this panel's scale, not the retry button's.
            transform.localScale = Vector3.one;
            if (MissionManager.Instance) {
                MissionManager.Instance.extraMission = null;
            }

            if (GameManager.Instance.SceneManager_CMP) {
                GameManager.Instance.SceneManager_CMP.selectMission =
                    MissionManager.Instance.AvailMissionList.Find(m => m.gameTime > 0 && !m.bPassed);
                GameManager.Instance.SceneManager_CMP.ChangeScene(GameManager.Instance.SceneManager_CMP.selectMission.Scene);
            }
            else {
                GameManager.Instance.SceneManager_TD.currentMission = MissionManager.Instance.AvailMissionList[0];
                GameManager.Instance.SceneManager_TD.ChangeScene(GameManager.Instance.SceneManager_TD.currentMission.Scene);
            }
        });
    }

    // 放弃当前关卡
    public void GiveUp() {
        // The give-up button runs GiveUpHandle; cancel does nothing; the three false flags and
        // null are passed as they stand.
        DialogController.instance.ShowDialog(
            Lang.T("UI/GamePausePanel/Leave"),
            Lang.T("UI/GamePausePanel/LeaveDesc"),
            Lang.T("UI/Mission/Giveup"),
            Lang.T("Common/Cancel"),
            false, false, false,
            GiveUpHandle,
            () => { },
            null,
            DialogType.Dialog);
    }

    /// <summary>
    /// After the punch it resets the saved mission for the selected mode and index, clears the
    /// combat selection, and rebuilds teams and the main panel so the player can start fresh.
    /// </summary>
    private void GiveUpHandle() {
        var giveUpBtnRectTransform = transform.FindDeepChild("giveupBtn");
        giveUpBtnRectTransform.DOPunchScale((Vector2.one * 0.2f).ToVector3(), 0.1f).OnComplete(() => {
            transform.localScale = Vector3.one;
            var selectMission = _missionConfigs[missionType].selectMission;
            MissionManager.Instance.ResetMission(selectMission.missionType, selectMission.index);

            if (GameManager.Instance.SceneManager_CMP) {
                GameManager.Instance.SceneManager_CMP.selectMission = null;
            }

            InitTeams();
            EnterMainPanel();
        });
    }

#endregion

#region mainPanel

    /// <summary>
    /// 由任意回到多光轮
    /// </summary>
    public void EnterMainPanel() {
        // Shows only the main subpanel, rebuilds story and mission cards, then the team row, and
        // updates the total star count.
        topUIPanelTop0.panelStatus = PanelStatus.MainPanel;

        // Runs before SetupStory, so the unlock state it updates is in place when cards are
        // grayed.
        ValueListener.CheckInfinityAdvance();

        subPanelState = SubPanel.mainPanel;
        resumePanel.gameObject.SetActive(false);
        mainPanel.gameObject.SetActive(true);
        selectPanel.gameObject.SetActive(false);
        SetupStory();
        ShowSelectedTeams();

        // Counted after SetupStory, so on the first entry SetupStory sees 0 and picks the last
        // passed mission.
        _enterMainCount++;

        // Adds, across every encounter record list, that list's best satisfied-star count; lists
        // with best counts 3 and 2 give 5.
        int maxPassedAdvance = MissionManager.Instance.BestAdvanceClearInfoDict.Values.Sum(t => t.Max(i => i.satisfiedStar.Count));
        starText.text = maxPassedAdvance.ToString();
    }

    /// <summary>
    /// While the select subpanel is visible, closing returns to the main panel instead of closing
    /// the whole panel.
    /// </summary>
    public override void Close() {
        if (selectPanel.gameObject.activeInHierarchy) {
            EnterMainPanel();
            return;
        }

        base.Close();
    }

#endregion

#region selectPanel

    // enter from mainPanel - bottomChangeTeamBtn
    public void EnterSelectTeamPanel() {
        // Opens the team select subpanel only when the mission needs at least one team and no
        // saved run exists, since a saved run fixes its teams.
        topUIPanelTop1.panelStatus = PanelStatus.SubPanel;
        var selectMission = _missionConfigs[missionType].selectMission;
        var teamNum = AdvanceManager.GetTeamNum(missionType, selectMission.index);
        if (teamNum == 0) {
            return;
        }

        if (MissionManager.Instance.AvailMissionList.Count != 0) {
            return;
        }

        subPanelState = SubPanel.mainPanel;
        resumePanel.gameObject.SetActive(false);
        selectPanel.gameObject.SetActive(true);
        mainPanel.gameObject.SetActive(false);
        selectPanelDetail.gameObject.SetActive(false);
        InitTeams();
    }

    // 设置光轮
    private void SetupStory(bool force = false) {
        var selectMission = _missionConfigs[missionType].selectMission;
        var selectStory = _missionConfigs[missionType].selectStory;
        // 选择的光轮
        //上次通过的光轮
        // 自上而下判断
        if (ValueDebug.missionPreselect) {
            Managers.Base.ES3SingletonClass<MissionStoryManager>.instance.PreSelected(missionType, ref selectStory, ref selectMission);
        }
        else if (this._enterMainCount == 0) {
            Managers.Base.ES3SingletonClass<MissionStoryManager>.instance.LastPass(missionType, ref selectStory, ref selectMission);
        }
        else {
            Managers.Base.ES3SingletonClass<MissionStoryManager>.instance.PreSelected(missionType, ref selectStory, ref selectMission);

            if (selectMission.index > Managers.Base.ES3SingletonClass<MissionStoryManager>.instance.GetCurMax(missionType)) {
                Managers.Base.ES3SingletonClass<MissionStoryManager>.instance.LastPass(missionType, ref selectStory, ref selectMission);
            }
        }

        List<MissionStoryModel> missionStories = Managers.Base.ES3SingletonClass<MissionStoryManager>.instance.GetMissionStories(missionType);
        // Non-encounter modes with a single story let PreMission settle which mission of it is
        // selected.
        if (missionType != EMissionType.encounter && missionStories.Count == 1) {
            Managers.Base.ES3SingletonClass<MissionStoryManager>.instance.PreMission(selectStory, ref selectMission);
        }

        // Short-Term Memory Persistence
        _missionConfigs[missionType].selectMission = selectMission;
        // Written back because the choice above went through locals passed by ref.
        _missionConfigs[missionType].selectStory = selectStory;

        // 创建故事数字
        var storyChild = storyListCurveLayout.transform.GetChild(0).gameObject;


        // One title Text per story, built from the story carousel's first child under the
        // carousel.
        for (int i = 0; i < missionStories.Count; i++) {
            var txt = SpawnFactory.Get<Text>(i, storyChild, storyListCurveLayout.transform);
            txt.text = missionStories[i].title.GetTranslation();
        }

        storyListCurveLayout.SetChildren();

        // 创建光轮顺序光单
        int curMaxStory = Managers.Base.ES3SingletonClass<MissionStoryManager>.instance.GetCurMax(missionType);
        // Every card is deactivated first so cards left over from a longer list stay hidden.
        advanceOptionsList.DeactivateAllChild();

        // A null mission means story-level view: one card per story, with its cover, gray state
        // and a click that opens or selects that story.
        if (selectMission == null) {
            // 设置标题，设置选项数量，打开每一个选项的图标
            for (var i = 0; i < missionStories.Count; i++) {
                var moment = missionStories[i];
                var child = SpawnFactory.ExcludeFirstGet<AdvanceOption>(i, advanceOptionsList);
                child.gameObject.SetActive(true);
                child.nameMaskInfoTxt.gameObject.SetActive(false);
                child.nameMaskNameTxt.text = moment.title.GetTranslation();
                // Without a story cover, the stage used by most of the story's missions picks the
                // sprite; stages A, A, B count to {A: 2, B: 1}, so A is used, and ties take the
                // first key in dictionary order.
                if (moment.cover) {
                    child.maskImage.sprite = moment.cover;
                }
                else {
                    Dictionary<EStage, int> stageCounts = new Dictionary<EStage, int>();
                    foreach (var mission in moment.missions) {
                        // The stage comes from the first scene manager of the encounter table,
                        // whatever the mode.
                        var stage = AdvanceManager.Instance.EncounterAdvanceSceneManagerDict
                            .LazyGet(mission.index, AdvanceManager.Instance.encounterAdvanceSceneManagerPathDict[mission.index]).First().thisStage;
                        if (stageCounts.TryGetValue(stage, out var cnt)) {
                            stageCounts[stage] = cnt + 1;
                        }
                        else {
                            stageCounts[stage] = 1;
                        }
                    }

                    var maxStageCount = stageCounts.Max(t => t.Value);

                    var mostCommonStage = stageCounts.First(t => t.Value == maxStageCount).Key;
                    if (_sprites[missionType].TryGetValue(mostCommonStage, out var sprite)) {
                        child.maskImage.sprite = sprite;
                    }
                    else {
                        child.maskImage.sprite = _sprites[missionType][EStage.none];
                    }
                }
                //又改成最小序号为基准，而不是求序号平均值
                var storyMinIndex = moment.missions.Min(t => t.index);

                // Grays the story when its lowest mission index is above the unlocked maximum;
                // missions 5 to 9 with curMaxStory 4 are gray.
                child.maskImage.SetGray(storyMinIndex > curMaxStory);


                // Cards are reused, so old listeners are removed first or each rebuild would add
                // another.
                child.GetComponent<Button>().onClick.RemoveAllListeners();
                // Tapping the selected story opens its missions; tapping another selects it and
                // scrolls to it. The lambda writes the captured local selectStory so the next tap
                // compares against the new choice.
                child.GetComponent<Button>().onClick.AddListener(() => {
                    if (advanceOptionsListCurveLayout.switchAnimating) {
                        return;
                    }

                    if (selectStory == moment) {
                        SetupMission();
                        return;
                    }

                    ResetSelectOptionState();
                    selectStory = moment;
                    _missionConfigs[missionType].selectStory = selectStory;
                    MissionScrollToSelect();
                });
            }


            advanceOptionsListCurveLayout.SetChildren();
            MissionScrollToSelect();
        }
        else {
            SetupMission();
        }

        // Also refreshes the mode label and the weekly countdown for the current mode.
        HideStorySwitchButton();
        // The story-level view has no mission, so the team row and confirm button are hidden.
        if (selectMission == null) {
            HideTeams();
        }

        ShowTitle();
    }


    /// <summary>
    /// Picks a cover for one mission card from the stage of its first scene manager: a stored
    /// sprite, else an async load from a per-stage path, else the EStage.none sprite.
    /// </summary>
    private void DefaultCover(AdvanceOption child, MissionInfo mission) {
        Dictionary<int, List<SceneManagerTowerDefense>> allMissionData = null;

        if (missionType == EMissionType.encounter) {
            allMissionData = AdvanceManager.Instance.EncounterAdvanceSceneManagerDict;
        }
        else if (missionType == EMissionType.infinity) {
            allMissionData = AdvanceManager.Instance.InfinityAdvanceSceneManagerDict;
        }


        // Simulate training builds a fresh dictionary on every call, loading one scene manager per
        // training entry keyed by its position in the list.
        if (missionType == EMissionType.simulateTraining) {
            allMissionData = new Dictionary<int, List<SceneManagerTowerDefense>>();
            for (var i = 0; i < AdvanceManager.Instance.SimulateTrainingList.Count; i++) {
                allMissionData.AddOrEdit(i,
                    new List<SceneManagerTowerDefense>() {
                        AdvanceManager.Instance.LazyLoadSimulateTraining(i)
                    });
            }
        }

        // Missions not in the chosen table, or modes with no table, get the EStage.none sprite.
        if (allMissionData != null && allMissionData.ContainsKey(mission.index)) {
            List<string> allPathData = null;

            if (missionType == EMissionType.encounter) {
                allPathData = AdvanceManager.Instance.encounterAdvanceSceneManagerPathDict[mission.index];
            }
            else if (missionType == EMissionType.infinity) {
                allPathData = AdvanceManager.Instance.infinityAdvanceSceneManagerPathDict[mission.index];
            }
            else if (missionType == EMissionType.simulateTraining) {
                // Simulate training uses one shared path list rather than a list per mission
                // index.
                allPathData = AdvanceManager.Instance.simulateTrainingPathList;
            }


            EStage stage = allMissionData.LazyGet(mission.index, allPathData).First().thisStage;

            if (_sprites[missionType].TryGetValue(stage, out var sprite)) {
                child.maskImage.sprite = sprite;
            }
            else {
                if (_defaultSpritePaths[missionType].TryGetValue(stage, out var path)) {
                    // The path is stored on the mission before SetCover, which then sets the card
                    // sprite from its callback.
                    mission.coverPath = path;
                    //这种绑定本身没问题，直接当成本地栈写法即可，至于默认值的问题，给一个回调
                    mission.SetCover(cover => { child.maskImage.sprite = cover; });
                }
                else {
                    child.maskImage.sprite = _sprites[missionType][EStage.none];
                }
            }
        }
        else {
            child.maskImage.sprite = _sprites[missionType][EStage.none];
        }
    }


    /// <summary>
    /// Builds the mission cards for the selected story: names, star requirements and records,
    /// leaderboard ranks, covers, lock state and click handlers; it may run the pass-and-unlock
    /// animation, then refreshes the team row and titles.
    /// </summary>
    private void SetupMission() {
        var selectMission = _missionConfigs[missionType].selectMission;
        var selectStory = _missionConfigs[missionType].selectStory;
        // Without a story there is nothing to list, so the old cards stay as they were.
        if (selectStory == null) {
            return;
        }

        int curMaxStory = Managers.Base.ES3SingletonClass<MissionStoryManager>.instance.GetCurMax(missionType);


        // The list is hidden while its children are rebuilt and shown again after they are set.
        advanceOptionsList.gameObject.SetActive(false);
        advanceOptionsList.DeactivateAllChild();
        Managers.Base.ES3SingletonClass<MissionStoryManager>.instance.PreMission(selectStory, ref selectMission);

        // Only the first call after activation asks whether a just-passed encounter should be
        // shown; the answer is dropped for other modes.
        var passedClass = _needCheckShowPassed ? Managers.Base.ES3SingletonClass<MissionStoryManager>.instance.CheckShowPassed(missionType) : null;
        _needCheckShowPassed = false;
        if (missionType != EMissionType.encounter) {
            passedClass = null;
        }

        // With a pass to show, selection moves to the mission just passed (preInfo), and its card
        // is later animated toward the one it unlocked (curInfo).
        if (passedClass != null) {
            _missionConfigs[missionType].selectStory = passedClass.preModel;
            _missionConfigs[missionType].selectMission = passedClass.preInfo;

            selectStory = _missionConfigs[missionType].selectStory;
            selectMission = _missionConfigs[missionType].selectMission;
        }
        else {
            _missionConfigs[missionType].selectMission = selectMission;
        }

        // Loads the saved run first, since AvailMissionList decides whether the confirm button
        // reads Start or Retry.
        LoadMissionInfo(selectMission.missionType, selectMission.index);
        confirmBtnText.text = LocalizationManager.GetTranslation("UI/Mission/" + (MissionManager.Instance.AvailMissionList.Count <= 0 ? "Start" : "Retry"));
        List<AdvanceOption> mapping = new List<AdvanceOption>();
        AdvanceOption selectedChild = null;
        AdvanceOption unlockChild = null;
        var maxPassedAdvance = MissionManager.Instance
            .BestAdvanceClearInfoDict.Values.Sum(infoList => infoList.Max(info => info.satisfiedStar.Count));
        missionInfoToOptionDict.Clear();
        for (var i = 0; i < selectStory.missions.Count; i++) {
            MissionInfo mission = selectStory.missions[i];
            // Simulate training shows only the mission at its current advance position in the
            // story.
            if (missionType == EMissionType.simulateTraining) {
                if (i != AdvanceManager.Instance.simulateTrainingCurrentAdvance) {
                    continue;
                }
            }

            var child = SpawnFactory.ExcludeFirstGet<AdvanceOption>(i, advanceOptionsList);
            // Add throws if the same MissionInfo appears twice in one story.
            missionInfoToOptionDict.Add(mission, child);

            child.HideRecord();
            mapping.Add(child);

            //准备解锁光轮
            if (passedClass != null) {
                // Finds the just-passed card and the newly unlocked card for the animation at the
                // end.
                if (mission == selectMission) {
                    selectedChild = child;
                }

                if (mission == passedClass.curInfo) {
                    unlockChild = child;
                }
            }


            child.gameObject.SetActive(true);
            child.nameMaskInfoTxt.gameObject.SetActive(true);
            // Both name fields get the same translated name formatted with the mission index.
            child.nameMaskNameTxt.text =
                child.nameMaskNameTxt1.text =
                    mission.name.GetTranslationFormat(mission.index);
            child.nameMaskInfoTxt.text = child.nameMaskInfoTxt1.text = mission.info.GetTranslationFormat(mission.index);
            //1 默认隐藏通关记录，绑定MaskPanel根节点onclick展开详情
            child.detailStarPanel.gameObject.SetActive(false);

            // && binds tighter than ||, so each line pairs a mode with its own best-record table;
            // the first match fills infoList.
            if (missionType == EMissionType.encounter && MissionManager.Instance.BestAdvanceClearInfoDict.TryGetValue(mission.index, out var infoList)
                || missionType == EMissionType.infinity && MissionManager.Instance.BestInfinityAdClearInfoDict.TryGetValue(mission.index, out infoList)
                || (missionType == EMissionType.simulateTraining && MissionManager.Instance.BestSimulateTrainingAdClearInfoDict.TryGetValue(mission.index, out infoList))) {
                //2 有通关记录则计算最大通过并且生成所有通关记录预制体，否则使用默认horizionPrepTeamOption[about none]
                if (infoList.Count > 0) {
                    // The record with most satisfied stars is used; ties keep the earliest,
                    // because OrderByDescending is stable.
                    var bestStarInfo = infoList.OrderByDescending(info => info.satisfiedStar.Count).First();

                    // The encounter requirement list by mission index serves encounter and
                    // infinity; simulate training uses its current requirement set.
                    var list = AdvanceManager.Instance.encounterStarRequirementList[mission.index];
                    if (missionType == EMissionType.simulateTraining) {
                        list = AdvanceManager.Instance.simulateTrainingStarRequirementList[AdvanceManager.Instance.simulateTrainingCurrentStarRequirement];
                    }

                    // configList keeps config order; list becomes a separate copy sorted with
                    // satisfied requirements first, each group in config order. With config [A, B,
                    // C] and satisfied {2}, list is [C, A, B], and since one star is passed only
                    // the first row lights.
                    var configList = list.Select(item => item).ToList();
                    list = list.ToList();

                    list.Sort((a, b) => {
                        var containsA = bestStarInfo.satisfiedStar.Contains(configList.IndexOf(a));
                        var containsB = bestStarInfo.satisfiedStar.Contains(configList.IndexOf(b));
                        if (containsA && containsB) {
                            return configList.IndexOf(a).CompareTo(configList.IndexOf(b));
                        }
                        else if (containsA && !containsB) {
                            return -1;
                        }
                        else if (!containsA && containsB) {
                            return 1;
                        }
                        else {
                            return configList.IndexOf(a).CompareTo(configList.IndexOf(b));
                        }
                    });

                    var passedStarCount = bestStarInfo.satisfiedStar.Count;
                    for (int j = 0; j < list.Count; j++) {
                        // Rows are filled in sorted order, so lighting rows below passedStarCount
                        // lights exactly the satisfied requirements.
                        child.detailStarPanel.GetChild(j).GetChild(1).GetComponent<Text>().text = list[j].GetInfo();
                        if (passedStarCount > j) {
                            child.detailStarPanel.GetChild(j).GetChild(0).gameObject.SetActive(true);
                            child.maskStarPanel.GetChild(j).GetChild(0).gameObject.SetActive(true);
                        }
                        else {
                            child.detailStarPanel.GetChild(j).GetChild(0).gameObject.SetActive(false);
                            child.maskStarPanel.GetChild(j).GetChild(0).gameObject.SetActive(false);
                        }
                    }

                    //星级条件重排序
                    if (missionType == EMissionType.encounter) {
                        // The config-ordered copy is stored back, so the stored list keeps the
                        // order that satisfiedStar indices refer to.
                        AdvanceManager.Instance.encounterStarRequirementList[mission.index] = configList;
                    }
                    else if (missionType == EMissionType.simulateTraining) {
                        AdvanceManager.Instance.simulateTrainingStarRequirementList[AdvanceManager.Instance.simulateTrainingCurrentStarRequirement] = configList;
                    }

                    // Row counter; when records outnumber rows, the first row is cloned to make
                    // room.
                    var i2 = 0;

                    //默认隐藏全部记录行
                    child.recordPanelRecords.DeactivateAllChild();
                    child.bestTopTxt.SetVisible(false);

                    var teamRank = new Dictionary<string, Transform>();
                    foreach (var info in infoList) {
                        if (i2 >= child.recordPanelRecords.childCount) {
                            GameManager.Instance.Spawn(child.recordPanelRecords.GetChild(0).gameObject, child.recordPanelRecords);
                        }

                        var t = child.recordPanelRecords.GetChild(i2);
                        // Only the minutes and seconds parts are shown; 125 seconds shows as
                        // 02:05.
                        var time = TimeSpan.FromSeconds(info.totalClearTime);

                        // Only the stage type is read: infinity missions and battle stages show
                        // cleared waves, the others show clear time.
                        var stage = AdvanceManager.Instance.EncounterAdvanceSceneManagerDict
                            .LazyGet(mission.index, AdvanceManager.Instance.encounterAdvanceSceneManagerPathDict[mission.index]).First();

                        t.GetChild(2).GetChild(0).GetComponent<Text>().text =
                            missionType == EMissionType.infinity ||
                            stage is SceneManagerBattle
                                ? info.clearedWave.ToString()
                                : time.ToString(@"mm\:ss");

                        var teamRect = t.GetChild(0);
                        teamRect.DeactivateAllChild();
                        // One icon per picked team, cloning the first icon when the row has too
                        // few.
                        for (var j = 0; j < info.pickedTeams.Count; j++) {
                            if (t.GetChild(0).childCount <= j) {
                                GameManager.Instance.Spawn(teamRect.GetChild(0).gameObject, teamRect);
                            }

                            teamRect.GetChild(j).GetComponent<Image>().sprite = TeamManager.Instance.TeamPresetDict[info.pickedTeams[j]].img;
                            teamRect.GetChild(j).gameObject.SetActive(true);
                        }

                        t.gameObject.SetActive(true);
                        i2++;

                        //默认隐藏top
                        t.GetChild(1).GetChild(0).SetVisible(false);

                        //无限暗牢加载排行
                        if (missionType == EMissionType.infinity && mission.index >= 8) {
                            // Board key is mission index and team ids, so mission 9 with teams 3
                            // and 5 gives "9#3_5"; only infinity missions from index 8 up are
                            // ranked.
                            teamRank.AddOrDiscard(string.Format("{0}#{1}", mission.index, string.Join("_", info.pickedTeams.Select(teamId => (int)teamId))), t);
                        }
                    }


                    // On a successful reply each Top1 board shows its top score on the matching
                    // row and the card's best label, and a rank above 0 is appended to the row's
                    // value in color, capped as "100+" past 100. The color-tag check keeps a
                    // repeated reply from appending twice, and AddTo ends the subscription when
                    // the card's GameObject is destroyed.
                    if (teamRank.Count > 0) {
                        var result = SdkManager.GetLeaderBoards(new BoardsRequest() { Boards = teamRank.Keys.ToList() });
                        result?.Subscribe(t => {
                            if (!t.IsOk()) {
                                return;
                            }

                            var leaderboardsResult = t.Unwrap();
                            foreach (var (boardConfigId, value) in leaderboardsResult.Top1) {
                                child.bestTopTxt.SetVisible(true);
                                teamRank[boardConfigId].GetChild(1).GetChild(0).SetVisible(true);
                                teamRank[boardConfigId].GetChild(1).GetChild(0).GetComponent<Text>().text = value.Score.ToString();

                                var rank = leaderboardsResult.Rank[boardConfigId];
                                if (rank > 0) {
                                    var oldTxt = teamRank[boardConfigId].GetChild(2).GetChild(0).GetComponent<Text>().text;
                                    if (!oldTxt.Contains("<color=#ff5733>")) {
                                        var rankTxt = rank > 100 ? "100+" : rank.ToString();
                                        oldTxt += "<color=#ff5733>(" + rankTxt + ")</color>";
                                    }
                                    teamRank[boardConfigId].GetChild(2).GetChild(0).GetComponent<Text>().text = oldTxt;
                                }
                            }
                        }).AddTo(child);
                    }
                }
            }
            else {
                //简单地设置ui不就行了吗，这种用默认值的代码单写，也不要改动原有的方法

                List<StarRequirement> configList1 = AdvanceManager.Instance.encounterStarRequirementList[mission.index];
                // Without records every star is unlit, and a single placeholder row shows dashes
                // and the none team icon.
                if (missionType == EMissionType.simulateTraining) {
                    configList1 = AdvanceManager.Instance.simulateTrainingStarRequirementList[AdvanceManager.Instance.simulateTrainingCurrentStarRequirement];
                }

                for (int j = 0; j < configList1.Count; j++) {
                    child.detailStarPanel.GetChild(j).GetChild(0).gameObject.SetActive(false);
                    child.maskStarPanel.GetChild(j).GetChild(0).gameObject.SetActive(false);
                    child.detailStarPanel.GetChild(j).GetChild(1).GetComponent<Text>().text = configList1[j].GetInfo();
                }

                child.recordPanelRecords.DeactivateAllChild();
                child.recordPanelRecords.GetChild(0).GetChild(2).GetChild(0).GetComponent<Text>().text =
                    missionType == EMissionType.infinity ? "---" : "---:---";
                child.recordPanelRecords.GetChild(0).GetChild(0).DeactivateAllChild();
                child.recordPanelRecords.GetChild(0).GetChild(0).GetChild(0).GetComponent<Image>().sprite =
                    TeamManager.Instance.TeamPresetDict[ETeamId.none].img;
                child.recordPanelRecords.GetChild(0).GetChild(0).GetChild(0).gameObject.SetActive(true);
                child.recordPanelRecords.GetChild(0).gameObject.SetActive(true);
            }

            // sprite on cover
            if (!string.IsNullOrEmpty(mission.coverPath)) {
                mission.SetCover(cover => {
                    if (cover != null) {
                        child.maskImage.sprite = cover;
                    }
                    else {
                        DefaultCover(child, mission);
                    }
                });
            }
            else {
                DefaultCover(child, mission);
            }

            // 解锁前后兼容
            //4 解锁进度大于等于进入序号
            //最后一关有光轮后，还是不给他进来，但是文字和图片是可用的了
            if (mission.index > curMaxStory || child == unlockChild) {
                child.HidePassed();
                child.maskImage.SetGray(true);
                if (missionType == EMissionType.encounter) {
                    // 需要通识[{0}]才能解锁，这个通识
                    string text = Lang.T("UI/Mission/PreAdvanceRequire", "需通过前置遭遇");
                    child.maskUnlockRequire.GetChild(0).GetComponentInChildren<Text>(true).text = text;
                    child.maskUnlockRequire.GetChild(1).gameObject.SetActive(false);
                }

                child.maskUnlockRequire.gameObject.SetActive(missionType == EMissionType.encounter);
                child.maskStarPanel.gameObject.SetActive(false);
            }
            else {
                // The passed mark is shown only on encounter cards below the unlocked maximum,
                // except the just-passed card, which gets the animation instead.
                if (child != selectedChild && mission.index < curMaxStory && missionType == EMissionType.encounter) {
                    child.ShowPassed();
                }
                else {
                    child.HidePassed();
                }

                child.maskStarPanel.gameObject.SetActive(missionType == EMissionType.encounter || missionType == EMissionType.simulateTraining);
                child.maskUnlockRequire.gameObject.SetActive(false);
                if (missionType == EMissionType.infinity) {
                    // Infinity gray state uses the loop position i as the level, not
                    // mission.index.
                    var advanceLv = (EInfinityAdvanceLv)i;
                    child.maskImage.SetGray(!SdkManager.Player.Exist(advanceLv));
                }
                else {
                    child.maskImage.SetGray(false);
                }
            }

            // Infinity cards whose level is not owned show a requirement: positions below 4 show
            // the encounter advance from the AdvanceReward row that grants the level; higher ones
            // name the level four below and the wave count, so position 6 names level 2.
            if (missionType == EMissionType.infinity) {
                var advanceLv = (EInfinityAdvanceLv)i;
                bool hasKey = SdkManager.Player.Exist(advanceLv);
                child.maskUnlockRequire.gameObject.SetActive(!hasKey);

                if (!hasKey) {
                    if (i < 4) {
                        var data = ServerDataTable.GetConfigs("AdvanceReward")
                            .FirstOrDefault(t => t.rewards.Any(c => c.e.Equals(advanceLv)));
                        if (data != null) {
                            var advance = data.trigger.cnt.ToUnlockAdv();

                            var text = Lang.TF("UI/Mission/InfinityRequireAdvance", "需通过遭遇{0}", advance);
                            child.maskUnlockRequire.GetChild(0).GetComponentInChildren<Text>(true).text = text;
                            child.maskUnlockRequire.GetChild(1).gameObject.SetActive(false);
                        }
                    }
                    else {
                        var advanceLvEnum = (EInfinityAdvanceLv)((int)advanceLv - 4);
                        string infinityName = Lang.T(string.Format("Advance/Infinity{0}/Name", (int)advanceLvEnum));
                        string text = Lang.TF("UI/Mission/InfinityRequireWave", "需{0}\n\n通过{1}波解锁", infinityName, AdvanceManager.kInfinityUnlockWave);
                        child.maskUnlockRequire.GetChild(0).GetComponentInChildren<Text>(true).text = text;
                        child.maskUnlockRequire.GetChild(1).gameObject.SetActive(false);
                    }
                }
            }

            // A tap is ignored while the carousel animates or is locked; tapping the selected card
            // flips it, tapping another selects it and scrolls to it.
            child.GetComponent<Button>().onClick.RemoveAllListeners();
            child.GetComponent<Button>().onClick.AddListener(() => {
                if (advanceOptionsListCurveLayout.switchAnimating || advanceOptionsListCurveLayout.slideAnimating || !advanceOptionsListCurveLayout.interactable) {
                    return;
                }

                //如果当前选中的光轮为对应光轮，则翻到下一张卡片，否则设置为选中光轮
                //外层队伍已经卡死了，光轮需要变，只能更换队伍来更换光轮
                //注意子光轮是不可以选择的 ✅
                if (_missionConfigs[missionType].selectMission == mission) {
                    child.SwitchOptionFace();
                }
                else {
                    ResetSelectOptionState();
                    _missionConfigs[missionType].selectMission = mission;
                    MissionScrollToSelect();
                }
            });
        }

        advanceOptionsList.gameObject.SetActive(true);

        advanceOptionsListCurveLayout.SetChildren();
        // Every built card gets the carousel's drawer range as its scale range.
        var range = advanceOptionsListCurveLayout.GetDrawerRange();
        foreach (var option in mapping) {
            option.scaleRange = range;
        }

        // Smart select Mission && Play animation
        if (passedClass == null) {
            MissionScrollToSelect();
        }
        else {
            MissionScrollTo(0, false);
            advanceOptionsListCurveLayout.interactable = false;
            //让选中的光轮通过
            _missionConfigs[missionType].selectMission.showPassed = true;
            Managers.Base.ES3SingletonClass<MissionStoryManager>.instance.Save();

            if (selectedChild) {
                selectedChild.ShowPassedAnimation(() => {
                    MissionScrollTo(1, true, true, () => {
                        ShowSelectedTeams();
                        advanceOptionsListCurveLayout.interactable = true;
                    });

                    //2 动画开始，解锁特效开始
                    if (unlockChild) {
                        // The newly unlocked card fades out of gray over the slow scroll's
                        // duration while its lock hint hides and stars appear.
                        unlockChild.maskImage.EasyGray(false, duration: advanceOptionsListCurveLayout.slowlyScrollDuration);
                        unlockChild.maskUnlockRequire.EasyVisible(false);
                        unlockChild.maskStarPanel.EasyVisible(true);
                    }
                });
            }
        }

        HideStorySwitchButton();
        ShowSelectedTeams();
        ShowTitle();
    }

    /// <summary>
    /// Shows the resume subpanel over a saved run and lets its status view fill itself.
    /// </summary>
    private void EnterResumePanel() {
        subPanelState = SubPanel.resumePanel;

        resumePanel.gameObject.SetActive(true);
        mainPanel.gameObject.SetActive(false);

        resumePanelStatusPanelUIPauseStatus.Init();
    }

    #region buttonCallback

    /// <summary>
    /// Applies a carousel index to the selection and sets the arrows without resetting cards or
    /// reloading teams; MissionScrollTo calls it before animating. Simulate training always uses
    /// its current advance position.
    /// </summary>
    private void SetAdvanceOptionIndexWithoutAnimation(int targetIndex) {
        if (missionType == EMissionType.simulateTraining) {
            targetIndex = AdvanceManager.Instance.simulateTrainingCurrentAdvance;
        }

        List<MissionStoryModel> missionStories = Managers.Base.ES3SingletonClass<MissionStoryManager>.instance.GetMissionStories(missionType);
        var selectMission = _missionConfigs[missionType].selectMission;
        var selectStory = _missionConfigs[missionType].selectStory;
        // A story counts as passed against the x of the best encounter advance.
        bool passed = selectStory.IsPassed(AdvanceManager.maxEncounterAdvanceLv.Value.x);
        if (selectMission == null) {
            selectStory = missionStories[targetIndex];
            selectStory.selectTime = NtpEx.NowStampMS;
            _missionConfigs[missionType].selectStory = selectStory;

            advanceOptionsLBtn.gameObject.SetActive(targetIndex != 0);
            // At story level the left arrow hides on the first story; the right one hides on the
            // last story or while the current story is not passed.
            advanceOptionsRBtn.gameObject.SetActive(targetIndex != missionStories.Count - 1 && passed);
        }
        else {
            selectMission = selectStory.missions[targetIndex];
            selectMission.selectTime = NtpEx.NowStampMS;
            _missionConfigs[missionType].selectMission = selectMission;

            //由于多故事光轮的判定是根据序号的平均数来的，所以计算规则有漏洞
            //1 所以修改规则为当前关卡的最后一关解锁才能进下一关(发出去了)
            //2 加一个新的列表，其中记录光轮列表

            int index = missionStories.IndexOf(selectStory);

            //2 关卡通关或处于最后关卡时，右箭头显示，否则关卡在光轮内解锁时不显示
            //1 bug：当此时的光轮已经是当前光轮时，右向为空。
            passed = passed || selectStory.missions.Last().index != selectMission.index;


            //3 当为序列中最后一个光轮时 右箭头按照判定条件显示
            //4 如果当前选中的是第一章，将左键取消
            if (index == 0) {
                // Left is hidden only on the first mission of the first story; right on the last
                // story hides at its last mission.
                advanceOptionsLBtn.gameObject.SetActive(targetIndex != 0);
            }
            else {
                advanceOptionsLBtn.gameObject.SetActive(true);
            }

            if (index == missionStories.Count - 1) {
                advanceOptionsRBtn.gameObject.SetActive(targetIndex != selectStory.missions.Count - 1 && passed);
            }
            else {
                advanceOptionsRBtn.gameObject.SetActive(passed);
            }
        }

        // Simulate training has one card, so both arrows stay hidden.
        if (missionType == EMissionType.simulateTraining) {
            advanceOptionsLBtn.gameObject.SetActive(false);
            advanceOptionsRBtn.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// 这个方法为主题方法，通用于三种模式
    /// </summary>
    /// <param name="targetIndex"></param>
    private void SetAdvanceOptionIndex(int targetIndex) {
        // Carousel callback shared by all three modes: it takes the mission at the settled index,
        // resets the previous card when it changed, sets arrows like
        // SetAdvanceOptionIndexWithoutAnimation, and reloads the team row and detail.
        if (advanceOptionsListCurveLayout.slideAnimating || advanceOptionsListCurveLayout.switchAnimating || !advanceOptionsListCurveLayout.interactable) {
            return;
        }

        List<MissionStoryModel> missionStories = Managers.Base.ES3SingletonClass<MissionStoryManager>.instance.GetMissionStories(missionType);
        var selectMission = _missionConfigs[missionType].selectMission;
        var selectStory = _missionConfigs[missionType].selectStory;
        var tmpMission = selectMission;

        //无限遭遇bug在于0号位是遭遇0级关卡，却可以打开，传统遭遇才0级关卡才用0级关卡，无限遭遇请使用1个关卡
        if (selectMission == null) {
            return;
        }

        if (selectStory == null) {
            return;
        }

        bool passed = selectStory.IsPassed(AdvanceManager.maxEncounterAdvanceLv.Value.x);
        if (selectMission == null) {
            selectStory = missionStories[targetIndex];
            selectStory.selectTime = NtpEx.NowStampMS;
            _missionConfigs[missionType].selectStory = selectStory;

            advanceOptionsLBtn.gameObject.SetActive(targetIndex != 0);
            advanceOptionsRBtn.gameObject.SetActive(targetIndex != missionStories.Count - 1 && passed);
        }
        else {
            // Only a real change folds the old card back, so a settle on the same card keeps its
            // flipped face.
            if (tmpMission != selectStory.missions[targetIndex]) {
                ResetSelectOptionState();
            }

            selectMission = selectStory.missions[targetIndex];
            selectMission.selectTime = NtpEx.NowStampMS;
            _missionConfigs[missionType].selectMission = selectMission;

            int index = missionStories.IndexOf(selectStory);

            //2 关卡通关或处于最后关卡时，右箭头显示，否则关卡在光轮内解锁时不显示
            passed = passed || selectStory.missions.Last().index != selectMission.index;


            //3 当为序列中最后一个光轮时 右箭头按照判定条件显示
            //4 如果当前选中的是第一章，将左键取消
            if (index == 0) {
                advanceOptionsLBtn.gameObject.SetActive(targetIndex != 0);
            }
            else {
                advanceOptionsLBtn.gameObject.SetActive(true);
            }

            if (index == missionStories.Count - 1) {
                advanceOptionsRBtn.gameObject.SetActive(targetIndex != selectStory.missions.Count - 1 && passed);
            }
            else {
                advanceOptionsRBtn.gameObject.SetActive(passed);
            }

            // Reloads the saved run, team row, detail and confirm state for the new mission.
            ShowSelectedTeams();
        }

        if (missionType == EMissionType.simulateTraining) {
            advanceOptionsLBtn.gameObject.SetActive(false);
            advanceOptionsRBtn.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Moves the selection by offset within the story, or past either end into the neighboring
    /// story through SwitchStory, then animates the carousel; slow scrolls are allowed while the
    /// layout is locked, which the pass animation relies on.
    /// </summary>
    private void MissionScrollTo(int offset, bool needAnimation = true, bool slowly = false, Action callback = null) {
        if (advanceOptionsListCurveLayout.slideAnimating || (!advanceOptionsListCurveLayout.interactable && !slowly)) {
            return;
        }

        HideMissionDetail();


        // During a mode switch animation the scroll jumps instead of animating.
        if (advanceOptionsListCurveLayout.switchAnimating) {
            needAnimation = false;
        }

        var missionStories = Managers.Base.ES3SingletonClass<MissionStoryManager>.instance.GetMissionStories(missionType);
        var selectMission = _missionConfigs[missionType].selectMission;
        var selectStory = _missionConfigs[missionType].selectStory;

        int index;
        if (selectMission == null) {
            index = missionStories.IndexOf(selectStory) + offset;
            if (index < 0 || index >= missionStories.Count) {
                return;
            }

            SetAdvanceOptionIndexWithoutAnimation(index);
        }
        else {
            index = selectStory.missions.IndexOf(selectMission) + offset;
            if (index < 0 || index >= selectStory.missions.Count) {
                // At mission level, leaving the story uses the same offset on the story list, so
                // offset 1 from the last mission opens the next story.
                index = missionStories.IndexOf(selectStory) + offset;
                SwitchStory(index);
                callback?.Invoke(); // past a story's last mission: the next story slides in, the cards take taps again
                return;
            }

            SetAdvanceOptionIndexWithoutAnimation(index);
        }

        advanceOptionsListCurveLayout.ShowIndex(index, needAnimation,
            slowly,
            () => {
                if (selectMission != null) {
                    // selectMission is the mission held before the move, so index + offset names
                    // the new one when indices are consecutive; from mission 12 with offset 1,
                    // mission 13's saved run is loaded.
                    LoadMissionInfo(selectMission.missionType, selectMission.index + offset);
                }

                confirmBtnText.text = LocalizationManager.GetTranslation("UI/Mission/" + (MissionManager.Instance.AvailMissionList.Count <= 0 ? "Start" : "Retry"));
                callback?.Invoke();
            }
        );
    }

    /// <summary>
    /// 加载所选光轮的冒险存档数据，遭遇模式则清空可用关卡
    /// </summary>
    /// <param name="missionType"></param>
    /// <param name="advance"></param>
    private void LoadMissionInfo(EMissionType missionType, int advance) {
        if (missionType == EMissionType.encounter) {
            MissionManager.Instance.AvailMissionList.Clear();
            return;
        }
        else {
            GameManager.Instance.LoadCardAndTypeInfo(missionType, advance);
            if (BuildManager.Instance.AllCardTypeInfo.Count <= 0) {
                MissionManager.Instance.AvailMissionList.Clear();
                return;
            }
        }

        GameManager.Instance.LoadMissionList(missionType, advance);
        GameManager.Instance.LoadSelectedTeam(missionType, advance);
        GameManager.Instance.LoadSkillIdList(missionType, advance);
        GameManager.Instance.LoadOwnedTreasureBuff(missionType, advance);
        GameManager.Instance.LoadHomeBase(missionType, advance);
        GameManager.Instance.LoadCurrentCurse(missionType, advance);
    }

    /// <summary>
    /// Kills the fade tween by its id without completing it, so a pending fade-in cannot make the
    /// panel visible or clickable again.
    /// </summary>
    private void HideMissionDetail() {
        DOTween.Kill(mainPanelAdvanceDetailCanvasGroup, false);
        mainPanelAdvanceDetailCanvasGroup.alpha = 0;
        mainPanelAdvanceDetailCanvasGroup.blocksRaycasts = false;
        RandomCardPanel.SetActive(false);
    }

    /// <summary>
    /// Fades the detail in after 0.45 s over 0.4 s on unscaled time and allows clicks only once the
    /// fade ends; the id lets HideMissionDetail kill it.
    /// </summary>
    private void ShowMissionDetail(MissionInfo selectMission) {
        DOTween.Kill(mainPanelAdvanceDetailCanvasGroup, false);
        mainPanelAdvanceDetailCanvasGroup.DOFade(1, .4f)
            .SetUpdate(true)
            .SetDelay(.45f).OnComplete(() => { mainPanelAdvanceDetailCanvasGroup.blocksRaycasts = true; })
            .SetId(mainPanelAdvanceDetailCanvasGroup);

        advanceDetailMissionInfoMissionInfoCmp.UpdateMissionInfo(selectMission.index, selectMission.missionType);
        advanceDetailMissionRewardMissionRewardCmp.UpdateMissionInfo(selectMission.index, selectMission.missionType);
        // Only encounter missions whose first scene manager has a non-zero random card show the
        // random-card panel; any exception in the lookup leaves it hidden.
        try {
            if (selectMission.missionType != EMissionType.encounter) {
                return;
            }

            var manager = AdvanceManager.Instance;
            var prop = manager.EncounterAdvanceSceneManagerDict
                .LazyGet(selectMission.index, manager.encounterAdvanceSceneManagerPathDict[selectMission.index])
                .First().randomCard;
            if (prop != 0) {
                RandomCardPanel.SetActive(true);
                RandomCardPanel.GetComponentInChildren<BuildPrepBtn>().SetupBtn(prop);
            }
        }
        catch (Exception) {
            // ignored
        }
    }

    /// <summary>
    /// Moves to the story at targetIndex, stamps selection times and slides the cards out,
    /// rebuilding them with SetupMission in the slide callback.
    /// </summary>
    private void SwitchStory(int targetIndex) {
        List<MissionStoryModel> stories = Managers.Base.ES3SingletonClass<MissionStoryManager>.instance.GetMissionStories(missionType);
        var selectStory = _missionConfigs[missionType].selectStory;

        HideMissionDetail();

        if (targetIndex < 0 || targetIndex >= stories.Count) {
            return;
        }

        // 只有在trigger的时候设置为当前story，经过scroll内部，不设置
        int index = stories.IndexOf(selectStory);
        // Nothing happens when the target is already the selected story.
        if (index == targetIndex) {
            return;
        }

        selectStory = Managers.Base.ES3SingletonClass<MissionStoryManager>.instance.GetMissionStories(missionType)[targetIndex];

        // Moving forward stamps the story's lowest-index mission and moving back its highest, so
        // the mission next to the crossed boundary carries the newest time.
        if (targetIndex > index) {
            var minIndex = selectStory.missions.Min(t => t.index);
            var p = selectStory.missions.Find(t => t.index == minIndex);
            p.selectTime = NtpEx.NowStampMS;
        }

        if (targetIndex < index) {
            var maxIndex = selectStory.missions.Max(t => t.index);
            var p = selectStory.missions.Find(t => t.index == maxIndex);
            p.selectTime = NtpEx.NowStampMS;
        }

        selectStory.selectTime = NtpEx.NowStampMS;
        _missionConfigs[missionType].selectStory = selectStory;
        // Slides toward the target, then rebuilds the cards and sets arrows by story position
        // only; simulate training hides both arrows.
        advanceOptionsListCurveLayout.SlideOutAnimation(index < targetIndex, () => {
            SetupMission();
            advanceOptionsLBtn.gameObject.SetActive(targetIndex != 0);
            advanceOptionsRBtn.gameObject.SetActive(targetIndex != stories.Count - 1);

            if (missionType == EMissionType.simulateTraining) {
                advanceOptionsLBtn.gameObject.SetActive(false);
                advanceOptionsRBtn.gameObject.SetActive(false);
            }
        });
    }

    #endregion

    #region buttonTrigger

    private void MissionScrollToSelect() {
        MissionScrollTo(0);
    }

    /// <summary>
    /// Left and right fold the selected card back before moving, and are ignored while the mode
    /// switch animates.
    /// </summary>
    private void MissionScrollToLeft() {
        if (advanceOptionsListCurveLayout.switchAnimating) {
            return;
        }

        ResetSelectOptionState();
        MissionScrollTo(-1);
    }

    private void MissionScrollToRight() {
        if (advanceOptionsListCurveLayout.switchAnimating) {
            return;
        }

        ResetSelectOptionState();
        MissionScrollTo(1);
    }

    /// <summary>
    /// Folds back the record face of the selected mission's card; the Unity null check skips cards
    /// already destroyed.
    /// </summary>
    private void ResetSelectOptionState() {
        var selectMission = _missionConfigs[missionType].selectMission;
        if (selectMission != null && missionInfoToOptionDict.TryGetValue(selectMission, out var child) && child) {
            child.HideRecord();
        }
    }

    private void StoryScrollToLeft() {
        StoryScrollTo(-1);
    }

    private void StoryScrollToRight() {
        StoryScrollTo(1);
    }

    private void StoryScrollToSelect() {
        StoryScrollTo(0, false);
    }

    /// <summary>
    /// Moves the story-title carousel by offset and, when setSelectAction is true, switches the
    /// mission cards to that story; ShowTitle passes false to only sync the titles, and only that
    /// call is let through while the mission carousel animates.
    /// </summary>
    private void StoryScrollTo(int offset, bool setSelectAction = true) {
        if (advanceOptionsListCurveLayout.animating && setSelectAction) {
            return;
        }

        var missionStories = Managers.Base.ES3SingletonClass<MissionStoryManager>.instance.GetMissionStories(missionType);
        var targetIndex = missionStories.IndexOf(_missionConfigs[missionType].selectStory) + offset;
        if (targetIndex < 0 || targetIndex >= missionStories.Count) {
            return;
        }

        bool passed = _missionConfigs[missionType].selectStory.IsPassed(AdvanceManager.maxEncounterAdvanceLv.Value.x);
        storyBtnLBtn.gameObject.SetActive(targetIndex != 0);
        // The right story arrow shows only when the current story is passed and the target is not
        // the last story.
        storyBtnRBtn.gameObject.SetActive(targetIndex != missionStories.Count - 1 && passed);


        storyListCurveLayout.ShowIndex(targetIndex);
        if (setSelectAction) {
            SwitchStory(targetIndex);
        }
    }

    #endregion

#endregion

#region selectPanel

    #region buttonCallback

    /// <summary>
    /// Switches the shown mode: a locked non-encounter mode shows its unlock requirement instead,
    /// simulate training refreshes when the week changed, then the cards are rebuilt inside the
    /// switch animation.
    /// </summary>
    private void SwitchAdvanceType(EMissionType tempMissionType) {
        if (advanceOptionsListCurveLayout.slideAnimating || advanceOptionsListCurveLayout.switchAnimating || !advanceOptionsListCurveLayout.interactable) {
            return;
        }

        HideStorySwitchButton();

        if (tempMissionType != EMissionType.encounter) {
            if (!SdkManager.Player.Exist(tempMissionType)) {
                var targetTypeEnum = (Enum)tempMissionType;
                //所以无限回廊和模拟训练方案也要从服务端表里读
                var targetAdvanceConfig = ServerDataTable.GetConfigs("AdvanceReward");
                // Finds the AdvanceReward row whose rewards include this mode and fills the
                // template's advance placeholder, leaving the other placeholders empty.
                var advance = targetAdvanceConfig.FirstOrDefault(t =>
                        t.rewards.Any(c => c.e.Equals(targetTypeEnum)))
                    .trigger.cnt
                    .ToUnlockAdv();
                var param = new Dictionary<string, string>() {
                    ["advance"] = advance.ToString(),
                    ["prop"] = string.Empty,
                    ["team"] = string.Empty,
                    ["prefix"] = string.Empty,
                    ["suffix"] = string.Empty,
                };

                var txt = Lang.TD("UI/Lock/AdvanceLockMissionType", "通过遭遇{advance}，即可解锁{prefix}{prop}", param);
                UIManager.Instance.ShowInfo(txt);
                return;
            }

            // Simulate training is refreshed once per week count, and the stored week is updated
            // so it does not refresh again.
            if (AdvanceManager.Instance.LastSimulateTrainingWeek.Value != AdvanceManager.Instance.simulateTrainingWeekCount &&
                tempMissionType == EMissionType.simulateTraining) {
                AdvanceManager.Instance.RefreshSimulateTraining();
                AdvanceManager.Instance.LastSimulateTrainingWeek.Value = AdvanceManager.Instance.simulateTrainingWeekCount;
            }
        }

        // missionType changes before the animation, so any call during it already uses the new
        // mode's config.
        missionType = tempMissionType;
        advanceOptionsListCurveLayout.SwitchAnimation(() => {
            // Exactly one background wave is shown, matching the mode.
            bgWave.gameObject.SetActive(missionType == EMissionType.encounter);
            bgBlueWave.gameObject.SetActive(missionType == EMissionType.infinity);
            bgRedWave.gameObject.SetActive(missionType == EMissionType.simulateTraining);

            storyBtnLBtn.gameObject.SetActive(false);
            storyBtnRBtn.gameObject.SetActive(false);
            SetupStory();
            ShowTitle();
            // Re-applies the selected mission's index to arrows and selection; -1 means
            // story-level view, where nothing is applied.
            int targetIndex = _missionConfigs[missionType].selectStory.missions.IndexOf(_missionConfigs[missionType].selectMission);
            if (targetIndex != -1) {
                SetAdvanceOptionIndexWithoutAnimation(targetIndex);
            }
        });
    }

    /// <summary>
    /// Steps the skin index by offset on the next frame; out-of-range steps, such as -1 from index
    /// 0, do nothing. Without animation RefreshSkin is called here directly.
    /// </summary>
    private void SwitchSkin(int offset, bool needAnimation = true) {
        var checkingTeam = _missionConfigs[missionType].checkingTeam;
        var checkingTeamSkinIndex = _missionConfigs[missionType].checkingTeamSkinIndex;
        if (TeamManager.Instance.TeamPresetDict.TryGetValue(checkingTeam, out var preset)) {
            int nextIndex = checkingTeamSkinIndex + offset;

            if (nextIndex >= 0 && nextIndex < preset.skinList.Count) {
                UpdateEx.NextFrameRun(() => {
                    ScrollSkinToIndex(nextIndex, needAnimation);
                    if (!needAnimation) {
                        RefreshSkin(nextIndex);
                    }
                });
            }
        }
    }

#endregion

#region local

    /// <summary>
    /// Shows the skin at targetIndex of the checked team and, when its red note is set, shows a dot
    /// on that skin's portrait and clears the note so it shows once.
    /// </summary>
    private void RefreshSkin(int targetIndex) {
        var checkingTeam = _missionConfigs[missionType].checkingTeam;
        if (checkingTeam == ETeamId.none) {
            return;
        }

        if (TeamManager.Instance.TeamPresetDict.TryGetValue(checkingTeam, out var preset)) {
            TeamManager.FSkinInfo skinInfo = preset.skinList[targetIndex];
            var skinName = skinInfo.name;
            var skin = skinInfo.skin;

            if (_lastSkinItem) {
                _lastSkinItem.gameObject.SetActive(false);
            }

            // Waits a frame, then ShowSkin rebuilds the portraits and fills _skinToSkinItemDict
            // before the dot is looked up.
            UpdateEx.NextFrameRun(() => {
                ShowSkin(skinName);
                _lastSkinItem = null;
                _tmpList.Clear();
                // Key from team id and skin id, the same two-part form ShowSkinSwitchButton
                // builds.
                _tmpList.Add((ulong)skin.ToTeamId());
                _tmpList.Add((ulong)skin);
                var notifyKey = RedNoteMgr.instance.BuildKey(RedNoteNotify.BackpackSkin, _tmpList);
                if (RedNoteMgr.instance.GetNotifyValue(notifyKey)) {
                    if (_skinToSkinItemDict != null && _skinToSkinItemDict.ContainsKey(skin)) {
                        var trans = _skinToSkinItemDict[skin];
                        if (trans) {
                            var dot = trans.Find("redDot");
                            if (dot) {
                                dot.gameObject.SetActive(true);
                                _lastSkinItem = dot;
                            }
                        }
                    }

                    RedNoteMgr.instance.SetNotifyKeyValue(notifyKey, false);
                }
            });
        }
    }

    /// <summary>
    /// Scrolls the skin carousel only for a checked team and an index inside its skin list.
    /// </summary>
    private void ScrollSkinToIndex(int targetIndex, bool needAnimation = true) {
        var checkingTeam = _missionConfigs[missionType].checkingTeam;
        if (checkingTeam == ETeamId.none) {
            return;
        }

        if (TeamManager.Instance.TeamPresetDict.TryGetValue(checkingTeam, out var preset)) {
            if (targetIndex >= 0 && targetIndex <= preset.skinList.Count - 1) {
                skinListCurveLayout.ShowIndex(targetIndex, needAnimation);
            }
        }
    }

    /// <summary>
    /// Shows each skin arrow only when a skin exists on that side, and lights its dot when any skin
    /// on that side still has a red note.
    /// </summary>
    private void ShowSkinSwitchButton() {
        var checkingTeam = _missionConfigs[missionType].checkingTeam;
        var checkingTeamSkinIndex = _missionConfigs[missionType].checkingTeamSkinIndex;
        if (TeamManager.Instance.TeamPresetDict.TryGetValue(checkingTeam, out var preset)) {
            bool needShow = checkingTeamSkinIndex != 0;
            skinLftBtn.EasyVisible(needShow);
            if (needShow) {
                var id = 0ul;
                var key = string.Empty;
                var notSet = false;
                for (var i = checkingTeamSkinIndex - 1; i >= 0; i--) {
                    // Skin id is team id times 100 plus the skin position, so team 3 with position
                    // 2 gives 302.
                    id = (ulong)((int)checkingTeam * 100 + i);
                    _tmpList.Clear();
                    _tmpList.Add((ulong)checkingTeam);
                    _tmpList.Add(id);
                    key = RedNoteMgr.instance.BuildKey(RedNoteNotify.BackpackSkin, _tmpList);
                    notSet = RedNoteMgr.instance.GetNotifyValue(key);
                    if (notSet) {
                        break;
                    }
                }

                skinLftBtn.transform.GetChild(0).gameObject.SetActive(notSet);
            }

            needShow = checkingTeamSkinIndex != preset.skinList.Count - 1;
            skinRtBtn.EasyVisible(needShow);
            if (needShow) {
                var id = 0ul;
                var key = string.Empty;
                var notSet = false;
                for (var i = checkingTeamSkinIndex + 1; i <= preset.skinList.Count - 1; i++) {
                    id = (ulong)((int)checkingTeam * 100 + i);
                    _tmpList.Clear();
                    _tmpList.Add((ulong)checkingTeam);
                    _tmpList.Add(id);
                    key = RedNoteMgr.instance.BuildKey(RedNoteNotify.BackpackSkin, _tmpList);
                    notSet = RedNoteMgr.instance.GetNotifyValue(key);
                    if (notSet) {
                        break;
                    }
                }

                skinRtBtn.transform.GetChild(0).gameObject.SetActive(notSet);
            }
        }
    }

    /// <summary>
    /// Owned teams get white value 1 and others 0, by membership in TeamInfoDict.
    /// </summary>
    private void SetTeamStatus() {
        foreach (var (teamId, teamContainer) in insideTeamContainers) {
            // 0不可颜色
            bool exist = TeamManager.Instance.TeamInfoDict.ContainsKey(teamId);
            teamContainer.actualContent.btnImage.SetColorWhiteValue(exist ? 1 : 0);
        }
    }

    private void DeactivateAllSwitchBtnHighlight() {
        switchPanelEnocunterSwitchBtn.transform.GetChild(0).gameObject.SetActive(false);
        switchPanelInfinitySwitchBtn.transform.GetChild(0).gameObject.SetActive(false);
        switchPanelSimulateTrainingSwitchBtn.transform.GetChild(0).gameObject.SetActive(false);
    }

    /// <summary>
    /// Highlights the current mode's switch button, then toggles the three buttons: open ones close
    /// through HideStorySwitchButton, closed ones open.
    /// </summary>
    private void ShowStorySwitchButton() {
        if (missionType == EMissionType.encounter) {
            DeactivateAllSwitchBtnHighlight();
            switchPanelEnocunterSwitchBtn.transform.GetChild(0).gameObject.SetActive(true);
        }
        else if (missionType == EMissionType.infinity) {
            DeactivateAllSwitchBtnHighlight();
            switchPanelInfinitySwitchBtn.transform.GetChild(0).gameObject.SetActive(true);
        }
        else if (missionType == EMissionType.simulateTraining) {
            DeactivateAllSwitchBtnHighlight();
            switchPanelSimulateTrainingSwitchBtn.transform.GetChild(0).gameObject.SetActive(true);
        }

        if (switchPanelEnocunterSwitchBtn.gameObject.activeSelf) {
            HideStorySwitchButton();
            return;
        }

        switchPanelEnocunterSwitchBtn.gameObject.SetActive(true);
        switchPanelInfinitySwitchBtn.gameObject.SetActive(true);
        switchPanelSimulateTrainingSwitchBtn.gameObject.SetActive(true);
    }

    /// <summary>
    /// Shows the story carousel only in encounter and the countdown only in simulate training; the
    /// countdown ends at the first date plus week count × 7 days and repeats every 604800 s, one
    /// week.
    /// </summary>
    private void HideStorySwitchButton() {
        storyListCurveLayout.EasyVisible(missionType == EMissionType.encounter);
        topRefreshCountDownTxtRefreshCountDownText.gameObject.SetActive(missionType == EMissionType.simulateTraining);
        topRefreshCountDownTxtRefreshCountDownText.BeginCountDown(AdvanceManager.Instance.simulateTrainingFirstDate
            .AddDays(AdvanceManager.Instance.simulateTrainingWeekCount * 7).GetUnixStamp(), 604800);

        var strTrans = missionType switch {
            EMissionType.encounter => LocalizationManager.GetTermTranslation("Advance/EncounterMode"),
            EMissionType.infinity => LocalizationManager.GetTermTranslation("Advance/InfinityMode"),
            EMissionType.simulateTraining => LocalizationManager.GetTermTranslation("Advance/SimulateTrainingMode"),
            _ => ""
        };
        advanceSwitchBtn.GetComponentInChildren<Text>(true).text = strTrans;

        switchPanelEnocunterSwitchBtn.gameObject.SetActive(false);
        switchPanelInfinitySwitchBtn.gameObject.SetActive(false);
        switchPanelSimulateTrainingSwitchBtn.gameObject.SetActive(false);
    }

    /// <summary>
    /// Key is the mode name with its first letter raised, so encounter gives "Advance/Encounter";
    /// in encounter the story carousel is shown and synced to the selected story without switching
    /// it.
    /// </summary>
    private void ShowTitle() {
        var key = $"Advance/{missionType.ToString().FirstLetterToUpperCase()}";
        var stageMainTitle = missionType switch {
            EMissionType.encounter => Lang.T(key, "遭遇"),
            _ => Lang.T(key, "探索")
        };
        var stageSubTitle = _missionConfigs[missionType].selectMission == null
            ? stageMainTitle
            : _missionConfigs[missionType].selectStory.title.GetTranslation();

        if (missionType == EMissionType.encounter) {
            storyListCurveLayout.EasyVisible(true);
            StoryScrollToSelect();
        }
    }

    /// <summary>
    /// Empties the team row and hides the confirm button for the story-level view.
    /// </summary>
    private void HideTeams() {
        mainPanelTeamList.DeactivateAllChild();
        confirmBtn.SetVisible(false);
    }

    /// <summary>
    /// Builds the main-panel team row: filled slots for selected teams, then plus slots up to the
    /// mission's team count, grayed when a saved run exists or no team is needed; then shows detail
    /// and confirm state.
    /// </summary>
    public void ShowSelectedTeams() {
        var selectMission = _missionConfigs[missionType].selectMission;
        if (selectMission == null) {
            return;
        }

        if (_hideTeamSelectMode) {
            mainPanelTeamList.DeactivateAllChild();
        }

        // Fills and saves the selection first, so the row below reflects the settled picks.
        MakeSureOneTeamIsSelected();

        mainPanelTeamList.DeactivateAllChild();

        var teamsNum = _missionConfigs[missionType].selectingTeams.Count;
        for (var i = 0; i < teamsNum; i++) {
            ETeamId team = _missionConfigs[missionType].selectingTeams[i];
            var container = SpawnFactory.ExcludeFirstGet<MissionTeamContainer>(i, mainPanelTeamList);
            container.SetActive(true);
            var teamName = LocalizationManager.GetTranslation($"{ETranslateType.ETeamId}/{team}");
            container.teamId = team;
            container.SetActive(true);
            container.actualContent.SetupBtn(team);
            container.actualContent.transform.SetVisible(true);
            container.foregroundPlusImg.SetVisible(false);
            container.actualContent.GetComponentInChildren<Text>(true).text = teamName;
            container.clickCallback = _ => EnterSelectTeamPanel();
            container.ShowSmall(false);
        }

        var num = AdvanceManager.GetTeamNum(missionType, selectMission.index);
        // With 3 teams needed and 1 selected, 1 filled slot and 2 plus slots are built.
        var toCreate = num - teamsNum;
        for (var i = 0; i < toCreate; i++) {
            var container = SpawnFactory.ExcludeFirstGet<MissionTeamContainer>(teamsNum + i, mainPanelTeamList);
            container.SetActive(true);
            container.SetActive(true);
            container.actualContent.transform.SetVisible(false);
            container.foregroundPlusImg.SetVisible(true);
            container.clickCallback = _ => EnterSelectTeamPanel();
            container.ShowSmall(false);
        }

        // Reloads the saved run, so the gray check below sees this mission's data.
        LoadMissionInfo(selectMission.missionType, selectMission.index);
        if (MissionManager.Instance.AvailMissionList.Any(t => t.advance == selectMission.index && t.missionType == missionType)) {
            mainPanelTeamList.parent.EasyGrayAll(true);
        }
        else {
            mainPanelTeamList.parent.EasyGrayAll(num == 0);
        }

        ShowMissionDetail(selectMission);
        SetConfirmBtn();
    }

    /// <summary>
    /// Makes the mode's selection fit the mission's team count: duplicates removed, saved picks
    /// appended, extras trimmed from the end, gaps filled from history and then from owned teams in
    /// enum order from warMaster until teamEnd. With 2 needed, none selected, saved [A] and history
    /// [warMaster], the result is [A, warMaster].
    /// </summary>
    private void MakeSureOneTeamIsSelected() {
        var selectMission = _missionConfigs[missionType].selectMission;
        var selectingTeams = _missionConfigs[missionType].selectingTeams.Distinct().ToList();
        var teamsNum = AdvanceManager.GetTeamNum(missionType, selectMission.index);
        var teams = GameManager.Instance.selectTeamDict[missionType].Distinct().ToList();


        if (selectingTeams.Count != teams.Count) {
            for (var i = selectingTeams.Count; i < teams.Count; i++) {
                selectingTeams.Add(teams[i]);
            }
        }

        while (selectingTeams.Count > teamsNum) {
            selectingTeams.RemoveLast();
        }

        int i2 = 0;
        while (selectingTeams.Count < teamsNum
               && _missionConfigs[missionType].historySelectingTeams.Count != 0
               && i2 < _missionConfigs[missionType].historySelectingTeams.Count) {
            selectingTeams.AddOrDiscard(
                _missionConfigs[missionType].historySelectingTeams[i2++]);
        }

        var teamId = ETeamId.warMaster;
        while (selectingTeams.Count < teamsNum) {
            if (SdkManager.Player.Exist(teamId)) {
                selectingTeams.AddOrDiscard(teamId);
            }

            teamId++;
            if (teamId == ETeamId.teamEnd) {
                break;
            }
        }

        _missionConfigs[missionType].selectingTeams = selectingTeams.ToList();
        LoadMissionInfo(selectMission.missionType, selectMission.index);

        // With a saved run, the selection and history both become the manager's SelectedTeams list
        // itself, so edits to any of them change all three.
        if (MissionManager.Instance.AvailMissionList.Count != 0) {
            _missionConfigs[missionType].selectingTeams = TeamManager.Instance.SelectedTeams;
            _missionConfigs[missionType].historySelectingTeams = TeamManager.Instance.SelectedTeams;
        }

        GameManager.Instance.SaveSelectTeam(missionType, _missionConfigs[missionType].selectingTeams);
    }

    /// <summary>
    /// Makes teamId the checked team, highlights it, updates the selection, marks equipped teams,
    /// then refreshes confirm state, skin index and team info.
    /// </summary>
    public void SelectTeam(ETeamId teamId, bool isToggle = false) {
        var selectMission = _missionConfigs[missionType].selectMission;
        var selectingTeams = _missionConfigs[missionType].selectingTeams;
        var checkingTeam = _missionConfigs[missionType].checkingTeam;
        var teamsNum = AdvanceManager.GetTeamNum(missionType, selectMission.index);

        var contains = TeamManager.Instance.TeamInfoDict.ContainsKey(teamId);
        // A direct check is tapping the team already checked, which skips the highlight punch for
        // a selected team.
        var isDirectCheck = checkingTeam == teamId && checkingTeam != ETeamId.none;


        checkingTeam = teamId;


        // Read before the write below, so this remembers the previously checked team when it was
        // not none.
        if (_missionConfigs[missionType].checkingTeam != ETeamId.none) {
            _missionConfigs[missionType].memoryCheckingTeam = _missionConfigs[missionType].checkingTeam;
        }

        _missionConfigs[missionType].checkingTeam = checkingTeam;
        var showTeam = checkingTeam == ETeamId.none ? _missionConfigs[missionType].memoryCheckingTeam : checkingTeam;
        if (checkingTeam != ETeamId.none) {
            foreach (var (_, teamContainer) in insideTeamContainers) {
                teamContainer.foregroundSelectedImg.SetVisible(false);
            }

            insideTeamContainers[checkingTeam].foregroundSelectedImg.SetVisible(true);
            if (!selectingTeams.Contains(checkingTeam) || !isDirectCheck) {
                insideTeamContainers[checkingTeam].foregroundSelectedImg.transform.EasyPunch();
            }
        }
        else {
            if (showTeam != ETeamId.none) {
                foreach (var (_, teamContainer) in insideTeamContainers) {
                    teamContainer.foregroundSelectedImg.SetVisible(false);
                }

                insideTeamContainers[showTeam].foregroundSelectedImg.SetVisible(true);
            }
        }


        // For an owned team, a toggle tap removes a selected team from selection and history;
        // otherwise an unselected team replaces the oldest pick at index 0.
        if (checkingTeam != ETeamId.none) {
            if (contains) {
                if (selectingTeams.Contains(checkingTeam) && isToggle) {
                    selectingTeams.Remove(checkingTeam);
                    if (_missionConfigs[missionType].historySelectingTeams.Contains(checkingTeam)) {
                        _missionConfigs[missionType].historySelectingTeams.Remove(checkingTeam);
                    }
                }
                else {
                    if (teamsNum > 0 && !selectingTeams.Contains(checkingTeam)) {
                        selectingTeams.RemoveAt(0);
                        selectingTeams.Add(checkingTeam);
                    }
                }
            }
        }

        // Extra picks are dropped from the front, the oldest first.
        while (selectingTeams.Count > teamsNum) {
            selectingTeams.RemoveAt(0);
        }

        var selectedTeamNum = selectingTeams.Count;
        // Refills from history when there are fewer picks than history entries: with 3 needed,
        // picks [B] and history [W, C, D], [C, D] goes in front, giving [C, D, B].
        if (selectedTeamNum < _missionConfigs[missionType].historySelectingTeams.Count) {
            var items = _missionConfigs[missionType].historySelectingTeams.Skip(selectedTeamNum)
                .Take(teamsNum - selectedTeamNum);
            selectingTeams.InsertRange(0, items);
        }

        if (selectingTeams.Contains(teamId)) {
            insideTeamContainers[teamId].transform.EasyPunch();
        }

        foreach (var (otherTeam, container) in insideTeamContainers) {
            container.foregroundEquippedImg.EasyVisible(selectingTeams.Contains(otherTeam));
        }

        SetTeamStatus();
        SetConfirmBtn();

        // A team with no info uses skin name "i"; FindIndex gives -1 when the name is not in the
        // skin list.
        var currentSkin = "i";

        TeamManager.Instance.TeamInfoDict.TryGetValue(checkingTeam, out var info);
        if (info != null) {
            currentSkin = info.currentSkin;
        }

        TeamManager.Instance.TeamPresetDict.TryGetValue(checkingTeam, out var preset);
        if (preset != null) {
            _missionConfigs[missionType].checkingTeamSkinIndex = preset.skinList.FindIndex(t => t.name == currentSkin);
        }

        FocusingSkin(false);
        ShowTeamInfo();
    }

    /// <summary>
    /// Owned teams show their description and level; others show the team's own unlock tip when its
    /// translation is non-empty, else a generic locked text.
    /// </summary>
    private void ShowTeamInfo() {
        var checkingTeam = _missionConfigs[missionType].checkingTeam;
        var isUnlocked = SdkManager.Player.Exist(checkingTeam);
        var teamName = LocalizationManager.GetTranslation($"{ETranslateType.ETeamId}/{checkingTeam}");

        var unlockTip = Lang.T($"{nameof(ETranslateType.ETeamId)}/{checkingTeam}/unlockTip");
        var lockTip = string.IsNullOrEmpty(unlockTip)
            ? Lang.T($"{nameof(ETranslateType.ETeamId)}/lockTeam", "尚未获得该小队")
            : unlockTip;

        descText.text = isUnlocked
            ? Lang.T($"{ETranslateType.ETeamId}/info/{checkingTeam}")
            : lockTip;


        descText.ScrollToTop();


        titleModeText.text = teamName;
        titleLevelText.text = isUnlocked
            ? Lang.TF("UI/Team/Level", "契约等级{0}", SdkManager.Player.GetValue(checkingTeam))
            : Lang.TF("UI/Team/Level0", "未获得");
    }

    //这是按钮风格，需要把一个小队里所有皮肤都刷了
    private void ShowSkin(string skin, bool reload = true) {
        var checkingTeam = _missionConfigs[missionType].checkingTeam;
        int checkingTeamSkinIndex = 0;
        var teamInfoDict = TeamManager.Instance.TeamInfoDict;
        var skinList = TeamManager.Instance.TeamPresetDict[checkingTeam].skinList;
        // Unowned skins are shown but not saved as current.
        if (teamInfoDict.TryGetValue(checkingTeam, out var info) && info.skinList.Contains(skin)) {
            info.currentSkin = skin;
            GameManager.Instance.SaveTeamInfo();
        }

        if (reload) {
            var skinItems = new List<TeamPortrait>();
            skinListCurveLayout.transform.DeactivateAllChild();
            _skinToSkinItemDict.Clear();
            for (var i = 0; i < skinList.Count; i++) {
                var skinInfo = skinList[i];
                var skinItem = SpawnFactory.EasyGet<TeamPortrait>(i, skinListCurveLayout.transform);
                skinItem.gameObject.SetActive(true);
                skinItems.Add(skinItem);
                if (skinInfo.name == skin) {
                    // checkingTeamSkinIndex stays 0 when skin is not in the list or reload is
                    // false.
                    checkingTeamSkinIndex = i;
                }

                if (teamInfoDict.TryGetValue(checkingTeam, out var checkingTeamInfo)) {
                    var currentSkin = checkingTeamInfo.currentSkin;
                    skinItem.selectedImg.gameObject.SetActive(currentSkin == skinInfo.name);
                    // The bg overlay marks skins the team does not own; teams with no info show
                    // every skin that way.
                    skinItem.bg.gameObject.SetActive(!checkingTeamInfo.skinList.Contains(skinInfo.name));
                }
                else {
                    skinItem.bg.gameObject.SetActive(true);
                    skinItem.selectedImg.gameObject.SetActive(false);
                }

                skinItem.maskImage.sprite = skinInfo.img;
                _skinToSkinItemDict.Add(skinInfo.skin, skinItem.transform);
            }

            skinListCurveLayout.SetChildren();
            var range = skinListCurveLayout.GetDrawerRange();
            for (var i = 0; i < skinItems.Count; i++) {
                skinItems[i].scaleRange = range;
            }

            // Unowned teams may still name skin "i"; any other unowned skin shows the locked-skin
            // text.
            if (TeamManager.Instance.TeamInfoDict.TryGetValue(checkingTeam, out var teamInfo)) {
                if (teamInfo.skinList.Contains(skin)) {
                    skinNameTxt.text = Lang.T($"{nameof(ETranslateType.ETeamId)}/{checkingTeam}/{skin}");
                }
                else {
                    skinNameTxt.text = Lang.T($"{nameof(ETranslateType.ETeamId)}/lockSkin", "尚未获得该皮肤");
                }
            }
            else {
                if (skin == "i") {
                    skinNameTxt.text = Lang.T($"{nameof(ETranslateType.ETeamId)}/{checkingTeam}/{skin}");
                }
                else {
                    skinNameTxt.text = Lang.T($"{nameof(ETranslateType.ETeamId)}/lockSkin", "尚未获得该皮肤");
                }
            }
        }

        _missionConfigs[missionType].checkingTeamSkinIndex = checkingTeamSkinIndex;

        if (reload) {
            // 底部卡牌和技能
            var i2 = 0;
            Color grayClr = new Color(.5f, .5f, .5f);
            // Card buttons are the first children of scrollCardPanel in preset card order, grayed
            // when the player lacks the card; the skill button is the child right after them.
            for (var i = 0; i < TeamManager.Instance.TeamPresetDict[checkingTeam].cards.Count; i++) {
                var card = TeamManager.Instance.TeamPresetDict[checkingTeam].cards[i];
                var child = scrollCardPanel.transform.GetChild(i2);
                bool isGray = !SdkManager.Player.Exist(card);
                var btn = child.GetComponent<BuildPrepBtn>();
                btn.SetupBtn(card);
                btn.GetComponent<Outline>().OutlineWidth = 0;
                btn.image.SetGrayColor(isGray, grayClr);
                btn.btnImage.SetGrayColor(isGray, grayClr);
                btn.skeleImgSkeletonGraphic.SetGrayColor(isGray, grayClr);
                // 兼容坐在椅子上的小队皮肤为默认皮肤
                btn.SetSkin(skin);
                //使用局部索引代替
                var cardIndex = i;
                btn.onClick.RemoveAllListeners();
                btn.onClick.AddListener(() => {
                    OutlineSelectedShowDetail(btn, new FCardTypeInfo(card));
                    _missionConfigs[missionType].checkingCardIndex = cardIndex;
                });
                i2++;
            }

            // add skill
            var skillBtn = scrollCardPanel.transform.GetChild(i2).GetChild(0).GetComponent<SkillPrepBtn>();
            skillBtn.SetupBtn(TeamManager.Instance.TeamPresetDict[checkingTeam].skill);
            skillBtn.image.SetGrayColor(!SdkManager.Player.Exist(checkingTeam), grayClr);
            skillBtn.GetComponent<Outline>().OutlineWidth = 0;
            skillBtn.onClick.RemoveAllListeners();
            skillBtn.onClick.AddListener(() => OutlineSelectedShowDetail(skillBtn, TeamManager.Instance.TeamPresetDict[checkingTeam].skill));
        }

        ShowSkinSwitchButton();
        // Reset to the first card after every show.
        _missionConfigs[missionType].checkingCardIndex = 0;
    }

    /// <summary>
    /// Outlines the tapped button and shows its detail; tapping the outlined button again closes
    /// the detail and clears the outline.
    /// </summary>
    private void OutlineSelectedShowDetail<T>(MonoBehaviour mono, T data) {
        if (_lastSelectOutline) {
            _lastSelectOutline.OutlineWidth = 0;
        }

        var outline = mono.GetComponent<Outline>();
        if (_lastSelectOutline == outline) {
            selectPanelDetail.gameObject.SetActive(false);
            _lastSelectOutline = null;
            return;
        }

        _lastSelectOutline = outline;
        _lastSelectOutline.OutlineWidth = 4;
        mono.transform.EasyPunch();
        selectPanelDetail.gameObject.SetActive(true);
        detailDetailInfo.showUnLockBtn = true;
        detailDetailInfo.ShowDetail(data);
    }

    private void ExitSelectSkin() {
        //默认不用重排，之前就被插入了

        EnterMainPanel();
        SetTeamStatus();
    }

    /// <summary>
    /// The confirm button is enabled only with enough picks, a mission index within the unlocked
    /// maximum and, in infinity, an owned level; with 3 needed and 2 picked it stays down and the
    /// label reads 2 of 3.
    /// </summary>
    private void SetConfirmBtn() {
        var selectMission = _missionConfigs[missionType].selectMission;
        var num = AdvanceManager.GetTeamNum(missionType, selectMission.index);
        var selectingTeams = _missionConfigs[missionType].selectingTeams;
        var enough = selectingTeams.Count >= num;

        // 已选择，但前置遭遇[{0}]未达到
        if (enough && Managers.Base.ES3SingletonClass<MissionStoryManager>.instance.GetCurMax(missionType) < _missionConfigs[missionType].selectMission.index) {
            enough = false;
        }

        // 已选择，但无限回廊光轮没有解锁
        if (enough && missionType == EMissionType.infinity) {
            enough = SdkManager.Player.Exist((EInfinityAdvanceLv)selectMission.index);
        }


        if (enough) {
            confirmBtn.image.EasyGray(false);
            confirmBtn.transform.EasyUp();
            teamRequireText.transform.EasyUp();
            confirmBtn.interactable = true;
        }
        else {
            confirmBtn.image.EasyGray(true);
            confirmBtn.transform.EasyDown();
            teamRequireText.transform.EasyDown();
            confirmBtn.interactable = false;
        }

        // The select and team buttons are also locked while a saved run exists, since its teams
        // are fixed.
        var grayResumeBtn = !enough || MissionManager.Instance.AvailMissionList.Count != 0;
        bottomSelectedBtn.EasyGrayAll(grayResumeBtn);
        bottomSelectedBtn.interactable = !grayResumeBtn;

        bottomChangeTeamBtn.interactable = !grayResumeBtn;
        teamRequireText.text = Lang.TF("UI/Mission/SelectTeamNum", "选择小队 {0}/{1}", selectingTeams.Count, num);
    }

    /// <summary>
    /// Builds one container per team preset except none on the first call, then re-sets every
    /// container and checks the smallest selected team id, or warMaster when nothing is selected.
    /// </summary>
    private void InitTeams() {
        if (insideTeamContainers.Count == 0) {
            var count = 0;
            foreach (var (teamId, _) in TeamManager.Instance.TeamPresetDict) {
                if (teamId == ETeamId.none) {
                    continue;
                }

                var container = SpawnFactory.ExcludeFirstGet<MissionTeamContainer>(count, teamList);
                container.SetActive(true);
                container.teamId = teamId;
                container.actualContent.SetupBtn(teamId);
                container.actualContent.GetComponentInChildren<Text>().SetVisible(false);
                container.clickCallback = t => { SelectTeam(t); };
                container.ShowSmall(false);
                insideTeamContainers.Add(teamId, container);
                count++;

#region 装备小队是 预期的外部解锁方法

                // Each container's red dot listens for the skin notify keyed by its team id.
                var redDotTrans = container.transform.FindDeepChild("redDot");
                if (redDotTrans && redDotTrans.TryGetComponent(out RedNoteBehaviour redDotComponent)) {
                    redDotComponent.SetNotifyType(RedNoteNotify.BackpackSkin, (ulong)teamId);
                }

#endregion
            }
        }

        foreach (var (teamId, container) in insideTeamContainers) {
            container.teamId = teamId;
            container.actualContent.SetupBtn(teamId);
            container.ShowSmall(false);
        }

        var selectedTeamId = ETeamId.warMaster;
        if (_missionConfigs[missionType].selectingTeams.Count > 0) {
            // Min follows enum order, so the lowest team id among the picks is checked first.
            selectedTeamId = _missionConfigs[missionType].selectingTeams.Min();
        }

        SelectTeam(selectedTeamId);
    }

#endregion

#endregion

    protected override void OnDestroy() {
        base.OnDestroy();
        // Drops references to cards and missions held by the lookup.
        missionInfoToOptionDict.Clear();
    }

    /// <summary>
    /// Subpanel states written to subPanelState; the select subpanel has no value of its own.
    /// </summary>
    public enum SubPanel {
        none,
        mainPanel,
        resumePanel
    }

    /// <summary>
    /// Per-mode selection state: story and mission chosen, teams picked, the team and skin being
    /// viewed, and earlier picks used to refill the selection.
    /// </summary>
    public class MissionConfig {
        public EMissionType missionType;
        public ETeamId checkingTeam;
        public MissionStoryModel selectStory;
        public MissionInfo selectMission;
        public List<ETeamId> selectingTeams = new();
        public ETeamId memoryCheckingTeam = ETeamId.none;
        /// <summary>
        /// Starts with warMaster so the history refill in MakeSureOneTeamIsSelected and SelectTeam
        /// has at least one team.
        /// </summary>
        public List<ETeamId> historySelectingTeams = new() { ETeamId.warMaster };
        /// <summary>
        /// -1 until SelectTeam or ShowSkin sets a real index.
        /// </summary>
        public int checkingTeamSkinIndex = -1;
        public int checkingCardIndex = -1;
    }
}
