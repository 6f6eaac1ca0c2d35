/*
 * Shows a mission's first-clear and all-star rewards and ticks each one already earned.
 * UpdateMissionInfo picks the reward lists and best-clear records for the mission type, and hides
 * the whole panel for any other type. It then hands each reward to Show, which hides the item when
 * the list has no entry at the reward index.
 */
using System.Collections.Generic;
using UnityEngine;

/// 关卡详情里的首通奖励和满星奖励，已获得的打勾；无尽模式没有这两项奖励
public class MissionRewardCmp : MonoBehaviour
{
    public ObjectItem clearRewardObjectItem;
    public ObjectItem allStarRewardObjectItem;
    public GameObject clearClaimedObj;
    public GameObject allStarClaimedObj;

    public void UpdateMissionInfo(int index, EMissionType missionType)
    {
        var advance = AdvanceManager.Instance;
        List<FPropNum> clearRewards, allStarRewards;
        Dictionary<int, List<FMissionClearInfo>> records;
        // Encounter missions use the mission index as the reward index. Simulate training replaces
        // it with advance.simulateTrainingCurrentReward, while the record lookup still uses index.
        var rewardIndex = index;
        switch (missionType)
        {
            case EMissionType.encounter:
                clearRewards = advance.encounterClearRewardList;
                allStarRewards = advance.encounterAllStarRewardList;
                records = MissionManager.Instance.BestAdvanceClearInfoDict;
                break;
            case EMissionType.simulateTraining:
                clearRewards = advance.simulationClearRewardList;
                allStarRewards = advance.simulationAllStarRewardList;
                records = MissionManager.Instance.BestSimulateTrainingAdClearInfoDict;
                rewardIndex = advance.simulateTrainingCurrentReward;
                break;
            default:
                gameObject.SetActive(false);
                return;
        }

        gameObject.SetActive(true);
        // A missing key leaves infos null, which counts as not cleared.
        records.TryGetValue(index, out var infos);
        var cleared = infos != null && infos.Count > 0;
        // All-star needs any single record with at least three satisfied stars; e.g. records with
        // 2 and 3 stars count as all-star.
        var allStar = cleared && infos.Exists(info => info.satisfiedStar.Count >= 3);
        Show(clearRewardObjectItem, clearClaimedObj, clearRewards, rewardIndex, cleared);
        Show(allStarRewardObjectItem, allStarClaimedObj, allStarRewards, rewardIndex, allStar);
    }

    private static void Show(ObjectItem item, GameObject claimed, List<FPropNum> rewards, int index, bool got)
    {
        // A null list or an out-of-range index hides both the item and its tick, so a tick never
        // shows without a reward.
        var has = rewards != null && index >= 0 && index < rewards.Count;
        if (item)
        {
            item.gameObject.SetActive(has);
            if (has) item.SetData(rewards[index].id, rewards[index].num);
        }
        if (claimed) claimed.SetActive(has && got);
    }
}
