/*
 * An NPC that shows a marker whenever any task reward or achievement is claimable. While alive, it
 * hooks analytics listeners onto its static reward and progress events. The check runs on the
 * first Update after enable or after an interaction ends, and also whenever any interactable ends.
 * RefreshIndicator turns the indicator on or off and switches between two sprites, putting the
 * sprite on the title when no indicator exists.
 */
using I2.Loc;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class TaskCenter : Interactable
{
    //任务奖励回调
    public static UnityEngine.Events.UnityAction<Vector2Int> OnMainTaskGetReward;
    public static UnityEngine.Events.UnityAction<EDailyTaskId> OnDailyTaskGetReward;
    public static UnityEngine.Events.UnityAction<int> OnMainTaskProgress;
    public List<Sprite> indicatorSprites;
    /// <summary>
    /// A false value makes the next Update recheck; it is cleared on disable and in EndInteract.
    /// </summary>
    private bool bIndicatorCheck;
    private NpcTitle _title;

    private void Start()
    {
        OnMainTaskGetReward += AnalyzeManager.MainTaskGetRewardListener;
        OnDailyTaskGetReward += AnalyzeManager.DailyTaskGetRewardListener;
        OnMainTaskProgress += AnalyzeManager.MainTaskProgressListener;
        OnInteractableEnd += RefreshIndicator;
        // Depends on the NpcTitle sitting on the first child of the first child.
        _title = transform.GetChild(0).GetChild(0).GetComponent<NpcTitle>();
    }

    private void OnDestroy()
    {
        OnMainTaskGetReward -= AnalyzeManager.MainTaskGetRewardListener;
        OnDailyTaskGetReward -= AnalyzeManager.DailyTaskGetRewardListener;
        OnMainTaskProgress -= AnalyzeManager.MainTaskProgressListener;
        OnInteractableEnd -= RefreshIndicator;
    }

    private void Update()
    {
        if(bIndicatorCheck)
            return;
        RefreshIndicator();
        bIndicatorCheck = true;
    }

    public override void OnDisable()
    {
        base.OnDisable();
        bIndicatorCheck = false;
    }

    public override void EndInteract()
    {
        base.EndInteract();
        bIndicatorCheck = false;
    }

    /// <summary>
    /// Adapter matching the OnInteractableEnd signature; the argument is ignored.
    /// </summary>
    public void RefreshIndicator(GameObject interactable)
    {
        RefreshIndicator();
    }

    public static bool GetIndicatorState()
    {
        // Sources checked in order are unlocked tasks in any task group, main-task progress, daily
        // tasks only when that task type exists, and server achievement configs; the first
        // claimable one returns true.
        if (TaskManager.Instance.allTasks.Any(tasks => tasks.Any(task => task.BUnlocked && task.bAchieved && !task.bGotRewards)))
        {
            return true;
        }
        if (TaskManager.Instance.mainTaskProgress.Any(task => task.bAchieved && !task.bGotRewards))
        {
            return true;
        }
        if (SdkManager.Player.Exist(ETaskType.DailyTask))
        {
            if (TaskManager.Instance.assignedDailyTaskList.Any(task => task.bAchieved && !task.bGotRewards))
            {
                return true;
            }
        }

        //是否有可领取的成就
        if (ServerDataTable.GetConfigs("Achievement").Any(t => t.IsClaimable()))
        {
            return true;
        }
        return false;
    }

    public void RefreshIndicator()
    {
        if (GetIndicatorState())
        {
            bShowIndicator = true;
            RefreshShowIndicator();
            // The claimable state pins the indicator to the title's red dot; sprite 1 marks
            // claimable and sprite 0 marks idle, so indicatorSprites needs at least two entries.
            indicator.followTsf = _title.redDot.transform;
            SetIndicatorScale();
            UpdateIndicatorSprite(indicatorSprites[1]);
            UpdateTitleContent(indicatorSprites[1]);
        }
        else
        {
            bShowIndicator = false;
            RefreshShowIndicator();
            if (indicator)
            {
                indicator.followTsf = null;
                SetIndicatorScale();
                UpdateIndicatorSprite(indicatorSprites[0]);
                UpdateTitleContent(indicatorSprites[0]);
            }
        }
    }

    /// <summary>
    /// 控制缩放大小
    /// </summary>
    private void SetIndicatorScale()
    {
        if (indicator)
        {
            // A fixed half scale is applied whenever the state changes.
            indicator.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
        }
    }

    /// <summary>
    /// 控制指示升级图标
    /// </summary>
    /// <param name="sprite"></param>
    private void UpdateIndicatorSprite(Sprite sprite)
    {
        if (indicator)
        {
            indicator.GetComponentInChildren<Image>(true).sprite = sprite;
        }
    }

    /// <summary>
    /// 控制名称
    /// </summary>
    /// <param name="sprite"></param>
    private void UpdateTitleContent(Sprite sprite)
    {
        // The title sprite stands in only when there is no indicator.
        if (indicator == null && _title != null)
        {
            _title.sprite = sprite;
        }
    }
}
