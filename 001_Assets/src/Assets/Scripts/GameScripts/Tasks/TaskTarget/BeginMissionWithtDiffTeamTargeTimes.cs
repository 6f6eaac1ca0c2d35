/*
 * Counts how many distinct teams have appeared in generated missions. Each time MissionManager
 * raises OnGenerateMission, every team in TeamManager's current selection is added to a saved set.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;

public class BeginMissionWithtDiffTeamTargeTimes : TaskTarget
{
    /// <summary>
    /// Saved with ES3, so the distinct-team count survives reloads.
    /// </summary>
    [ES3Serializable]
    private HashSet<ETeamId> selectedTeams=new HashSet<ETeamId>();
    public override void AddDelegate()
    {
        if (MissionManager.Instance != null)
        {
            MissionManager.Instance.OnGenerateMission += GenerateMissionListener;
        }
    }
    public override void RemoveDelegate()
    {
        if (MissionManager.Instance != null)
        {
            MissionManager.Instance.OnGenerateMission -= GenerateMissionListener;
        }
    }
    private void GenerateMissionListener()
    {
        if (selectedTeams == null)
            selectedTeams = new HashSet<ETeamId>();
        foreach (var item in TeamManager.Instance.SelectedTeams)
        {
            if(!selectedTeams.Contains(item))
            {
                selectedTeams.Add(item);
                // Progress is the set size. For example, selecting teams A and B, then B and C,
                // gives 3.
                TargetProgress = selectedTeams.Count;
            }
        }
    }
}
