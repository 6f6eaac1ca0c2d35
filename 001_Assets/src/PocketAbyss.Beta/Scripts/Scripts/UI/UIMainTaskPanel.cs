/*
 * Runs a task screen with three tabs opened from a type-select panel: chaptered main tasks with a
 * milestone progress bar, daily tasks, and achievements with an animated Spine character.
 * OnActivate shows the selector and wires its buttons. Each tab button plays a punch-scale tween
 * and opens its panel from the tween's completion callback. Close steps back from an open tab to
 * the selector, or from the selector calls PlayerController.Instance.Interact(null). The main-task
 * views share the nextTask field: the first unlocked, unclaimed task, or failing that the last
 * task of the last chapter. SelectChapter, UpdateProgressPanel, OpenTaskInfo and GetReward all
 * read nextTask, so it must be set before they run, and claims report back through success and
 * failure callbacks, with static quick-claim helpers batching rewards into one server request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Builtin.Common.Framework;
using BraroNia.Services.Core;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Extensions;
using Framework.Language;
using I2.Loc;
using Spine.Unity;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class UIMainTaskPanel : UIInteractivePanel
{
    public RectTransform                        bgDark;
    public RectTransform                        typeSelectPanel;
    public Button                               mainTaskBtn;
    public RectTransform                        layoutGroupMainTaskBtnTargetText;
    public Text                                 mainTaskBtnText;
    public RectTransform                        targetTextIndicatorTsf0;
    public Button                               dailyTaskBtn;
    public RectTransform                        layoutGroupDailyTaskBtnTargetText;
    public Text                                 dailyTaskBtnText;
    public RectTransform                        targetTextIndicatorTsfTsf1;
    public RectTransform                        dailyTaskBtnMask;
    public Text                                 dailyTaskMaskText;
    public Button                               achieveTaskBtn;
    public Text                                 achieveTaskBtnText;
    public RectTransform                        targetTextIndicatorTsfTsfTsf2;
    public Image                                backBtnImage;
    /// <summary>
    /// Indexed by the zero-based chapter in SelectChapter, so it needs at least as many sprites as
    /// TaskManager.Instance.allTasks has chapters.
    /// </summary>
    public List<Sprite>                         chapterImgSprites = new();
    public RectTransform                        mainTaskPanel;
    public Button                               mainTaskPanelQuickClaimedBtn;
    public RectTransform                        acvProgressionProgressTextCurrent0;
    public RectTransform                        acvProgressionProgressTextTotal0;
    public RectTransform                        barPanelImgBar0;
    public RectTransform                        barPanelImgStartPos0;
    public RectTransform                        barPanelImgEndPos0;
    public RectTransform                        barPanelHorizontalPanelList0;
    public RectTransform                        mainTaskPanelTaskInfoPanelName;
    public RectTransform                        mainTaskPanelTaskInfoPanelInfo;
    public RectTransform                        taskInfoPanelTargetTargetText0;
    public RectTransform                        taskInfoPanelTargetProgressText0;
    public RectTransform                        mainTaskPanelTaskInfoPanelRewards;
    public RectTransform                        mainTaskPanelTaskInfoPanelRwdBtn;
    public RectTransform                        dailyTaskPanel;
    public RectTransform                        acvProgressionProgressTextCurrent1;
    public RectTransform                        acvProgressionProgressTextTotal1;
    public RectTransform                        barPanelImgBar1;
    public RectTransform                        barPanelImgStartPos1;
    public RectTransform                        barPanelImgEndPos1;
    public RectTransform                        barPanelHorizontalPanelList1;
    public RectTransform                        dailyTaskPanelTitle;
    public RectTransform                        dailyTaskPanelTitleText1;
    public Button                               dailyTaskPanelQuickClaimedBtn;
    public RectTransform                        achieveTaskPanel;
    public SkeletonGraphic                      contentDuckSg;
    public AchievementTableView                 contentAchvmtContentAchievementTableView;
    public Text                                 bottomTitleTxt;
    public Slider                               bottomProgressSlider;
    public Button                               achieveTaskPanelQuickClaimedBtn;
    public Dropdown                             chapterSelect;
    public Image                                chapterImg;
    public RectTransform                        taskList;
    public RectTransform                        taskInfoPanel;
    /// <summary>
    /// The task the main-task tab treats as current. Its ID.x is the one-based chapter and its ID.y
    /// the one-based position in that chapter. Cells with a larger ID.y are masked, and claim
    /// controls are shown only up to its ID.y.
    /// </summary>
    protected TaskManager.Task nextTask;
    /// <summary>
    /// Task whose info panel is open. GetReward claims this task in place of nextTask when it is
    /// set, and closing the info panel clears it.
    /// </summary>
    protected TaskManager.Task openingMainTask;
    public RectTransform                        dailyTaskList;
    public Button                               closeTaskInfoBtn;
    public  Sprite                              exitSprite;
    public  Sprite                              returnSprite;
    /// <summary>
    /// Seconds left until the duck's next blink. It starts at zero, so the first blink is queued on
    /// the first frame the duck is active.
    /// </summary>
    private float                               _blinkTime;
    /// <summary>
    /// Seconds to wait after resuming the achievement table before the close tween of the
    /// achievement panel starts.
    /// </summary>
    public  float                               delayTime = 0.05f;
    /// <summary>
    /// Pending Spine animation names, consumed in order by Loop. PlayAnimation refuses duplicates,
    /// so each name is queued at most once.
    /// </summary>
    private readonly List<string> _animationQueue     = new();

    private void Awake()
    {
        // Quick-claim listeners are added once here rather than in OnActivate, so they do not pile
        // up when the panel is opened repeatedly.
        UIManager.Instance.UIMainTaskPanel = this;
        mainTaskPanelQuickClaimedBtn.onClick.AddListener(OnMainTaskRewardQuickClaimedClick);
        dailyTaskPanelQuickClaimedBtn.onClick.AddListener(OnDailyTaskRewardQuickClaimedClick);
        achieveTaskPanelQuickClaimedBtn.onClick.AddListener(OnAchieveRewardQuickClaimedClick);
    }

    protected override void Start()
    {
        base.Start();
        // nextTask is filled here so that main-task views have a current task before the main tab
        // is first opened.
        FindNextTask();

        closeTaskInfoBtn.onClick.AddListener(OnClickCloseTaskInfo);
    }

    private void FindNextTask()
    {
        // The inner condition parses as (unlocked and unrewarded) or (last chapter and last task),
        // because && binds tighter than ||. The first task that is unlocked and unclaimed wins. If
        // every task is claimed, the final task is taken. For example, with two chapters of three
        // claimed tasks, nextTask becomes allTasks[1][2]. The outer check stops the scan once a
        // match is found, and the method does nothing if nextTask is already set.
        for(var i = 0; i < TaskManager.Instance.allTasks.Length; i++)
        {
            if (nextTask != null) break;
            
            var taskSettings = TaskManager.Instance.allTasks[i];
            for (var j = 0; j < taskSettings.Length; j++)
            {
                var t = taskSettings[j];
                if (t.BUnlocked && !t.bGotRewards ||
                    i >= TaskManager.Instance.allTasks.Length - 1 && j >= taskSettings.Length - 1)
                {
                    nextTask = t;
                    break;
                }
            }
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Removes the close listener added in Start; the quick-claim listeners from Awake are left
        // attached.
        closeTaskInfoBtn.onClick.RemoveListener(OnClickCloseTaskInfo);
    }

    public override void OnActivate(params System.Object[] objs)
    {
        base.OnActivate(objs);
        // Every activation resets the panel to the selector with all three tabs hidden. Each
        // RemoveListener before AddListener keeps exactly one handler per button across repeated
        // activations.
        typeSelectPanel.gameObject.SetActive(true);
        RefreshTypeSelectPanel();
        mainTaskPanel.gameObject.SetActive(false);
        mainTaskBtnText.text = LocalizationManager.GetTranslation("UI/Task/MainTask");
        mainTaskBtn.onClick.RemoveListener(OnMainTaskButtonClick);
        mainTaskBtn.onClick.AddListener(OnMainTaskButtonClick);
        dailyTaskPanel.gameObject.SetActive(false);
        dailyTaskBtnText.text = LocalizationManager.GetTranslation("UI/Task/DailyTask");
        achieveTaskBtnText.text = LocalizationManager.GetTranslation("UI/Task/Achievement");

        // Whether the daily tab is usable depends only on whether the player has
        // ETaskType.DailyTask.
        if (SdkManager.Player.Exist(ETaskType.DailyTask))
        {
            // 日常任务已开启，原方法
            dailyTaskBtnMask.gameObject.SetActive(false);
            dailyTaskBtn.onClick.RemoveListener(OnDailyTaskBtnClick);
            dailyTaskBtn.onClick.AddListener(OnDailyTaskBtnClick);
        }
        else
        {
            // 日常任务未解锁，显示解锁条件
            var conditionInfo = ServerDataTable.GetConfigs("AdvanceReward")
                                               .FirstOrDefault(t => t.rewards.Any(c => c.e.Equals(ETaskType.DailyTask)))
                                               .trigger.cnt.ToAdv();
            
            // conditionInfo comes from the first AdvanceReward config whose rewards include
            // ETaskType.DailyTask. Its trigger count goes through ToAdv, and the x component is
            // formatted into the unlock text. Such a config must exist, because the FirstOrDefault
            // result is dereferenced directly.
            dailyTaskBtnMask.gameObject.SetActive(true);
            // With the listener removed, the masked daily button does nothing when tapped.
            dailyTaskBtn.onClick.RemoveListener(OnDailyTaskBtnClick);
            
            dailyTaskMaskText.text =
                string.Format(LocalizationManager.GetTranslation("UI/Task/DailyUnlock"), conditionInfo.x);
        }
        achieveTaskPanel.gameObject.SetActive(false);
        bgDark.gameObject.SetActive(false);
        achieveTaskBtn.onClick.RemoveListener(OnAchieveBtnClick);
        achieveTaskBtn.onClick.AddListener(OnAchieveBtnClick);

        // Only the property access matters here; the value is discarded.
        var _ = UIManager.Instance.UIItemDisplayPanel;
    }

    private void OnMainTaskButtonClick()
    {
        // The main tab opens in the tween's OnComplete, after the 0.1 second punch has finished.
        ScaleFx(mainTaskBtn.transform, OpenMainTask);
    }

    private void OpenMainTask()
    {
        // The quick-claim button shows only while some chapter task or milestone can be claimed.
        mainTaskPanelQuickClaimedBtn.SetVisible(IsMainTaskRewardQuickClaimable());
        
        typeSelectPanel.gameObject.SetActive(false);
        mainTaskPanel.gameObject.SetActive(true);
        dailyTaskPanel.gameObject.SetActive(false);
        achieveTaskPanel.gameObject.SetActive(false);
        bgDark.gameObject.SetActive(false);
        ScaleFx(mainTaskPanel);
        backBtnImage.sprite = returnSprite;

        // Recomputes nextTask with the same rule as FindNextTask, but adds one dropdown option per
        // chapter visited. Because the loop stops once nextTask is found, the dropdown lists only
        // chapters up to nextTask's chapter. For example, if nextTask is in chapter 2 of 5,
        // options exist for chapters 1 and 2 only.
        List<Dropdown.OptionData> options = new List<Dropdown.OptionData>();
        nextTask = null;
        for(var i = 0; i < TaskManager.Instance.allTasks.Length; i++)
        {
            if (nextTask != null) break;

            var taskSettings = TaskManager.Instance.allTasks[i];
            var option = new Dropdown.OptionData()
            {
                text = LocalizationManager.GetTranslation(ETranslateType.Task + "/" + (i + 1))
            };
            options.AddNew(option);
            for (var j = 0; j < taskSettings.Length; j++)
            {
                var t = taskSettings[j];
                if (t.BUnlocked && !t.bGotRewards ||
                    i >= TaskManager.Instance.allTasks.Length - 1 && j >= taskSettings.Length - 1)
                {
                    nextTask = t;
                    break;
                }
            }
        }
        // UpdateTaskListPos reads nextTask on the next frame, so it sees the value just computed.
        UpdateTaskListPos();

        // The listener is attached before SelectChapter runs. Setting chapterSelect.value to a
        // different index inside SelectChapter therefore fires onValueChanged and re-enters
        // SelectChapter once; the nested call finds the value already equal and does not recurse
        // again.
        chapterSelect.onValueChanged.RemoveAllListeners();
        chapterSelect.onValueChanged.AddListener(SelectChapter);
        chapterSelect.ClearOptions();
        chapterSelect.AddOptions(options);

        // ID.x is one-based, while dropdown indices and allTasks indices are zero-based.
        SelectChapter(nextTask.ID.x - 1);
        UpdateEx.NextFrameRun(UpdateProgressPanel);
    }

    private void OnDailyTaskBtnClick()
    {
        ScaleFx(dailyTaskBtn.transform, OpenDailyTask);
    }

    /// <summary>
    /// Claims a daily reward. When SdkManager.BlockAd is true, the plain reward is claimed at once.
    /// Otherwise a dialog offers a doubled reward for watching an ad, and cancelling claims the
    /// plain reward.
    /// </summary>
    private void ClickGetDailyReward(Transform taskBtn, TaskManager.DailyTask task)
    {
        if (SdkManager.BlockAd())
        {
            ProcessTask(false);
        }
        else
        {
            SingletonClass<DialogController>.instance.ShowDialog(Lang.T("UI/AdDouble/Title", "DoubleReward"),
                                        Lang.T("UI/AdDouble/Info", "Watch Ad to Get Double Reward"),
                                        Lang.T("UI/AdDouble/Title", "DoubleReward"),
                                        Lang.T("UI/FeedbackForm/Cancle", "Cancel"),
                                        true, false, false,
                                        () =>
                                        {
                                            // If the ad is not ready, only an info message appears
                                            // and nothing is claimed, so the cell stays
                                            // interactable for another try.
                                            if (!SdkManager.IsAdReady(SdkManager.AD.DailyTaskDoubleReward))
                                            {
                                                UIManager.Instance.ShowInfo(Lang.T("UI/AdReady", "Ads are preparing"));
                                                return;
                                            }

                                            // The doubled reward is claimed only from the ad's
                                            // completion callback.
                                            SdkManager.PlayAd(SdkManager.AD.DailyTaskDoubleReward, () =>
                                            {
                                                ProcessTask(true);
                                                AnalyzeManager.PlayAd("doubleReward");
                                            });
                                        }, () => ProcessTask(false));
        }

        // Ends the method body before the local function ProcessTask, which both branches above
        // call.
        return;
        
        void ProcessTask(bool bDoubleReward)
        {
            // Disabling the cell before the request blocks repeat taps while the claim is pending;
            // the failure path enables it again.
            taskBtn.GetComponent<Button>().interactable = false;
            ScaleFx(taskBtn);
            task.SetDoubleReward(bDoubleReward);

            task.GetRewards(() =>
            {
                // On success the finish counter is bumped and the event fired. OpenDailyTask then
                // rebuilds every cell and its listeners, and the assigned list is saved after
                // that.
                TaskManager.Instance.dailyProgressFinishCount.Value++;
                TaskCenter.OnDailyTaskGetReward?.Invoke(task.dailyTaskId);
                OpenDailyTask();
                GameManager.Instance.SaveAssignedDailyTasks();
                dailyTaskPanelQuickClaimedBtn.SetVisible(IsDailyTaskRewardQuickClaimable());
            }, () =>
            {
                taskBtn.GetComponent<Button>().interactable = true;
                DialogController.ShowLostConnectRetryDialog(() =>
                {
                    // The retry invokes the cell's own onClick, so the whole flow repeats,
                    // including the double-reward dialog.
                    taskBtn.GetComponent<Button>().onClick?.Invoke();
                });
            });
        }
    }
    
    private void OpenDailyTask()
    {
        // The market refresh is subscribed without handling its result.
        SdkManager.MarketCronRefresh(new ItemOperateRequest("market")).Subscribe();
        SdkManager.CallEntryAdScenario(SdkManager.AD.DailyTaskDoubleReward);
        dailyTaskPanelQuickClaimedBtn.SetVisible(IsDailyTaskRewardQuickClaimable());
        
        var tm = TaskManager.Instance;
        // Only the UTC calendar date from NtpEx is compared. The daily list is regenerated once
        // the stored date is earlier than today.
        if (NtpEx.UtcNow.Date > tm.dailyTaskDateTime.Value)
        {
            tm.RefreshDailyTask();
        }

        typeSelectPanel.gameObject.SetActive(false);
        mainTaskPanel.gameObject.SetActive(false);
        dailyTaskPanel.gameObject.SetActive(true);
        achieveTaskPanel.gameObject.SetActive(false);
        bgDark.gameObject.SetActive(false);
        ScaleFx(dailyTaskPanel);
        backBtnImage.sprite = returnSprite;

        var title = LocalizationManager.GetTranslation("UI/Task/DailyTask");
        dailyTaskPanelTitle.GetComponent<Text>().text = title;
        var tip = LocalizationManager.GetTranslation("UI/Task/DailyRequire");
        tip = string.Format(tip, tm.DailyTaskEncounterLimit);
        dailyTaskPanelTitleText1.GetComponent<Text>().text = tip;
        // The requirement tip is filled with DailyTaskEncounterLimit but then hidden.
        dailyTaskPanelTitleText1.gameObject.SetActive(false);

        // Ensure there are enough task cells
        var content = dailyTaskList;
        // Ensures maxDailyTaskNum cells exist by cloning child 0, so dailyTaskList needs at least
        // one template child. Slots beyond assignedDailyTaskList.Count are drawn as locked.
        for (var i = 0; i < tm.maxDailyTaskNum; i++)
        {
            if (content.childCount <= i)
            {
                GameManager.Instance.Spawn(content.GetChild(0).gameObject, content);
            }
            
            var taskBtn = content.GetChild(i);
            // Cells are reused each time OpenDailyTask runs, including after every claim, so old
            // listeners are cleared first.
            taskBtn.GetComponent<Button>().onClick.RemoveAllListeners();
            if (tm.assignedDailyTaskList.Count > i)
            {
                var task = tm.assignedDailyTaskList[i];
                // Name and info strings come from keys built from the task's dailyTaskId. Target
                // 0's GetDailyTaskInfo turns them into the shown text.
                taskBtn.Find("taskNameText").GetComponent<Text>().text =
                    task.targets[0]
                        .GetDailyTaskInfo(LocalizationManager.GetTranslation(
                                              ETranslateType.DailyTask + "/" + task.dailyTaskId + "/" +
                                              ETranslateType.DailyTaskName));

                taskBtn.Find("taskInfoText").GetComponent<Text>().text =
                    task.targets[0]
                        .GetDailyTaskInfo(LocalizationManager.GetTranslation(
                                              ETranslateType.DailyTask + "/" + task.dailyTaskId + "/" +
                                              ETranslateType.DailyTaskInfo));

                // Only the first item reward is shown. First() throws on an empty sequence, so
                // each daily task needs at least one item reward.
                var itemRwd = task.itemReward.rewards.First();
                taskBtn.Find("rwdImg").GetComponent<Image>().sprite = PropManager.GetProp(itemRwd.Key).Image;
                taskBtn.Find("rwdImg").GetComponentInChildren<Text>().text = itemRwd.Value.ToString();

                // A task is claimable when it is achieved and not yet rewarded; that one test
                // drives the highlight, the sweep and whether the cell can be tapped.
                taskBtn.Find("highlight").gameObject.SetActive(task.bAchieved && !task.bGotRewards);
                taskBtn.Find("lightSweep").gameObject.SetActive(task.bAchieved && !task.bGotRewards);
                taskBtn.GetComponent<Button>().interactable = task.bAchieved && !task.bGotRewards;
                taskBtn.Find("acvIndicator").gameObject.SetActive(task.bGotRewards);
                // taskBtn and task are declared inside the loop, so each listener captures its own
                // cell and task.
                taskBtn.GetComponent<Button>().onClick.AddListener(() =>
                {
                    ClickGetDailyReward(taskBtn, task);
                });

                taskBtn.Find("locked").gameObject.SetActive(false);

                //刷新按钮
                var refreshBtn = taskBtn.Find("refreshBtn").GetComponent<Button>();
                // The refresh button appears only when refreshCount is zero or below and the task
                // is not achieved. A negative refreshCount first goes through GetRewards, and
                // refreshes only after the server succeeds. A refreshCount of exactly zero
                // refreshes locally at once.
                refreshBtn.gameObject.SetActive(task.refreshCount <= 0 && !task.bAchieved);
                refreshBtn.onClick.RemoveAllListeners();
                refreshBtn.GetComponentInChildren<Text>(true).text = LocalizationManager.GetTranslation("UI/Refresh");
                refreshBtn.onClick.AddListener(() =>
                {
                    // Hidden immediately to block repeat taps; the failure path shows it again
                    // before offering a retry.
                    refreshBtn.gameObject.SetActive(false);
                    if (task.refreshCount < 0)
                    {
                        task.GetRewards(() =>
                        {
                            // IndexOf finds the slot holding this task at the moment of success,
                            // and only that slot is replaced.
                            tm.RefreshDailyTask(tm.assignedDailyTaskList.IndexOf(task));
                            OpenDailyTask();
                            GameManager.Instance.SaveAssignedDailyTasks();
                            dailyTaskPanelQuickClaimedBtn.SetVisible(IsDailyTaskRewardQuickClaimable());
                        }, () =>
                        {
                            refreshBtn.gameObject.SetActive(true);
                            DialogController.ShowLostConnectRetryDialog(() =>
                            {
                                // The retry replays the refresh click, so the same branch runs
                                // again.
                                refreshBtn.onClick?.Invoke();
                            });
                        });
                    }
                    else
                    {
                        tm.RefreshDailyTask(tm.assignedDailyTaskList.IndexOf(task));
                        OpenDailyTask();
                        GameManager.Instance.SaveAssignedDailyTasks();
                        dailyTaskPanelQuickClaimedBtn.SetVisible(IsDailyTaskRewardQuickClaimable());
                    }
                });
            }
            else
            {
                // Unassigned slots show the lock and switch off every claim or refresh control.
                taskBtn.Find("locked").gameObject.SetActive(true);
                taskBtn.GetComponent<Button>().interactable = false;
                taskBtn.Find("highlight").gameObject.SetActive(false);
                taskBtn.Find("lightSweep").gameObject.SetActive(false);
                taskBtn.Find("acvIndicator").gameObject.SetActive(false);
                taskBtn.Find("refreshBtn").gameObject.SetActive(false);
            }
        }
    }

    private void OnAchieveBtnClick()
    {
        // The achievement tab opens after the punch tween completes.
        ScaleFx(achieveTaskBtn.transform, OpenAchieveTask);
    }
    
    private void OpenAchieveTask ()
    {
        achieveTaskPanelQuickClaimedBtn.SetVisible(IsAchieveRewardQuickClaimable());
        
        typeSelectPanel.gameObject.SetActive(false);
        mainTaskPanel.gameObject.SetActive(false);
        dailyTaskPanel.gameObject.SetActive(false);
        achieveTaskPanel.gameObject.SetActive(true);
        // Only the achievement tab turns bgDark on; the other tabs and the selector turn it off.
        bgDark.gameObject.SetActive(true);
        backBtnImage.sprite = returnSprite;

        // The duck's animation loop starts only when its object carries a Button component.
        if (contentDuckSg.gameObject.TryGetComponent(out Button _))
        {
            Loop();
        }

        // The callback is assigned rather than added, so reopening the tab does not stack
        // handlers.
        contentAchvmtContentAchievementTableView.onClaimedCallback = OnClaimed;
        UpdateAchieveProgress();
    }

    
    private void UpdateAchieveProgress()
    {
        // Counts claimed achievements over all configs. For example, 12 claimed of 40 shows "title
        // 12 / 40" and sets the slider to 0.3.
        var achieveConfigs = ServerDataTable.GetConfigs("Achievement");
        
        var claimedCount = achieveConfigs.Sum(t => t.IsClaimed() ? 1 : 0);
        var totalCount   = achieveConfigs.Count;
        var proTitle     = Lang.T("UI/Achieve/AllDoneProgress", null);
        
        bottomTitleTxt.text        = $"{proTitle} {claimedCount} / {totalCount}";
        bottomProgressSlider.value = (float)claimedCount / totalCount;
    }
    
    /// <summary>
    /// Plays the duck's complete animation, which hands back to Loop, then refreshes the bottom
    /// progress and the quick-claim button.
    /// </summary>
    private void OnClaimed()
    {
        Complete();
        UpdateAchieveProgress();
        achieveTaskPanelQuickClaimedBtn.SetVisible(IsAchieveRewardQuickClaimable());
    }
    
    /// <summary>
    /// Back navigation checks the main, daily and achievement panels in that order and closes the
    /// first one found active. Each path returns to the selector and recomputes the indicators
    /// after its tween.
    /// </summary>
    public override void Close()
    {
        if (mainTaskPanel.gameObject.activeSelf)
        {
            ScaleFx(mainTaskPanel, () =>
            {
                mainTaskPanel.gameObject.SetActive(false);
                typeSelectPanel.gameObject.SetActive(true);
                RefreshTypeSelectPanel();
            });
        }
        else if (dailyTaskPanel.gameObject.activeSelf)
        {
            ScaleFx(dailyTaskPanel, () =>
            {
                dailyTaskPanel.gameObject.SetActive(false);
                typeSelectPanel.gameObject.SetActive(true);
                RefreshTypeSelectPanel();
            });
        }
        else if (achieveTaskPanel.gameObject.activeSelf)
        {
            // The table view is resumed before the delayed close tween of the achievement panel.
            contentAchvmtContentAchievementTableView.Resume();

            UpdateEx.DelayRun(delayTime, () =>
            {
                ScaleFx(achieveTaskPanel, () =>
                {
                    achieveTaskPanel.gameObject.SetActive(false);
                    bgDark.gameObject.SetActive(false);
                    typeSelectPanel.gameObject.SetActive(true);
                    RefreshTypeSelectPanel();
                });
            });
        }
        else
        {
            PlayerController.Instance.Interact(null);
        }
    }
    
    /// <summary>
    /// Lays out one reward icon per mainTaskProgress milestone along the bar, then sizes the fill
    /// to the player's position. Icons are deactivated first and reactivated as they are filled.
    /// Missing icons are cloned from child 0.
    /// </summary>
    private void UpdateProgressPanel()
    {
        var content = barPanelHorizontalPanelList0;
        content.DeactivateAllChild();

        var totalTaskCount = 0;
        foreach (var t in TaskManager.Instance.allTasks)
        {
            totalTaskCount += t.Length;
        }

        var x0Pos = barPanelImgStartPos0.localPosition.x;
        var xMaxPos = barPanelImgEndPos0.localPosition.x;
        

        for (var i = 0; i < TaskManager.Instance.mainTaskProgress.Length; i++)
        {
            if (content.childCount <= i)
            {
                var newChild = GameManager.Instance.Spawn(content.GetChild(0).gameObject, content);
                // The clone copies child 0's local position so its y matches; x is set below.
                newChild.localPosition = content.GetChild(0).localPosition;
            }

            var task = TaskManager.Instance.mainTaskProgress[i];
            var rewardIcon = content.GetChild(i);
            var pos = rewardIcon.transform.localPosition;
            // Icon i sits at x0 + (xMax - x0) * (i + 1) / N. For example, with x0 = 0, xMax = 600
            // and three milestones, the icons land at 200, 400 and 600. The last icon meets the
            // end marker and none sits on the start marker.
            pos.x = (xMaxPos - x0Pos) * ((i + 1) / (float)TaskManager.Instance.mainTaskProgress.Length) + x0Pos;
            rewardIcon.transform.localPosition = pos;

            // 主线任务奖励按钮
            rewardIcon.GetChild(1).gameObject.SetActive(true);
            var rewardBtn = rewardIcon.GetChild(1).GetComponent<ObjectItem>();
            
            // Only the first reward decides what the icon shows. For any reward type other than
            // the three tested here, SetData is not called.
            if (task.rewards[0] is ItemReward)
            {
                var rw = (task.rewards[0] as ItemReward).rewards.First();
                rewardBtn.SetData(rw.Key, rw.Value);
            }
            else if (task.rewards[0] is UnlockNewChara)
            {
                rewardBtn.SetData((task.rewards[0] as UnlockNewChara).chara);
            }
            else if (task.rewards[0] is UnlockNewSkin)
            {
                rewardBtn.SetData((task.rewards[0] as UnlockNewSkin).skinName);
            }


            // The button is enabled only while the milestone is achieved and not yet rewarded.
            rewardBtn.GetComponent<Button>().interactable = !task.bGotRewards && task.bAchieved;
            rewardBtn.GetComponent<Button>().onClick.RemoveAllListeners();
            rewardBtn.GetComponent<Button>().onClick.AddListener(() =>
            {
                rewardBtn.GetComponent<Button>().interactable = false;
                ScaleFx(rewardBtn.transform);
                task.GetRewards(() =>
                {
                    // The sibling index equals the milestone's index i, because icons are filled
                    // in child order.
                    TaskCenter.OnMainTaskProgress?.Invoke(rewardIcon.GetSiblingIndex());
                    
                    GameManager.Instance.SaveTask(task.ID);
                    // A successful claim rebuilds the whole bar so states and fill reflect the new
                    // reward.
                    UpdateProgressPanel();
                    
                    mainTaskPanelQuickClaimedBtn.SetVisible(IsMainTaskRewardQuickClaimable());
                }, () =>
                {
                    rewardBtn.GetComponent<Button>().interactable = true;
                    DialogController.ShowLostConnectRetryDialog(() =>
                    {
                        rewardBtn.GetComponent<Button>().onClick?.Invoke();
                    });
                });
            });

            rewardIcon.GetChild(1).GetChild(5).gameObject.SetActive(task.bGotRewards || !task.bAchieved);
            rewardIcon.GetChild(1).GetChild(6).gameObject.SetActive(task.bGotRewards);
            var hint = !task.bGotRewards && task.bAchieved;
            rewardIcon.GetChild(1).GetChild(4).gameObject.SetActive(hint);
            rewardIcon.GetChild(0).gameObject.SetActive(hint);
            rewardIcon.GetChild(2).GetChild(0).GetComponent<Text>().text = task.targets[0].targetValue.ToString();
            rewardIcon.gameObject.SetActive(true);
        }

        var maximumWidth = barPanelImgEndPos0.localPosition.x - barPanelImgStartPos0.localPosition.x;
        var taskAcvdNum = 0;
        // taskAcvdNum counts the tasks before nextTask: every task in earlier chapters plus ID.y -
        // 1 in its own chapter. For example, with chapters of 5 and 6 and nextTask at (2, 3), it
        // is 5 + 2 = 7. The next check makes a claimed final task count as all tasks.
        for (var i = 0; i < nextTask.ID.x - 1; i++)
        {
            taskAcvdNum += TaskManager.Instance.allTasks[i].Length;
        }

        taskAcvdNum                                        += (nextTask.ID.y - 1);
        if (nextTask.ID.x == TaskManager.Instance.allTasks.Length &&
            nextTask.ID.y == TaskManager.Instance.allTasks[^1].Length && nextTask.bGotRewards)
        {
            taskAcvdNum                                        = totalTaskCount;
        }

        // Each milestone owns an equal share of the bar whatever its targetValue, and progress is
        // interpolated inside the share between the last milestone reached and the next one. This
        // assumes targetValues ascend. For example, with targets 5, 10, 20 and taskAcvdNum 15, low
        // is 1 and high is 2, giving lerp(2/3, 1, 0.5) ≈ 0.83. With taskAcvdNum 3, lerp(0, 1/3,
        // 0.6) = 0.2. With every milestone reached, the fill is 1.
        var progressPoints = TaskManager.Instance.mainTaskProgress.ToList();
        var taskPointLow = progressPoints
                          .FindLastIndex(t => t.targets[0].targetValue <= taskAcvdNum);
        var taskPointHigh = progressPoints
                           .FindIndex(t => t.targets[0].targetValue > taskAcvdNum);
        var finalProgression = (float)taskAcvdNum / totalTaskCount;
        if (taskPointLow == -1 && taskPointHigh != -1)
        {
            var max   = (taskPointHigh + 1) / (float)progressPoints.Count;
            var ratio = Mathf.InverseLerp(0, progressPoints[taskPointHigh].targets[0].targetValue, taskAcvdNum);
            finalProgression = Mathf.Lerp(0, max, ratio);
        }
        else if(taskPointLow != -1 && taskPointHigh == -1)
        {
            finalProgression = 1;
        }
        else if(taskPointLow != -1 && taskPointHigh != -1)
        {
            var min = (taskPointLow + 1) / (float)progressPoints.Count;
            var max   = (taskPointHigh + 1) / (float)progressPoints.Count;
            var ratio = Mathf.InverseLerp(progressPoints[taskPointLow].targets[0].targetValue, progressPoints[taskPointHigh].targets[0].targetValue, taskAcvdNum);
            finalProgression = Mathf.Lerp(min, max, ratio);
        }

        var curWidth = barPanelImgBar0.GetComponent<RectTransform>();
        // The fill width is the distance between the start and end markers times the scaled
        // progression.
        curWidth.sizeDelta = new Vector2(maximumWidth * finalProgression, curWidth.sizeDelta.y);
        acvProgressionProgressTextCurrent0.GetComponent<Text>().text = taskAcvdNum.ToString();
        // The labels show raw task counts, not the milestone-scaled fraction used for the fill.
        acvProgressionProgressTextTotal0.GetComponent<Text>().text = "/" + totalTaskCount;
    }

    /// <summary>
    /// Resets the three tab indicators and the back button to the exit sprite, then turns each
    /// indicator back on if anything is claimable. The main tab lights for any unlocked, achieved,
    /// unclaimed chapter task or any achieved, unclaimed milestone. The daily tab lights only when
    /// daily tasks are open, and the achievement tab lights when any config IsClaimable.
    /// </summary>
    protected void RefreshTypeSelectPanel()
    {
        targetTextIndicatorTsf0.gameObject.SetActive(false);
        targetTextIndicatorTsfTsf1.gameObject.SetActive(false);
        targetTextIndicatorTsfTsfTsf2.gameObject.SetActive(false);
        backBtnImage.sprite = exitSprite;

        // 主线提示
        for (int i = 0; i < TaskManager.Instance.allTasks.Length; i++)
        {
            var taskTP2Arr = TaskManager.Instance.allTasks[i];
            foreach (var taskTP2 in taskTP2Arr)
            {
                if (taskTP2.BUnlocked)
                {
                    if (taskTP2.bAchieved && !taskTP2.bGotRewards)
                    {
                        targetTextIndicatorTsf0.gameObject.SetActive(true);
                    }
                }
            }
        }

        foreach (var mainTaskProgress in TaskManager.Instance.mainTaskProgress)
        {
            if (mainTaskProgress.bAchieved && !mainTaskProgress.bGotRewards)
            {
                targetTextIndicatorTsf0.gameObject.SetActive(true);
            }
        }

        // 日常提示
        if (SdkManager.Player.Exist(ETaskType.DailyTask))
        {
            foreach (var dailyTaskTP17 in TaskManager.Instance.assignedDailyTaskList)
            {
                if (dailyTaskTP17.bAchieved && !dailyTaskTP17.bGotRewards)
                {
                    targetTextIndicatorTsfTsf1.gameObject.SetActive(true);
                }
            }
        }

        // 成就提示
        var achievements = ServerDataTable.GetConfigs("Achievement");
        foreach (var achv in achievements)
        {
            if (achv.IsClaimable())
            {
                targetTextIndicatorTsfTsfTsf2.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// openingMainTask is cleared even when the panel is already hidden, so a later GetReward falls
    /// back to nextTask.
    /// </summary>
    private void OnClickCloseTaskInfo()
    {
        openingMainTask = null;
        if (!taskInfoPanel.gameObject.activeSelf) return;
        
        taskInfoPanel.gameObject.SetActive(false);
        closeTaskInfoBtn.gameObject.SetActive(false);
    }

    /// <summary>
    /// The blink timer runs only while the duck is in the active hierarchy. When it drops below
    /// zero, a blink is queued and a new delay of 2 to 6 seconds is drawn.
    /// </summary>
    protected void Update()
    {
        if (contentDuckSg.gameObject.activeInHierarchy)
        {
            if (_blinkTime < 0) ResetBlink();
            
            _blinkTime -= Time.deltaTime;
            if (_blinkTime < 0) Blink();
        }
    }

    /// <summary>
    /// Takes a zero-based chapter and fills taskList with that chapter's tasks. Missing cells are
    /// cloned from child 1, and cells are matched to tasks by index i.
    /// </summary>
    public void SelectChapter(int chapter)
    {
        chapterSelect.value = chapter;
        chapterImg.sprite = chapterImgSprites[chapter];

        taskList.DeactivateAllChild();
        for (var i = 0; i < TaskManager.Instance.allTasks[chapter].Length; i++)
        {
            var taskTP16 = TaskManager.Instance.allTasks[chapter][i];
            if (taskList.childCount <= i)
            {
                GameManager.Instance.Spawn(taskList.GetChild(1).gameObject, taskList);
            }

            string title = taskTP16.GetName();
            var target = "";
            for (int j = 0; j < taskTP16.targets.Length; j++)
            {
                // Every target's description is joined with two spaces after each one.
                target += taskTP16.targets[j].GetTargetInfo(taskTP16.ID, j) + "  ";
            }

            taskList.GetChild(i).FindDeepChild("taskName").GetComponent<Text>().text = title;
            taskList.GetChild(i).FindDeepChild("targetText").GetComponent<Text>().text = target;

            // Highlight, sweep and the claim text need the task to be achieved, unclaimed and not
            // past nextTask.ID.y. Only the in-chapter position is compared, not the chapter.
            taskList.GetChild(i).FindDeepChild("highlight").gameObject.SetActive(!taskTP16.bGotRewards && taskTP16.bAchieved &&
                                                                        taskTP16.ID.y <= nextTask.ID.y);
            taskList.GetChild(i).FindDeepChild("lightSweep").gameObject.SetActive(!taskTP16.bGotRewards && taskTP16.bAchieved &&
                                                                         taskTP16.ID.y <= nextTask.ID.y);

            taskList.GetChild(i).FindDeepChild("acvIndicator").gameObject.SetActive(taskTP16.bGotRewards);
            taskList.GetChild(i).FindDeepChild("getRwdText").gameObject
                    .SetActive(taskTP16.bAchieved && !taskTP16.bGotRewards && taskTP16.ID.y <= nextTask.ID.y);
            // mask covers claimed tasks and those past nextTask.ID.y. lockIcon additionally needs
            // the viewed chapter to be no later than nextTask's chapter. For example, with
            // nextTask at (2, 3), chapter 2's tasks from 4 on show lock and mask, while chapter
            // 1's tasks from 4 on show only the mask.
            taskList.GetChild(i).FindDeepChild("mask").gameObject.SetActive(taskTP16.bGotRewards || taskTP16.ID.y > nextTask.ID.y);
            taskList.GetChild(i).FindDeepChild("lockIcon").gameObject
                    .SetActive(nextTask.ID.x <= chapter + 1 && taskTP16.ID.y > nextTask.ID.y);
            taskList.GetChild(i).GetComponent<Button>().onClick.RemoveAllListeners();
            // taskTP16 is declared in the loop body, so each cell's listener opens its own task.
            taskList.GetChild(i).GetComponent<Button>().onClick.AddListener(()
                                                                                => OpenTaskInfo(taskTP16));
            taskList.GetChild(i).gameObject.SetActive(true);
        }
        UpdateTaskListPos();
    }

    /// <summary>
    /// Records the task as openingMainTask so GetReward claims it. Viewing a task with
    /// bShowNewTaskIndicator clears that flag and saves the task.
    /// </summary>
    private void OpenTaskInfo(TaskManager.Task task)
    {
        openingMainTask = task;
        if (task.bShowNewTaskIndicator)
        {
            task.bShowNewTaskIndicator = false;
            GameManager.Instance.SaveTask(task.ID);
            mainTaskPanelQuickClaimedBtn.SetVisible(IsMainTaskRewardQuickClaimable());
        }

        mainTaskPanelTaskInfoPanelName.GetComponent<Text>().text = TaskManager.Instance.GetTaskName(task);
        mainTaskPanelTaskInfoPanelInfo.GetComponent<Text>().text = TaskManager.Instance.GetTaskInfo(task);

        string target = "";
        string progress = "";
        for (int i = 0; i < task.targets.Length; i++)
        {
            target += task.targets[i].GetTargetInfo(task.ID, i) + "  ";
            progress += task.targets[i].GetProgressInfo(task.ID, i) + "  ";
        }
        taskInfoPanelTargetTargetText0.GetComponent<Text>().text = target;
        taskInfoPanelTargetProgressText0.GetComponent<Text>().text = progress;

        //task rewards
        var content = mainTaskPanelTaskInfoPanelRewards;
        content.DeactivateAllChild();
        var n = 0;
        // UnlockTask rewards are not displayed. n counts only the shown slots, so reward cells
        // stay contiguous.
        foreach (var reward in task.rewards)
        {
            if (reward is UnlockTask)
                continue;

            if (content.childCount <= n)
            {
                GameManager.Instance.Spawn(content.GetChild(0).gameObject, content);
            }

            var rewardBtn = content.GetChild(n).GetComponent<ObjectItem>();
            if (reward is ItemReward)
            {
                var rw = (reward as ItemReward).rewards.First();
                rewardBtn.SetData(rw.Key, rw.Value);
            }
            else if (reward is UnlockNewChara)
            {
                rewardBtn.SetData((reward as UnlockNewChara).chara);
            }
            else if (reward is UnlockNewSkin)
            {
                rewardBtn.SetData((reward as UnlockNewSkin).skinName);
            }

            rewardBtn.gameObject.SetActive(true);
            // Reward icons are masked until the task is achieved and again once claimed; the
            // claimed mark shows only after claiming.
            rewardBtn.transform.Find("mask").gameObject.SetActive(!task.bAchieved || task.bGotRewards);
            rewardBtn.transform.Find("acvIndicator").gameObject.SetActive(task.bGotRewards);
            n++;
        }

        // The claim button follows the same rule as the list highlight: achieved, unclaimed and
        // not past nextTask.ID.y.
        mainTaskPanelTaskInfoPanelRwdBtn.gameObject.SetActive(task.bAchieved && !task.bGotRewards &&
                                                        task.ID.y <= nextTask.ID.y);
        // ID.y - 1 is used as the taskList child index, so cell order must match task order within
        // the chapter.
        KeepTaskInfoPanelInScreen(taskList.GetChild(task.ID.y - 1));
        taskInfoPanel.gameObject.SetActive(true);
        closeTaskInfoBtn.gameObject.SetActive(true);
        ScaleFx(taskList.GetChild(task.ID.y - 1));
        ScaleFx(taskInfoPanel);
    }

    /// <summary>
    /// Places the info panel on the given cell, then flips its pivot when its full scaled width
    /// would run off a screen edge. For example, at screen x 100 with width 200 and scale factor 1,
    /// 100 - 200 &lt; 0 triggers the left case, pivot (0, 0.5), so the panel extends rightward. If
    /// neither edge overflows, the pivot from the previous call is kept.
    /// </summary>
    protected void KeepTaskInfoPanelInScreen(Transform parent)
    {
        if (!taskInfoPanel) return;

        taskInfoPanel.position = parent.position;
        var split = Camera.main.WorldToScreenPoint(taskInfoPanel.position.ToV2());
        var res = base.GetComponentInParent<Canvas>().scaleFactor;
        bool left = split.x - taskInfoPanel.rect.width * res < 0;
        bool right = split.x + taskInfoPanel.rect.width * res > Screen.width;
        if (left)
            taskInfoPanel.pivot = new Vector2(0, .5f);
        else if (right)
            taskInfoPanel.pivot = new Vector2(1, .5f);
        
        // Position is applied again because changing the pivot moves the rect relative to its
        // anchor point.
        taskInfoPanel.position = parent.position;
    }

    /// <summary>
    /// Claims openingMainTask if set, otherwise nextTask, and the chosen task also becomes
    /// nextTask. The claim button is hidden during the request, and on failure it is shown again
    /// before the retry calls GetReward anew. openingMainTask is not cleared on failure, so the
    /// retry claims the same task.
    /// </summary>
    public void GetReward()
    {
        if (openingMainTask != null)
        {
            nextTask = openingMainTask;
        }
        mainTaskPanelTaskInfoPanelRwdBtn.gameObject.SetActive(false);
        nextTask.GetRewards(() =>
        {
            TaskCenter.OnMainTaskGetReward?.Invoke(nextTask.ID);

            TaskManager.Instance.UnassignTask(nextTask);

            mainTaskPanelQuickClaimedBtn.SetVisible(IsMainTaskRewardQuickClaimable());

            // Advances nextTask to the following task in the same chapter if it exists and is
            // unlocked. For example, after claiming (1, 3) in a chapter of five, an unlocked (1,
            // 4) becomes nextTask. Otherwise, outside the last chapter, OpenMainTask recomputes
            // nextTask and rebuilds the dropdown.
            if (nextTask.ID.y < TaskManager.Instance.allTasks[nextTask.ID.x - 1].Length &&
                TaskManager.Instance.allTasks[nextTask.ID.x - 1][nextTask.ID.y].BUnlocked)
            {
                nextTask = TaskManager.Instance.allTasks[nextTask.ID.x - 1][nextTask.ID.y];
            }
            else if (nextTask.ID.x < TaskManager.Instance.allTasks.Length)
            {
                OpenMainTask();
            }

            taskInfoPanel.gameObject.SetActive(false);
            openingMainTask = null;
            closeTaskInfoBtn.gameObject.SetActive(false);
            // Redraws the current chapter and the milestone bar after nextTask may have moved.
            SelectChapter(nextTask.ID.x - 1);
            UpdateProgressPanel();
        }, () =>
        {
            mainTaskPanelTaskInfoPanelRwdBtn.gameObject.SetActive(true);
            DialogController.ShowLostConnectRetryDialog(GetReward);
        });
    }

    /// <summary>
    /// 根据任务进度更新滚动条位置
    /// </summary>
    private void UpdateTaskListPos()
    {
        // Scrolls the chapter list horizontally to nextTask. For example, in a chapter of five
        // tasks with ID.y = 3, the position is 2 / 4 = 0.5. The value is computed next frame and
        // reads nextTask at that time, and nothing happens when taskList's parent has no
        // ScrollRect.
        if (taskList.parent.TryGetComponent(out ScrollRect scroll))
        {
            UpdateEx.NextFrameRun(() =>
            {
                var progress =
                    (nextTask.ID.y - 1) / (float)(TaskManager.Instance.allTasks[nextTask.ID.x - 1].Length - 1);
                scroll.normalizedPosition = new Vector2(progress, scroll.normalizedPosition.y);
            });
        }
    }
    
    /// <summary>
    /// Punches the scale by 0.1 for 0.1 seconds with 10 vibrations and elasticity 1, then restores
    /// the scale captured before the tween. When a callback is given, it runs before the scale is
    /// restored.
    /// </summary>
    private void ScaleFx(Transform transform, TweenCallback callback = null)
    {
        var originScale = transform.localScale;
        if (callback == null)
        {
            transform.DOPunchScale(Vector2.one * 0.1f, 0.1f, 10, 1).OnComplete(() => transform.localScale = originScale);
        }
        else
        {
            transform.DOPunchScale(Vector2.one * 0.1f, 0.1f, 10, 1).OnComplete(() =>
                {
                    callback.Invoke();
                    transform.localScale = originScale;
                });
        }
    }

    //----------------------Duck
    private void PlayAnimation(string animationName)
    {
        // Names already waiting are not queued again, so several blink requests before Loop runs
        // produce one blink.
        if (!_animationQueue.Contains(animationName)) _animationQueue.Add(animationName);
    }

    private void Init()
    {
        var skeletonGraphic = this.contentDuckSg;
        // Sets a 0.1 second default crossfade between the duck's animations.
        skeletonGraphic.AnimationState.Data.DefaultMix = 0.1f;
    }

    private void Loop()
    {
        // Takes the first queued animation, or idle when the queue is empty; only idle loops. The
        // entry is queued behind the current one on track 0, and its Complete handler calls Loop
        // again. Spine raises Complete at the end of each loop cycle, so queued names play after
        // the current idle cycle.
        var curAnim       = _animationQueue.Count > 0 ? _animationQueue.RemoveFirst() : "idle";
        var isLoopCurAnim = curAnim == "idle"; // 当前animation是否需要循环

        var track = contentDuckSg.AnimationState.AddAnimation(0, curAnim, isLoopCurAnim, 0);
        track.Complete += _ =>
        {
            Loop();
        };
    }

    private void Blink()
    {
        PlayAnimation("blink");
        ResetBlink();
    }

    private void ResetBlink()
    {
        _blinkTime = Random.Range(2f, 6f);
    }
    
    private void Complete()
    {
        // SetAnimation replaces whatever is playing on track 0 at once; when complete finishes,
        // Loop takes over again.
        var track = contentDuckSg.AnimationState.SetAnimation(0, "complete", false);
        track.Complete += _ =>
        {
            Loop();
        };
    }

    private void OnMainTaskRewardQuickClaimedClick()
    {
        // After a successful batch claim the main tab is reopened, which recomputes nextTask, and
        // the bar is rebuilt.
        OnMainTaskRewardQuickClaimed(() =>
        {
            OpenMainTask();
            UpdateProgressPanel();
        });
    }
    
    private void OnDailyTaskRewardQuickClaimedClick()
    {
        OnDailyTaskRewardQuickClaimed(OpenDailyTask);
    }
    
    private void OnAchieveRewardQuickClaimedClick()
    {
        // After a successful batch claim the achievement tab is reopened, its progress recounted
        // and the table resumed.
        OnAchieveRewardQuickClaim(() =>
        {
            OpenAchieveTask();
            UpdateAchieveProgress();
            contentAchvmtContentAchievementTableView.Resume();
        });
    }

    /// <summary>
    /// Batches every claimable main reward into one server request. Rewards without a serverId are
    /// skipped, including any unlocks they carry. UnlockTask rewards unlock their target tasks
    /// before the request and are recorded, so a failed response can lock them again. The milestone
    /// pass counts achieved, unlocked tasks after those unlocks.
    /// </summary>
    private static void OnMainTaskRewardQuickClaimed(Action callback = null)
    {
        var passedTask = new List<TaskManager.Task>();
        var newlyUnlockedTask = new List<TaskManager.Task>();
        var ids = new List<Enum>();
        
        foreach (var taskSetting in TaskManager.Instance.allTasks)
        {
            foreach (var t in taskSetting)
            {
                if (t.bAchieved && t.bUnlocked && !t.bGotRewards)
                {
                    foreach (var reward in t.rewards)
                    {
                        if (reward.serverId == null) continue;
                        
                        if(reward is UnlockTask)
                        {
                            foreach (var taskID in (reward as UnlockTask).taskIDList)
                            {
                                var task = TaskManager.Instance.GetTask(taskID);
                                task.bUnlocked = true;
                                
                                newlyUnlockedTask.Add(task);
                            }
                        }
                        ids.Add(reward.serverId);
                    }
                    passedTask.Add(t);
                }
            }
        }
        
        var tasksAcvdCount = 0;
        for (var i = 0; i < TaskManager.Instance.allTasks.Length; i++)
        {
            foreach (var t in TaskManager.Instance.allTasks[i])
            {
                if (t.bAchieved && t.bUnlocked)
                    tasksAcvdCount++;
            }
        }

        Dictionary<TaskManager.Task, int> passedProgress = new();
        for (var i = 0; i < TaskManager.Instance.mainTaskProgress.Length; i++)
        {
            var task = TaskManager.Instance.mainTaskProgress[i];
            if (task.bGotRewards) continue;
            
            foreach (var t in task.targets)
            {
                // A milestone qualifies when it is not yet rewarded and an AchievedMainTaskTimes
                // target's value is at most tasksAcvdCount. Its rewards' serverIds join the same
                // request, and its index is kept for the progress event.
                if (t is AchievedMainTaskTimes mainTaskTimes && tasksAcvdCount >= mainTaskTimes.targetValue)
                {
                    foreach (var reward in task.rewards)
                    {
                        if (reward.serverId == null) continue;
                        
                        ids.Add(reward.serverId);
                    }

                    passedProgress.Add(task, i);
                }
            }
        }

        SdkManager.MainTaskQuickComplete(new ItemOperateRequest("taskReward"), ids.ToArray()).Subscribe(result =>
        {
            // On failure only the tasks unlocked above are relocked; no reward flags have changed
            // yet.
            if (!result.IsOk())
            {
                foreach (var task in newlyUnlockedTask)
                {
                    task.bUnlocked = false;
                }
                
                DialogController.ShowLostConnectRetryDialog();
                return;
            }
            
            foreach (var t in passedTask)
            {
                // Local reward state changes only after the server succeeds. Each passed task is
                // marked rewarded and saved.
                t.GetRewards();
                t.bGotRewards = true;
                
                GameManager.Instance.SaveTask(t.ID);
            }

            // With no milestones passed, the callback runs here; otherwise it runs once, after the
            // last milestone in the loop below.
            if (passedProgress.Count <= 0)
            {
                callback?.Invoke();
                return;
            }
                
            for (var i = 0; i < passedProgress.Count; i++)
            {
                var pair = passedProgress.ElementAt(i);
                var j = i;
                
                pair.Key.GetRewards();
                pair.Key.bGotRewards = true;
                GameManager.Instance.SaveTask(pair.Key.ID);
                TaskCenter.OnMainTaskProgress?.Invoke(pair.Value);
                if (j >= passedProgress.Count - 1)
                    callback?.Invoke();
            }
        });
    }
    
    public static bool IsMainTaskRewardQuickClaimable()
    {
        foreach (var taskSetting in TaskManager.Instance.allTasks)
        {
            foreach (var t in taskSetting)
            {
                if (t.bAchieved && t.bUnlocked && !t.bGotRewards)
                {
                    return true;
                }
            }
        }

        foreach (var t in TaskManager.Instance.mainTaskProgress)
        {
            if (t.bAchieved && t.bUnlocked && !t.bGotRewards)
            {
                return true;
            }
        }
        
        return false;
    }
    
    private static void OnDailyTaskRewardQuickClaimed(Action callback = null)
    {
    }
    
    /// <summary>
    /// Always returns false, so every SetVisible call that uses it hides the daily quick-claim
    /// button.
    /// </summary>
    public static bool IsDailyTaskRewardQuickClaimable()
    {
        return false;
    }

    /// <summary>
    /// Collects the EAchievement values found among the reward entries of every claimable
    /// achievement and sends them in one request. No local state is changed here. Failure shows a
    /// retry dialog without a retry action, and success runs the callback, which the tab uses to
    /// redraw.
    /// </summary>
    public static void OnAchieveRewardQuickClaim(Action callback = null)
    {
        var achvIds = new List<EAchievement>();
        
        var claimableAchv = ServerDataTable.GetConfigs("Achievement")
                                       .Where(t => t.IsClaimable());
        
        foreach (var achv in claimableAchv)
        {
            foreach (var reward in achv.rewards)
            {
                if (reward.e is EAchievement achvId)
                {
                    achvIds.Add(achvId);
                }
            }
        }
        SdkManager.AchievementQuickClaim(new ItemOperateRequest("achievementReward"), achvIds.ToArray())
                  .Subscribe(result =>
                  {
                      if (!result.IsOk())
                      {
                          DialogController.ShowLostConnectRetryDialog();
                          return;
                      }
                    
                      callback?.Invoke();
                  });
    }
    
    /// <summary>
    /// True when at least one achievement config reports IsClaimable; it drives the achievement
    /// quick-claim button.
    /// </summary>
    public static bool IsAchieveRewardQuickClaimable()
    {
        return ServerDataTable.GetConfigs("Achievement")
                          .Any(t => t.IsClaimable());
    }
}
