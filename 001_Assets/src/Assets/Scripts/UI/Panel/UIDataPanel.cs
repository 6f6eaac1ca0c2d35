/*
 * Shows the end-of-mission results panel: win or loss stats, new-record highlights, the mission
 * path, the star tasks, rewards and the follow-up buttons. OnActivate drives it by taking a win
 * flag and optional reward collections, then calling OverviewUpdate, LevelHandle and
 * UpdateMissionInfo to fill the content, and AnimationTweening to play the intro.
 * AnimationTweening pushes most blocks off-screen and blocks the next-step button until a Spine
 * animation event calls EnableNextStepBtn. Clicking that button runs AnimationContinue, which
 * tweens every block back into place. _isWin is shared state, written in OnActivate and read by
 * the event and continue handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Builtin.Log;
using DG.Tweening;
using I2.Loc;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Event = Spine.Event;
using Framework.Factory;


/// <summary>
/// Results panel built on UIPanel. Its content is filled on activation with arguments and restored
/// by AnimationContinue; player interaction stays locked from activation until deactivation
/// completes.
/// </summary>
public class UIDataPanel : UIPanel
{
    #region 常量
    
    /// <summary>
    /// Asset path of the prefab this panel is instantiated from.
    /// </summary>
    public static string path = "Assets/Prefabs/UI/UIDataPanel.prefab";
    
    
    /// <summary>
    /// Divisor turning a path line's length into its UILineRenderer Resolution: a 60-unit line gets
    /// 60 / 40 = 1.5.
    /// </summary>
    protected float resolutionDiv = 40;
    /// <summary>
    /// Distance trimmed from each end of a path line so it stops short of the node images it joins.
    /// </summary>
    protected float halfImgScale = 20;
    #endregion

    #region Editor Fields
    public ObjectItem prefabsObjectItem;

    public RectTransform panelContent;

    public RectTransform panelContentImageTsf;

    #region panelContent
    #region prefabs
    #endregion  // prefabs

    #region panelContentProperty
    #region 主角属性面板
    public Text leakEnemyTxt1Txt;

    public Text waveTxtTxt1;

    public RectTransform waveTxtNewRecord;

    public Text eliteEnemyTxt1Txt;

    public Text timeTxtTxt1Txt;

    public RectTransform timeTxtNewRecord;
    #endregion  // 主角属性面板
    #endregion  // panelContentProperty

    #region panelContentTitle
    public Text titleTitleTxt;

    public RectTransform titleStarPanel;

    public RectTransform titleLvPath;

    #endregion  // panelContentTitle

    #region panelContentMissionPanel
    public RectTransform panelContentMissionPanel;

    public RectTransform missionPanelPrefab;
    public VerticalLayoutGroup missionPanelGroupVerticalLayoutGroup;

    public RectTransform itemPanelList;
    #endregion  // panelContentMissionPanel

    #region panelContentOtherFun
    public UIPauseStatus panelContentStatusPanelUIPauseStatus;
    #endregion  // panelContentOtherFun

    #region panelContentOtherOption
    public UnityEngine.UI.Button panelContentNextStepBtn;
    public UnityEngine.UI.Button panelContentCloseBtn;

    public UnityEngine.UI.Button nextMissionBtn;

    public UnityEngine.UI.Button backCampBtn;

    public Image continueBtnNewImg;

    //==========联Retry按钮==========
    public UnityEngine.UI.Button retryBtn;

    public UnityEngine.UI.Button gameObjectChallengeBtn;

    //==========联BackCamp按钮==========
    public UnityEngine.UI.Button leftBtnsContinueBtn;

    //==============胜利动画======
    public RectTransform panelContentWinIcon;
    
    public Text winIconTitle1Txt;
    //==============胜利动画==
    
    //==============失败动画======
    public RectTransform panelContentLoseIcon;

    public Text loseIconTitleTxt;

    public MissionChoose missionChoose;
    #endregion  // panelContentOtherOption

    #endregion  // panelContent
    #endregion  // Editor Fields

    #region Editor Methods
    #endregion  // Editor Methods
    
    #region Logic Methods

    /// <summary>
    /// Reward item views created by GetItem; an inactive entry is free for reuse.
    /// </summary>
    private readonly List<ObjectItem> _pools = new List<ObjectItem>();
    
    /// <summary>
    /// Outcome of the last activation with arguments. EnableNextStepBtn and AnimationContinue read
    /// it; it stays true until the first such activation.
    /// </summary>
    private bool _isWin = true;
    
    /// <summary>
    /// Multiplies the 0.3 s base duration of every intro and continue tween; 2 makes the base step
    /// 0.6 s.
    /// </summary>
    public float tweenScale = 1;

    [NonSerialized]
    private string[,] damageTable;

    /// <summary>
    /// Raised by AnimationContinue only when the shown result is a win.
    /// </summary>
    public static UnityEngine.Events.UnityAction OnShowDataPanelWin;

    /// <summary>
    /// Text color for satisfied star tasks; _lockContentColor is used for unsatisfied ones.
    /// </summary>
    private Color _finishContentColor = new Color(148/255.0f,150/255.0f,149/255.0f);
    private Color _lockContentColor = new Color(252/255.0f,254/255.0f,253/255.0f);
    
    /// <summary>
    /// Fills damageTable with one column per card type, sorted by dealt damage from highest to
    /// lowest. Rows hold id, rounded damage, damage taken, uptime and damage per uptime. It returns
    /// early and leaves the table unchanged when there is no GameManager or TD scene manager.
    /// </summary>
    void CalcDamage()
    {
        if (!GameManager.Instance || !GameManager.Instance.SceneManager_TD)
            return;
        
        damageTable = new string[5, BuildManager.Instance.AllCardTypeInfo.Count];

        var headDatas =
            BuildManager.Instance.AllCardTypeInfo.Values.OrderByDescending((s) => s.dmg);

        int index = 0;
        foreach (var v in headDatas)
        {
            damageTable[0, index] = v.id.ToString();
            // Mathf.Round rounds halves to even, so 2.5 becomes "2" and 3.5 becomes "4".
            damageTable[1, index] = Mathf.Round(v.dmg).ToString();
            damageTable[2, index] = Mathf.Round(v.takeDmg).ToString();
            damageTable[3, index] = Mathf.Round(v.uptime).ToString();
            // 出力
            if (v.uptime >= 1)
            {
                // Row 4 is written only when uptime is at least 1, so shorter uptimes leave that
                // cell null. Example: 1000 damage over 40 uptime gives "25".
                damageTable[4, index] = Mathf.Round(v.dmg / v.uptime).ToString();
            }

            index++;
        }
    }
    
    #region UNTIY GENERATED
    /// <summary>
    /// Wires the button handlers once. RemoveAllListeners first clears handlers added from code
    /// earlier, so each click runs a single handler.
    /// </summary>
    private void Awake()
    {
        backCampBtn.onClick.RemoveAllListeners();
        backCampBtn.onClick.AddListener(OnBackCampButtonClick);
        nextMissionBtn.onClick.RemoveAllListeners();
        nextMissionBtn.onClick.AddListener(OnNextMissionButtonClick);
        gameObjectChallengeBtn.onClick.RemoveAllListeners();
        gameObjectChallengeBtn.onClick.AddListener(OnChallengeButtonClick);
        this.continueBtnNewImg.gameObject.SetActive(false);

        // 重试暂时相当于TownScene选择上一次关卡
        retryBtn.onClick.RemoveAllListeners();
        retryBtn.onClick.AddListener(() =>
        {
            UIManager.Instance.UINextLevelPanel.Retry();
        });
        
        panelContentCloseBtn.onClick.RemoveAllListeners();
        panelContentCloseBtn.onClick.AddListener((() =>
        {
            SetActive(false);
        }));
        // Next-step finishes the intro; AnimationTweening leaves it non-interactable until the
        // Spine event arrives.
        panelContentNextStepBtn.onClick.AddListener(AnimationContinue);
    }

    public void OnBackCampButtonClick()
    {
        UIManager.Instance.UINextLevelPanel.BackTown();
    }
    
    /// <summary>
    /// Hides this panel and opens the challenge panel. When no TD scene manager exists, both
    /// directions default to allowed; note that Startup receives next before previous.
    /// </summary>
    private void OnChallengeButtonClick()
    {
        SetActive(false);
        var bCanPrevMission = true; // 当前是否可以前往上一个
        var bCanNextMission = true; // 当前是否可以前往下一个
        var config = GameManager.Instance.SceneManager_TD;
        if (config is not null)
        {
            bCanPrevMission = config.nextMissionMode.CanBack();
            bCanNextMission = config.nextMissionMode.CanNext();
        }

        UIManager.Instance.UIChallengePanel.Startup(bCanNextMission, bCanPrevMission);
    }
    
    /// <summary>
    /// Starts the interaction on the Interactable under the continue button, if there is one;
    /// nothing happens without it.
    /// </summary>
    public void OnBackCampAndEnterTrain()
    {
        var interactable = leftBtnsContinueBtn.GetComponentInChildren<Interactable>();
        if (interactable)
        {
            interactable.BeginInteract();
        }
    }

    /// <summary>
    /// Acts only when the next-mission mode allows moving forward. It copies the scene's
    /// hide-team-choose setting into missionChoose before starting it, so the chooser opens with
    /// the current rule.
    /// </summary>
    public void OnNextMissionButtonClick()
    {
        var config = GameManager.Instance.SceneManager_TD;
        if (config is not null && config.nextMissionMode.CanNext())
        {
            missionChoose.config.hideTeamChoose=config.IsHideTeamChoose();
            missionChoose.BeginInteract();
        }
    }

    /// <summary>
    /// Decides which follow-up buttons are shown, from the outcome and the scene's back/next
    /// permissions; nothing changes without a TD scene manager.
    /// </summary>
    public void CheckMissionChooseConfig(bool isWin)
    {
        var config = GameManager.Instance.SceneManager_TD;
        if (config is not null)
        {
            var bCanPrevMission = config.nextMissionMode.CanBack(); // 当前是否可以前往上一个
            var bCanNextMission = config.nextMissionMode.CanNext(); // 当前是否可以前往下一个
            // The continue button appears only for missions whose advance value is 1 or more.
            leftBtnsContinueBtn.gameObject.SetActive(GameManager.Instance.SceneManager_TD.currentMission.advance>=1);
            // On a loss, retry is offered only for non-extra missions, next only for extra
            // missions that may move on, and challenge never.
            if (!isWin)
            {
                retryBtn.gameObject.SetActive(!GameManager.Instance.SceneManager_TD.currentMission.extra);
                nextMissionBtn.gameObject.SetActive(GameManager.Instance.SceneManager_TD.currentMission.extra && bCanNextMission);
                gameObjectChallengeBtn.gameObject.SetActive(false);
                // Back-to-camp shows on a loss when both directions are open or the mission is
                // extra.
                if ((bCanPrevMission && bCanNextMission) || GameManager.Instance.SceneManager_TD.currentMission.extra)
                {
                    backCampBtn.gameObject.SetActive(true);
                }
                else
                {
                    backCampBtn.gameObject.SetActive(false);
                }
               
            }
            else
            {
                // On a win, back and next simply mirror the permissions.
                retryBtn.gameObject.SetActive(false);

                gameObjectChallengeBtn.gameObject.SetActive(false);
                backCampBtn.gameObject.SetActive(bCanPrevMission);
                nextMissionBtn.gameObject.SetActive(bCanNextMission);
                // This condition reduces to neither back nor next being allowed. The error is
                // logged and back-to-camp is forced visible so the panel always keeps an exit.
                if (!(bCanPrevMission && bCanNextMission) && !bCanNextMission && !bCanPrevMission)
                {
                    Debugger.Error("不可能出现的情况");
                    backCampBtn.gameObject.SetActive(true);
                }

                // While a separate extra mission exists and is not the one just played, the win
                // leaves only the challenge button. This overrides the back and next choices made
                // above.
                if (MissionManager.Instance.extraMission != null &&
                    GameManager.Instance.SceneManager_TD.currentMission !=
                    MissionManager.Instance.extraMission)
                {
                    gameObjectChallengeBtn.gameObject.SetActive(true);
                    backCampBtn.gameObject.SetActive(false);
                    nextMissionBtn.gameObject.SetActive(false);
                }
            }
        }
    }


    /// <summary>
    /// Shows the "new" marker on the continue button when TaskCenter reports a pending indicator.
    /// </summary>
    private void CheckNewItem()
    {
        this.continueBtnNewImg.gameObject.SetActive(TaskCenter.GetIndicatorState());
    }

    /// <summary>
    /// With no arguments, only the base activation runs. Otherwise objs[0] must be a bool (the cast
    /// throws on any other type), and any later entries are reward collections. The fill steps run
    /// before the intro animation, because it reads the visibility they set.
    /// </summary>
    public override void OnActivate(params object[] objs)
    {
        base.OnActivate(objs);
        if (objs.Length == 0)
        {
            // 如果只是打开面板传入参数为0个，需要保存数据时需要传入额外参数
            return;
        }
        panelContentStatusPanelUIPauseStatus.Init();
        var isWin = (bool) objs[0];
        _isWin = isWin;
        OverviewUpdate(isWin, objs);
        LevelHandle();
        UpdateMissionInfo();
        
        // Player input stays locked until OnDeactivateComplete turns it back on.
        PlayerController.Instance.canInteract = false;
        AnimationTweening(isWin);
    }

    /// <summary>
    /// Registers the panel with the blur effect while it is enabled and unregisters it on disable,
    /// so both always happen in pairs.
    /// </summary>
    private void OnEnable()
    {
        DualKawaseBlurCommandBuffer.Register(gameObject);
    }

    private void OnDisable()
    {
        DualKawaseBlurCommandBuffer.UnRegister(gameObject);
    }

    /// <summary>
    /// Fills the stat texts, the record highlights, the title and the reward list, and sets the
    /// follow-up buttons. objs is the full argument array from OnActivate; entries from index 1 on
    /// are read as rewards.
    /// </summary>
    void OverviewUpdate(bool isWin, object[] objs)
    {
        var mission = GameManager.Instance.SceneManager_TD.currentMission;
        // Total Info
        if (mission.missionType == EMissionType.infinity)
        {
            // 无限波
            waveTxtTxt1.text = $"{WaveManager.Instance.ClearedWaveCount}";
            titleStarPanel.gameObject.SetActive(false);
        }
        else
        {
            // Finite missions show progress as current wave over total. Stars show only on a
            // non-extra win.
            waveTxtTxt1.text = $"{WaveManager.Instance.WaveCount}/{mission.TotalWaveCount}";
            titleStarPanel.gameObject.SetActive(isWin  && !GameManager.Instance.SceneManager_TD.currentMission.extra);
        }
        
        leakEnemyTxt1Txt.text = $"{HomeBaseController.Instance.LeakEnemy.Count}";
        
        if (isWin)
        {
            // The time row appears on a win only when the elite waves chosen across available
            // missions up to the current level cover their total waves. Example: two missions of
            // 10 waves with 5 elite each give 10 < 20, so the row is hidden.
            if ( MissionManager.Instance.AvailMissionList.Sum(m => m.Lv <= GameManager.Instance.SceneManager_TD.currentMission.Lv ? m.selectedEliteWave : 0)
                >=
                MissionManager.Instance.AvailMissionList.Sum(m => m.Lv <= GameManager.Instance.SceneManager_TD.currentMission.Lv ? m.TotalWaveCount : 0))
            {
                
                // Sums the play time of every available mission, whatever its level. The mm:ss
                // format drops hours, so 3,700 s shows as 01:40.
                TimeSpan t = TimeSpan.FromSeconds(MissionManager.Instance.AvailMissionList.Sum(m => m.gameTime));
                timeTxtTxt1Txt.text = $"{t:mm\\:ss}";
                timeTxtTxt1Txt.transform.parent.gameObject.SetActive(true);
            }else
            {
                timeTxtTxt1Txt.transform.parent.gameObject.SetActive(false);
            }
        }
        else
        {
            timeTxtTxt1Txt.transform.parent.gameObject.SetActive(false);
        }

        //time
        if (MissionManager.Instance.BestAdvanceClearInfoDict.ContainsKey(GameManager.Instance.SceneManager_TD
               .currentMission.advance))
        {
            //如果判定是刷新则显示为新纪录
            if (MissionManager.Instance.BestAdvanceClearInfoDict[GameManager.Instance.SceneManager_TD
                            .currentMission.advance].Find(m => m.bNewRecord) != null)
            {
                timeTxtTxt1Txt.color = Color.green;
                timeTxtTxt1Txt.DOColor(Color.yellow, 1f).SetUpdate(true).SetLoops(-1, LoopType.Yoyo);
                timeTxtTxt1Txt.transform.DOScale(1.2f, 1f).SetUpdate(true).SetLoops(-1, LoopType.Yoyo);
                MissionManager.Instance.BestAdvanceClearInfoDict[GameManager.Instance.SceneManager_TD
                        .currentMission.advance].Find(m => m.bNewRecord).bNewRecord = false;
                GameManager.Instance.SaveBestAdvanceClearInfo();
                timeTxtNewRecord.gameObject.SetActive(true);
            }
            else
            {
                timeTxtNewRecord.gameObject.SetActive(false);
            }
        }
        else
        {
            timeTxtNewRecord.gameObject.SetActive(false);
        }

        //wave
        if (MissionManager.Instance.BestInfinityAdClearInfoDict.ContainsKey(GameManager.Instance.SceneManager_TD
               .currentMission.advance))
        {
            // Same one-time new-record handling for the wave count, read from the infinity record
            // dictionary under the same advance key.
            if (MissionManager.Instance.BestInfinityAdClearInfoDict[GameManager.Instance.SceneManager_TD
                            .currentMission.advance].Find(m => m.bNewRecord) != null)
            {
                
                waveTxtTxt1.color = Color.green;
                waveTxtTxt1.DOColor(Color.yellow, 1f).SetUpdate(true).SetLoops(-1, LoopType.Yoyo);
                waveTxtTxt1.transform.DOScale(1.2f, 1f).SetUpdate(true).SetLoops(-1, LoopType.Yoyo);
                MissionManager.Instance.BestInfinityAdClearInfoDict[GameManager.Instance.SceneManager_TD
                        .currentMission.advance].Find(m => m.bNewRecord).bNewRecord = false;
                GameManager.Instance.SaveBestAdvanceClearInfo();
                waveTxtNewRecord.gameObject.SetActive(true);
            }
            else
            {
                waveTxtNewRecord.gameObject.SetActive(false);
            }
        }
        else
        {
            waveTxtNewRecord.gameObject.SetActive(false);
        }
        
        
        
        
            // Deactivating the old reward views lets GetItem reuse them for this result.
            itemPanelList.DeactivateAllChild();
            titleTitleTxt.gameObject.SetActive(false);
            if (!isWin)
            {
                titleTitleTxt.text = LocalizationManager.GetTranslation("UI/GameOver/Lost");
                itemPanelList.gameObject.SetActive(false);
            }
            else
            {
                if (GameManager.Instance.SceneManager_TD.currentMission.missionType == EMissionType.infinity)
                {
                    titleTitleTxt.text = LocalizationManager.GetTranslation("UI/GameOver/End");
                }
                else
                {
                    titleTitleTxt.text = LocalizationManager.GetTranslation("UI/GameOver/Win");
                }

                // On a win the reward list shows only if reward arguments were passed.
                itemPanelList.gameObject.SetActive(objs.Length > 1);
            }

            // For extra missions the argument count alone decides, so rewards can show after a
            // loss too.
            if (GameManager.Instance.SceneManager_TD.currentMission.extra)
                itemPanelList.gameObject.SetActive(objs.Length > 1);

            CheckMissionChooseConfig(isWin);
            panelContentWinIcon.gameObject.SetActive(isWin);
            panelContentLoseIcon.gameObject.SetActive(!isWin);
            // Each reward argument is matched by type; any other type is ignored.
            // Dictionary<object, int> keys reach SetBtn, which drops keys that are not enums.
            if (objs.Length > 1)
            {
                for (var i = 1; i < objs.Length; i++)
                {
                    var obj = objs[i];
                    if (obj is Dictionary<EPropId, int> prop)
                    {
                        foreach (var v in prop)
                        {
                            SetBtn(v.Key, v.Value);
                        }
                    }
                    else if (obj is Dictionary<EBuffId, int> buff)
                    {
                        foreach (var v in buff)
                        {
                            SetBtn( v.Key,v.Value);
                        }
                    }
                    else if (obj is List<FPropNum> propList)
                    {
                        foreach (var v in propList)
                        {
                            SetBtn(v.id,v.num);
                        }
                    }
                    else if (obj is Dictionary<object, int> propNumList)
                    {
                        foreach (var v in propNumList)
                        {
                            SetBtn(v.Key,v.Value);
                        }
                    }
                }
            }
        
    }

    /// <summary>
    /// Draws the mission path along titleLvPath: one node per available mission, with lines to the
    /// previous node. It needs at least two missions; otherwise the path is hidden.
    /// </summary>
    private void LevelHandle()
    {
        var recordAvailMissionList = MissionManager.Instance.AvailMissionList;
        int count = recordAvailMissionList.Count;
        
        if (recordAvailMissionList.Count > 1)
        {
            titleLvPath.gameObject.SetActive(true);
            titleLvPath.DeactivateAllChild();
            // Nodes use the middle 60% of the path width and are centred. Example: a width of 500
            // gives 300; 3 missions give a gap of 100 and a start of -100, so nodes sit at -100, 0
            // and 100.
            var pathWidth = titleLvPath.GetComponent<RectTransform>().rect.width* 0.6f;
            var gap = pathWidth/count;
            var start = -pathWidth*0.5f+gap*0.5f;
            for(int i=0;i<count;++i)
            {
                FMission mission;
                //超过数量则自动扩容
                if (i >= recordAvailMissionList.Count)
                {
                    mission = new FMission();
                    mission.Lv = i+1;
                    mission.Seed = 5000;
                    mission.Scene = EScene.none;
                    recordAvailMissionList.Add(mission);
                }
                mission = recordAvailMissionList[i];
                if (titleLvPath.childCount <= i)
                {
                    // Extra nodes are cloned from child 0, so the path must keep at least one
                    // template child.
                    GameManager.Instance.Spawn(titleLvPath.GetChild(0).gameObject, titleLvPath);
                }
                var node = titleLvPath.GetChild(i).GetComponent<RectTransform>();
                node.anchoredPosition = new Vector2( start+i*gap,0);
                // Node child 0 marks a passed mission. Child 1 shows when the mission level is at
                // least the mission count, which is the last node for levels 1 to count.
                node.GetChild(0).gameObject.SetActive(mission.bPassed);
                node.GetChild(1).gameObject.SetActive( mission.Lv>=count);
                if (i >= 1)
                {
                    var previousNode = titleLvPath.GetChild(i - 1).GetComponent<RectTransform>();
                    
                    var previousMission = recordAvailMissionList[i - 1];
                    
                    var passedLine = node.GetChild(2).GetComponent<UILineRenderer>();
                    // vPN points from this node to the previous one in the node's local space.
                    // Both ends are pulled in by halfImgScale. Example: vPN (-100,0) gives points
                    // (-80,0) and (-20,0), a length of 60 and a Resolution of 1.5.
                    var vPN = (previousNode.anchoredPosition - node.anchoredPosition);
                    passedLine.Points[0]= vPN -  vPN.normalized*halfImgScale;
                    passedLine.Points[1]= vPN.normalized*halfImgScale;
                    passedLine.Resolution = (passedLine.Points[1] - passedLine.Points[0]).magnitude /resolutionDiv;
                    passedLine.gameObject.SetActive(true);
                    
                    var lastFailedLine = node.GetChild(3).GetComponent<UILineRenderer>();
                    // Child 3 draws the full link when both missions are passed or this mission
                    // has failed before.
                    if ( (previousMission.bPassed && mission.bPassed)||mission.failCount>0)
                    {
                        lastFailedLine.Points[0]= vPN -  vPN.normalized*halfImgScale;
                        lastFailedLine.Points[1]= vPN.normalized*halfImgScale;
                        lastFailedLine.Resolution = (lastFailedLine.Points[1] - lastFailedLine.Points[0]).magnitude /resolutionDiv;
                        lastFailedLine.gameObject.SetActive(true);
                    }else if (previousMission.bPassed && !mission.bPassed)
                    {
                        lastFailedLine.Points[0]= vPN -  vPN.normalized*halfImgScale;
                        lastFailedLine.Points[1]= vPN -  vPN.normalized*halfImgScale;
                  
                    
                        if (GameManager.Instance.SceneManager_TD && GameManager.Instance.SceneManager_TD.thisLv==mission.Lv)
                        {
                            lastFailedLine.Points[1]= vPN.normalized*halfImgScale;
                        }
                        lastFailedLine.Resolution = (lastFailedLine.Points[1] - lastFailedLine.Points[0]).magnitude /resolutionDiv;
                        lastFailedLine.gameObject.SetActive(true);
                    }
                    else
                    {
                        lastFailedLine.gameObject.SetActive(false);
                    }
                }
                
                node.gameObject.SetActive(true);
            }
        }
        else
        {
            titleLvPath.gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// Spine event handler that unblocks the next-step button once the win or lose animation
    /// signals it. It also removes itself from the matching skeleton's AnimationState event.
    /// </summary>
    private void EnableNextStepBtn(TrackEntry trackEntry, Event e)
    {
        if (panelContentLoseIcon.TryGetComponent(out SkeletonGraphic skeletonGraphicRed) && !_isWin)
        {
            skeletonGraphicRed.AnimationState.Event -= EnableNextStepBtn;
        }
        if (panelContentWinIcon.TryGetComponent(out SkeletonGraphic skeletonGraphicWhite) && _isWin)
        {
            skeletonGraphicWhite.AnimationState.Event -= EnableNextStepBtn;
        }
        panelContentNextStepBtn.interactable = true;
    }

    /// <summary>
    /// Plays the intro: fades in the background, the task panel and the next-step label, and starts
    /// the win or lose Spine animation. It moves the content blocks off-screen so AnimationContinue
    /// can tween them back. All tweens use SetUpdate(true), so they run while the game is paused.
    /// </summary>
    void AnimationTweening(bool isWin)
    {
        var mission = GameManager.Instance.SceneManager_TD.currentMission;
        var timing = 0.3f*tweenScale;
        // 背景淡入
        panelContent.GetComponent<Image>().CrossFadeAlpha(0,0,true);
        panelContent.GetComponent<Image>().CrossFadeAlpha(0.73f,timing,true);

        
        panelContentMissionPanel.gameObject.SetActive(isWin && mission.missionType != EMissionType.infinity);
        var panelContentMissionPanelCanvasGroup = panelContentMissionPanel.GetComponent<CanvasGroup>();
        panelContentMissionPanelCanvasGroup.alpha = 0;
        panelContentMissionPanelCanvasGroup.DOFade(1, timing*2).SetUpdate(true);


        panelContentNextStepBtn.gameObject.SetActive(true);
        panelContentNextStepBtn.transform.GetChild(0).gameObject.SetActive(true);
        var panelContentNextStepBtnBtnTitle = panelContentNextStepBtn.transform.GetChild(0).GetComponent<Text>();
        //预标记按钮不可点击
        panelContentNextStepBtn.interactable = false;
        panelContentNextStepBtnBtnTitle.color = new Color(1, 1, 1, 0);
        panelContentNextStepBtnBtnTitle.DOFade(1, timing*2).SetUpdate(true);
        

        int nStar = 0;
        // The star count is the number of satisfied requirements for this advance level, or for
        // the current simulate-training set. Infinity missions always count as 3.
        var tmpStarRequirementList = AdvanceManager.Instance.encounterStarRequirementList[GameManager.Instance.SceneManager_TD.currentMission.advance];
        
        if (mission.missionType == EMissionType.simulateTraining)
        {
            //模拟训练
            tmpStarRequirementList = AdvanceManager.Instance.simulateTrainingStarRequirementList[AdvanceManager.Instance.simulateTrainingCurrentStarRequirement];
        }
        
        for (var i = 0; i < tmpStarRequirementList.Count; i++)
        {
            if (tmpStarRequirementList[i].IsSatisfy())
            {
                nStar++;
            }
        }

        if (mission.missionType == EMissionType.infinity)
        {
            nStar = 3;
        }

        panelContentWinIcon.transform.localScale = Vector3.one*0.4f;
        panelContentLoseIcon.transform.localScale = Vector3.one*0.26f;
        // The bitwise & evaluates both sides, so TryGetComponent always runs. Stars pick the
        // animation: 3 stars play "Win_2", and 0 or 1 star play "Win_0".
        if (panelContentWinIcon.TryGetComponent(out SkeletonGraphic skeletonGraphicWhite) & isWin)
        {
            var trackEntry =skeletonGraphicWhite.AnimationState.SetAnimation(0, $"Win_{Mathf.Max(0, nStar-1)}", false);
            trackEntry.Event += EnableNextStepBtn;
        }
        if (panelContentLoseIcon.TryGetComponent(out SkeletonGraphic skeletonGraphicRed) && !isWin)
        {
            var trackEntry = skeletonGraphicRed.AnimationState.SetAnimation(0, $"gameFail", false);
            trackEntry.Event += EnableNextStepBtn;
        }

        // The main title waits at the panel centre; AnimationContinue later moves it to the icon
        // title's position.
        titleTitleTxt.transform.position = transform.position;
        // 对title处理
        var inheritTitleAnimation = isWin ? winIconTitle1Txt : loseIconTitleTxt;
        loseIconTitleTxt.gameObject.SetActive(!isWin);

        if (mission.missionType == EMissionType.infinity)
        {
            inheritTitleAnimation.text = LocalizationManager.GetTranslation("UI/GameOver/End");
        }
        else
        {
            loseIconTitleTxt.text = LocalizationManager.GetTranslation("UI/GameOver/Lost");
            winIconTitle1Txt.text = LocalizationManager.GetTranslation("UI/GameOver/Win");
        }

        inheritTitleAnimation.color = new Color(1, 1, 1, 0);
        inheritTitleAnimation.DOColor(new Color(1, 1, 1, 1), timing*2).SetDelay(0.2f).SetEase(Ease.InQuart)
            .SetUpdate(true);
        inheritTitleAnimation.DOFade(1, timing*2).SetDelay(0.2f).SetEase(Ease.OutBack).SetUpdate(true);



        // The result sound is delayed 0.2 s to match the title's 0.2 s fade delay.
        UpdateEx.DelayRun(0.2f, () =>
        {
            AudioManager.Instance.PlaySFX(isWin ? AudioManager.AudioType.PanelWin : AudioManager.AudioType.PanelDefeat);
        });

        // These offsets are added, not assigned, so each block must start at rest (0 on the
        // tweened axis) for AnimationContinue's targets to undo them.
        titleLvPath.anchoredPosition += Vector2.up * 500;


        retryBtn.transform.parent.GetComponent<RectTransform>().anchoredPosition += Vector2.down * 500;
        leftBtnsContinueBtn.transform.parent.GetComponent<RectTransform>().anchoredPosition += Vector2.down * 500;

        panelContentCloseBtn.GetComponent<RectTransform>().anchoredPosition += Vector2.up * 800;
        panelContentStatusPanelUIPauseStatus.rectTransform().anchoredPosition += Vector2.right * 1000;

        leakEnemyTxt1Txt.transform.parent.parent.parent.GetComponent<RectTransform>().anchoredPosition += Vector2.left * 500;

        itemPanelList.parent.GetComponent<RectTransform>().anchoredPosition += Vector2.left * 500;

        panelContentImageTsf.anchoredPosition += Vector2.left * 500;
        // Stars start 100 units up and AnimationContinue slides them to zero.
        titleStarPanel.anchoredPosition = Vector3.up*100;
        if (titleStarPanel.gameObject.activeSelf)
        {
            for (int i = 0; i < titleStarPanel.childCount; i++)
            {
                Transform starBg = titleStarPanel.GetChild(i).GetChild(0);
                Transform s = titleStarPanel.GetChild(i).GetChild(1);
                // Pending tweens are killed first so a replay starts from clean star transforms.
                DOTween.Kill(starBg.parent);
                DOTween.Kill(starBg);
                starBg.gameObject.SetActive(i < nStar);
                s.gameObject.SetActive(i<nStar);
                if (i < nStar)
                {
                    starBg.transform.localScale = Vector3.one;
                    starBg.transform.localPosition = Vector3.zero;
                    starBg.parent.rotation = Quaternion.identity;
                    starBg.parent.localScale = Vector3.one;
                    var starBgImg = starBg.GetComponent<Image>();
                    starBgImg.color = new Color(1, 1, 1, 1);
                    // Delays grow with the square of the index. At tweenScale 1 the stars start at
                    // 0.3 s, 0.45 s and 0.9 s.
                    starBgImg.DOFade(1, timing*1.5f).SetUpdate(true).SetDelay(timing * i * i *0.5f+0.3f)
                        .SetEase(Ease.OutQuad);
                }
            }
        }

        // On an extra-mission win the intro is skipped. KillAll(true) completes every running
        // tween at once, then AnimationContinue runs straight away.
        if (GameManager.Instance.SceneManager_TD && GameManager.Instance.SceneManager_TD.currentMission.extra & isWin)
        {
            DOTween.KillAll(true);
            AnimationContinue();
        }
    }

    /// <summary>
    /// Shows the star tasks of the current mission, satisfied ones first. The stored requirement
    /// list is kept in its original order.
    /// </summary>
    public void UpdateMissionInfo()
    {
        RectTransform missionPanel = panelContentMissionPanel;
        List<StarRequirement> list = null;

        if (!AdvanceManager.Instance || !GameManager.Instance || !GameManager.Instance.SceneManager_TD)
        {
            missionPanel.gameObject.SetActive(false);
            return;
        }

        missionPanel.gameObject.SetActive(true);
        
        switch (GameManager.Instance.SceneManager_TD.currentMission.missionType)
        {
            case EMissionType.encounter:
                list = AdvanceManager.Instance.encounterStarRequirementList[GameManager.Instance.SceneManager_TD.currentMission.advance];
                break;
            case EMissionType.infinity:
                list = AdvanceManager.Instance.encounterStarRequirementList[GameManager.Instance.SceneManager_TD.currentMission.advance];
                break;
            case EMissionType.simulateTraining:
                list = AdvanceManager.Instance.simulateTrainingStarRequirementList[AdvanceManager.Instance.simulateTrainingCurrentStarRequirement];
                break;
        }

        var i = 0;
        // ToList runs the Select at once: it copies the original order into rList and counts
        // satisfied tasks into i before the sort below reorders list.
        var rList = list.Select(item =>
        {
            if (item.IsSatisfy())
            {
                i++;
            }

            return item;
        }).ToList();
        // The in-place sort moves satisfied requirements ahead of unsatisfied ones for display.
        list.Sort((a,b)=>
        {
            var aj = a.IsSatisfy();
            var bj = b.IsSatisfy();
            if (aj && bj)
            {
                return -1;
            }

            if (aj && !bj)
            {
                return -1;
            }
            if (!aj && bj)
            {
                return 1;
            }

            return -1;
        } );
        InitTaskCmp(list, i);
        switch (GameManager.Instance.SceneManager_TD.currentMission.missionType)
        {
            case EMissionType.encounter:
                // Puts the unsorted copy back into the shared list, so later readers see the
                // original requirement order.
                AdvanceManager.Instance.encounterStarRequirementList[GameManager.Instance.SceneManager_TD.currentMission.advance] = rList;
                break;
            case EMissionType.infinity:
                AdvanceManager.Instance.encounterStarRequirementList[GameManager.Instance.SceneManager_TD.currentMission.advance] = rList;
                break;
            case EMissionType.simulateTraining:
                AdvanceManager.Instance.simulateTrainingStarRequirementList[AdvanceManager.Instance.simulateTrainingCurrentStarRequirement] = rList;
                break;
        }
    }

    /// <summary>
    /// Fills the first three task rows, cloning missionPanelPrefab when rows are missing. With
    /// fewer than three tasks, or a null list, the rows stay as they were.
    /// </summary>
    private void InitTaskCmp(List<StarRequirement> tasks, int finishNum)
    {
        if (tasks is not null && tasks.Count >= 3)
        {
            GameObject go = missionPanelPrefab.gameObject;
            for (var index = 0; index < 3; index++)
            {
                if (missionPanelGroupVerticalLayoutGroup.transform.childCount <= index)
                {
                    GameManager.Instance.Spawn(go, missionPanelGroupVerticalLayoutGroup.transform);
                }

                var cmp = missionPanelGroupVerticalLayoutGroup.transform.GetChild(index)
                    .GetComponent<ChallengeTaskCmp>();

                if (cmp)
                {
                    // finishNum is the number of satisfied tasks from UpdateMissionInfo; the row's
                    // finish flag then picks its text color.
                    cmp.Init(tasks[index], index, finishNum);
                    cmp.gameObject.SetActive(true);

                    // 根据完成情况设置样式
                    UpdateTaskCmpStyle(cmp, cmp.finish);
                }
            }
        }
    }

    /// <summary>
    /// Sets finished tasks to grey and the others to near-white; a null component is ignored.
    /// </summary>
    public void UpdateTaskCmpStyle(ChallengeTaskCmp cmp, bool finish)
    {
        if (cmp)
        {
            cmp.taskContent.color = finish ? _finishContentColor : _lockContentColor;
        }
    }

    /// <summary>
    /// Ends the intro: fires the win event, replaces the icon title with the main title, shrinks
    /// the icons, hides the task panel and next-step button, and slides every block moved by
    /// AnimationTweening back to rest.
    /// </summary>
    public void AnimationContinue()
    {
        // 传递了胜利数据，会展示下一关选项
        if (_isWin)
        {
            OnShowDataPanelWin?.Invoke();
        }

        titleTitleTxt.gameObject.SetActive(true);
        loseIconTitleTxt.gameObject.SetActive(false);
        winIconTitle1Txt.gameObject.SetActive(false);
        titleTitleTxt.transform.position = _isWin ? winIconTitle1Txt.transform.position : loseIconTitleTxt.transform.position;
        // Endless yoyo loop. PrependInterval inserts a 1.2 s pause before each punch rotation of
        // the next-mission button.
        var sequences = DOTween.Sequence().SetLoops(-1, LoopType.Yoyo);
        sequences.Append(nextMissionBtn.transform.DOPunchRotation(new Vector3(0, 0, 10), 0.2f, 4, 1));
        sequences.PrependInterval(1.2f);
        var timing = 0.3f*tweenScale;
        if (GameManager.Instance.SceneManager_TD && GameManager.Instance.SceneManager_TD.currentMission.extra && _isWin)
        {
            panelContentWinIcon.gameObject.SetActive(false);
            panelContentLoseIcon.gameObject.SetActive(false);
        }
        else
        {
            panelContentWinIcon.DOScale(Vector2.zero, timing).SetEase(Ease.InOutBack).SetUpdate(true)
                .OnComplete(() => { panelContentWinIcon.gameObject.SetActive(false); });
            panelContentLoseIcon.DOScale(Vector2.zero, timing).SetEase(Ease.InOutBack).SetUpdate(true)
                .OnComplete(() => { panelContentLoseIcon.gameObject.SetActive(false); });
        }
        

        panelContentMissionPanel.gameObject.SetActive(false);
        panelContentNextStepBtn.gameObject.SetActive(false);
        // Running tweens on the title, stars and path are killed so the return tweens don't fight
        // them.
        DOTween.Kill(titleTitleTxt.rectTransform);
        DOTween.Kill(titleStarPanel);
        DOTween.Kill(titleLvPath);
        titleTitleTxt.rectTransform.DOAnchorPos(Vector2.zero, timing).SetEase(Ease.InOutBack).SetUpdate(true);
        titleStarPanel.DOAnchorPos(Vector3.zero, timing).SetEase(Ease.InOutBack).SetUpdate(true).OnComplete(() =>
        {
        });
        // Unlike its neighbours, this tween has no SetUpdate(true), so it runs on scaled time
        // after a fixed 2 s delay.
        titleLvPath.DOAnchorPosY(0, timing).SetEase(Ease.OutBack).SetDelay(2);

        // The button rows wait two timing steps (0.6 s at tweenScale 1); the close button waits
        // three and stops at -40, not 0.
        retryBtn.transform.parent.GetComponent<RectTransform>().DOAnchorPosY(0, timing).SetEase(Ease.OutBack).SetDelay(timing*2)
            .SetUpdate(true);
        leftBtnsContinueBtn.transform.parent.GetComponent<RectTransform>().DOAnchorPosY(0, timing).SetEase(Ease.OutBack).SetDelay(timing*2).SetUpdate(true);
        panelContentCloseBtn.GetComponent<RectTransform>().DOAnchorPosY(-40, timing).SetEase(Ease.OutBack).SetDelay(timing*3)
            .SetUpdate(true);
        panelContentStatusPanelUIPauseStatus.rectTransform().DOAnchorPosX(0, timing).SetEase(Ease.OutBack).SetDelay(timing*2)
            .SetUpdate(true);

        leakEnemyTxt1Txt.transform.parent.parent.parent.GetComponent<RectTransform>().DOAnchorPosX(0, timing).SetEase(Ease.OutBack).SetDelay(timing*2)
            .SetUpdate(true);

        itemPanelList.parent.GetComponent<RectTransform>().DOAnchorPosX(0, timing).SetEase(Ease.OutBack).SetDelay(timing*2)
            .SetUpdate(true);

        panelContentImageTsf.DOAnchorPosX(0, timing).SetEase(Ease.OutBack).SetDelay(timing*2)
            .SetUpdate(true);
    }

    /// <summary>
    /// Gives control back to the player, which OnActivate took away.
    /// </summary>
    protected override void OnDeactivateComplete()
    {
        base.OnDeactivateComplete();
        PlayerController.Instance.canInteract = true;
    }

    /// <summary>
    /// Returns an active reward view: the first inactive pooled one, or a new one spawned under
    /// itemPanelList and added to the pool.
    /// </summary>
    public ObjectItem GetItem()
    {
        var item = _pools.FirstOrDefault(t => !t.gameObject.activeSelf);
        if (!item)
        {
            item = prefabsObjectItem.Spawn(itemPanelList);
            _pools.Add(item);
        }
        item.gameObject.SetActive(true);
        return item;
    }

    /// <summary>
    /// Adds a reward view with the given count. Only enum ids are shown; any other value, null
    /// included, adds nothing.
    /// </summary>
    public void SetBtn(object objId,int number=1)
    {
        if (objId is Enum)
        {
            var obj = (Enum)objId;
            
            var item = GetItem();
            item.SetData(obj, number, false);
        }
    }
    #endregion
    #endregion  // Logic Methods

    public UIDataPanel()
    {
    }
}
