/*
 * Tracks clears of one advance level, targetAdvance, in either encounter or infinity missions.
 * Live progress comes from TD scene events: each full encounter clear of that advance adds one,
 * and so does each infinity wave cleared at that advance, or at any advance when targetAdvance is
 * -1. IsTargetAchieve also fills in encounter progress from saved records, so an advance the
 * player already cleared meets the target at once.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.Events;
public class ClearCertainAdvanceTargetTimes : TaskTarget
{
    public EMissionType missionType=EMissionType.encounter;
    public int targetAdvance;

    
    public override bool IsTargetAchieve()
    {
        // Reloads the best-clear records before they are read below.
        GameManager.Instance.LoadBestAdvanceClearInfo();
        if (missionType == EMissionType.encounter)
        {
            if (TargetProgress < targetValue)
            {
                // Met if the highest encounter advance reached is above the target, or if a best
                // clear is stored for exactly that advance. For example, a target of 3 with a
                // maximum of 4 passes.
                if (AdvanceManager.maxEncounterAdvanceLv.Value.x > targetAdvance || MissionManager.Instance.BestAdvanceClearInfoDict.ContainsKey(targetAdvance))
                {
                    TargetProgress = targetValue;
                }
            }
        }
        return base.IsTargetAchieve();
    }
    public override void AddDelegate()
    {
        if(GameManager.Instance.SceneManager_TD!=null) 
        {
            if(missionType==EMissionType.encounter)
            {
                GameManager.Instance.SceneManager_TD.OnClearAllLvOfEncounterAdvance += ClearAllLvOfAdvanceListener;
            }
            else if(missionType==EMissionType.infinity)
            {
                GameManager.Instance.SceneManager_TD.OnClearWaveOfInfinityAdvance += ClearInfinityWaveOfAdvanceListener;
            }
        }
    }
    public override void RemoveDelegate()
    {
        if(GameManager.Instance.SceneManager_TD!=null) 
        {
            if(missionType==EMissionType.encounter)
            {
                GameManager.Instance.SceneManager_TD.OnClearAllLvOfEncounterAdvance -= ClearAllLvOfAdvanceListener;
            }
            else if(missionType==EMissionType.infinity)
            {
                GameManager.Instance.SceneManager_TD.OnClearWaveOfInfinityAdvance -= ClearInfinityWaveOfAdvanceListener;
            }
        }
    }
    private void ClearAllLvOfAdvanceListener(int adv)
    {
        if(adv==targetAdvance) 
        {
            TargetProgress++;
        }
    }
    private void ClearInfinityWaveOfAdvanceListener(Vector2Int adWave)
    {
        // Each infinity wave cleared counts once, so here targetValue is a wave count rather than
        // a clear count.
        if(adWave.x==targetAdvance||targetAdvance==-1)
        {
            TargetProgress++;
        }
    }
    public override string GetTargetInfo(Vector2Int taskID, int targetIndex)
    {
        var str = "";
        if (missionType == EMissionType.encounter)
        {
            // Advance name inserted into the task text. It stays empty for any other mission type.
            str = LocalizationManager.GetTranslation("Advance/Encounter"+targetAdvance+"/Name", true, 0, true, false, null, null, true);
        }
        else if (missionType == EMissionType.infinity)
        {
            str = LocalizationManager.GetTranslation("Advance/Infinity" + targetAdvance + "/Name", true, 0, true, false, null, null, true);
        }
        return string.Format(LocalizationManager.GetTranslation(ETranslateType.Task.ToString()+"/"+string.Format("Task{0}-{1}",taskID.x,taskID.y)+"/"+ETranslateType.TaskTargetInfo.ToString()+"/"+(targetIndex+1)),str);
    }


}
