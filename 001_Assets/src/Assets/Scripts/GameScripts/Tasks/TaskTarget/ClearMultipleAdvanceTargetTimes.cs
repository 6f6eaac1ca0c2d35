/*
 * Counts how many listed advances have a best-clear record, toward a task target. IsTargetAchieve
 * recounts the listed advances found in the best-clear dictionary, loading it first if it is null,
 * and only ever raises TargetProgress. The clear-event listener adds one when a listed advance's
 * record holds exactly one entry. GetTargetInfo builds localized text that names the first and
 * last listed advances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using UnityEngine;

public class ClearMultipleAdvanceTargetTimes : TaskTarget
{
    public List<int> targetAdvances=new List<int>();
    public override bool IsTargetAchieve()
    {
        if(TargetProgress<targetValue)
    {
        int progress=0;

		if (MissionManager.Instance.BestAdvanceClearInfoDict == null)
		{
			GameManager.Instance.LoadBestAdvanceClearInfo();
		}
		foreach (var item in targetAdvances)
		{
			if (MissionManager.Instance.BestAdvanceClearInfoDict.ContainsKey(item))
			{
				progress++;
			}
		}
		// A smaller recount never lowers progress: a recount of 1 after a stored 2 leaves 2.
		if (progress>TargetProgress)
			{
				TargetProgress=progress;
			}
        
		}
        return base.IsTargetAchieve();
    }
    public override void AddDelegate()
    {
        if (GameManager.Instance.SceneManager_TD != null)
        {
                GameManager.Instance.SceneManager_TD.OnClearAllLvOfEncounterAdvance += ClearAllLvOfAdvanceListener;
        }
    }
    public override void RemoveDelegate()
    {
        if (GameManager.Instance.SceneManager_TD != null)
        {
                GameManager.Instance.SceneManager_TD.OnClearAllLvOfEncounterAdvance -= ClearAllLvOfAdvanceListener;
        }    
    }
    private void ClearAllLvOfAdvanceListener(int adv)
    {
        if(targetAdvances.Contains(adv))
        {
            // Only a record with exactly one entry counts, so an advance whose record holds more
            // entries adds nothing.
            if(MissionManager.Instance.BestAdvanceClearInfoDict.ContainsKey(adv)&&MissionManager.Instance.BestAdvanceClearInfoDict[adv].Count==1)
            TargetProgress++;
        }
    }
    public override string GetTargetInfo(Vector2Int taskID, int targetIndex)
    {
        // First() and Last() throw on an empty list, so targetAdvances needs at least one entry.
        var firstEncounterName = LocalizationManager.GetTranslation("Advance/Encounter"+targetAdvances.First()+"/Name", true, 0, true, false, null, null, true);
        var lastEncounterName = LocalizationManager.GetTranslation("Advance/Encounter"+targetAdvances.Last()+"/Name", true, 0, true, false, null, null, true);
        return string.Format(LocalizationManager.GetTranslation(ETranslateType.Task.ToString()+"/"+string.Format("Task{0}-{1}",taskID.x,taskID.y)+"/"+ETranslateType.TaskTargetInfo.ToString()+"/"+(targetIndex+1)),firstEncounterName,lastEncounterName);
    }
}
