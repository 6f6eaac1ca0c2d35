/*
 * Counts claimed achievement rewards toward the target. IsTargetAchieve raises TargetProgress to
 * the number of claimed entries in the Achievement config table before the base check, and between
 * AddDelegate and RemoveDelegate each reward-claimed event also adds one.
 */
using System.Linq;
using Builtin.Common.Framework;

public class AchievementAchievedTargetTimes : TaskTarget
{
    private EventGroup _eventGroup = new EventGroup();

    public override bool IsTargetAchieve()
    {
        if (TargetProgress < targetValue)
        {
            var count = ServerDataTable.GetConfigs("Achievement")
                .Sum(t => t.IsClaimed() ? 1 : 0);
            // Progress never drops here: a progress of 4 with 3 claimed entries in the table stays
            // 4.
            if (count > TargetProgress)
            {
                TargetProgress = count;
            }
        }
        return base.IsTargetAchieve();
    }

    #region 服务器登记时用，客户端用不到以下内容	

    public override void AddDelegate()
    {
        if (_eventGroup == null) _eventGroup = new EventGroup();
        _eventGroup.AddListener<Events.AchievementRewardClaimed>(OnClaimAchieveReward);
    }

    public override void RemoveDelegate()
    {
        if (_eventGroup == null) _eventGroup = new EventGroup();
        _eventGroup.Dispose();
    }

    void OnClaimAchieveReward(Events.AchievementRewardClaimed achievementRewardClaimed)
    {
        this.TargetProgress++;
    }

    #endregion
}
