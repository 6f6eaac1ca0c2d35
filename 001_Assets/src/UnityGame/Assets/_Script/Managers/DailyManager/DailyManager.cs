/*
 * Persisted singleton holding the check-in rewards. LoadFromCode builds the default list, and
 * Resume, after save data loads, chains each reward to the one before it. ClaimReward claims at
 * most one reward per call, then saves and tracks it. AnalysisOldVersion returns the current
 * object unchanged, so older saved versions are not merged into it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Managers.Base;
using Managers.Cloud;
using Services.Core;
using Services.Extensions.Entities;

// ========= 框架 =========
#region 框架

/// <summary>
/// 版本更新特化
/// </summary>
[Version(1)]
[Serializable]
public class DailyManager : ES3SingletonClass<DailyManager>
{
    #region NewHotUpdate
    /// <summary>
    /// 原始数据的处理
    /// </summary>
    /// <param name="old"></param>
    /// <returns>归并结果</returns>
    protected internal override DailyManager AnalysisOldVersion(DailyManager old = null)
    {
        return this;
    }
    #endregion

    /// <summary>
    /// ES3.Load()后触发
    /// </summary>
    public override void Resume()
    {
        base.Resume();
        OnDailyRewardsChanged();
    }
    #endregion

    public List<IRewardModel> dailyRewards = new();

    /// <summary>七日签到的七天</summary>
    protected internal override DailyManager LoadFromCode()
    {
        // Adds one reward per enum value from Day1 while its integer value is at most 7, each with
        // count 1; the previous-reward links are set later by OnDailyRewardsChanged.
        for (var day = EDailyCheckIn.Day1; (int)day <= 7; day++) dailyRewards.Add(new DailyCheckInReward { data = day, count = 1 });
        return this;
    }
    
    /// <summary>
    /// The first reward keeps a null previousReward, so it is claimable whenever unclaimed; every
    /// later one waits on its predecessor.
    /// </summary>
    private void OnDailyRewardsChanged()
    {
        IRewardModel previousReward = null;
        foreach (IRewardModel dailyReward in dailyRewards)
        {
            if (previousReward != null)
            {
                dailyReward.SetPreviousReward(previousReward);
            }

            previousReward = dailyReward;
        }
    }

    public bool ClaimReward()
    {
        for (int i = 0; i < dailyRewards.Count; i++)
        {
            IRewardModel dailyReward = dailyRewards[i];
            // List order decides: the earliest claimable reward is taken, and the tracked day is
            // its 1-based index, so the third entry reports 3.
            if (dailyReward.IsClaimable() && ClaimReward(dailyReward))
            {
                if (dailyReward is DailyCheckInReward r)
                {
                    //Track
                    AnalyzeManager.DailyCheckInTrack(i+1, "claim", new Dictionary<Enum, int>(){{r.data, r.count}});
                }
                return true;
            }
        }

        return false;
    }
    
    public bool ClaimReward(IRewardModel rewardModel)
    {
        if (rewardModel.TryClaim())
        {
            Save();
            return true;
        }

        return false;
    }
    
    public bool IsAnyClaimable()
    {
        return dailyRewards.Any(dailyReward => dailyReward.IsClaimable());
    }
}
