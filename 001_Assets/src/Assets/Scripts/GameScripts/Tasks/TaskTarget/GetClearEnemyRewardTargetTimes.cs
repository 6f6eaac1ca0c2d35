/*
 * Adds one to progress for each clear-enemy reward that RewardShop reports. The static event is
 * subscribed only when a MissionManager instance exists at AddDelegate time.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.Events;
public class GetClearEnemyRewardTargetTimes : TaskTarget
{
    public override void AddDelegate()
    {
        if(MissionManager.Instance!=null)
        {
            RewardShop.OnGetClearEnemyReward += GetRewardListener;
        }
    }
    public override void RemoveDelegate()
    {
        if(MissionManager.Instance!=null)
        {
            RewardShop.OnGetClearEnemyReward -= GetRewardListener;
        }
    }
    private void GetRewardListener()
    {
        TargetProgress++;
    }
}
