/*
 * Satisfied when the current scene mission is an encounter and the selected encounter advance is
 * in targetAdv. A missing TD scene manager or mission gives false, and so does an empty set.
 */
using System.Collections.Generic;

public class RequireCertainEncounterAdvance : InteractEventRequirement
{
    public HashSet<int> targetAdv;
    
    public override bool IsSatisfied(InteractEventInfo interactEvent)
    {
        var missionScene = GameManager.Instance.SceneManager_TD?.currentMission;
        foreach (var adv in targetAdv)
        {
            if (adv == AdvanceManager.Instance.selectedEncounterAdvance.Value && missionScene != null && missionScene.missionType == EMissionType.encounter)
            {
                return true;
            }
        }
        return false;
    }
}
