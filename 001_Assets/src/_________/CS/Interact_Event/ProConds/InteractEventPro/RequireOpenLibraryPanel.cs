/*
 * Satisfied while the interaction panel of the library building is active. It scans the direct
 * children of the Buildings transform, found at any depth under LandManager, and uses the first
 * library it finds; if there is none, it returns false.
 */
using UnityEngine;

public class RequireOpenLibraryPanel : InteractEventRequirement
{
    public override bool IsSatisfied(InteractEventInfo interactEvent)
    {
        var buildings = LandManager.Instance.transform.FindDeepChild("Buildings");
        for (int i = 0; i < buildings.childCount; i++)
        {
            var destroyTrigger = buildings.GetChild(i).GetComponent<Building>();
            if(destroyTrigger && destroyTrigger.id == EPropId.cst_library)
                return destroyTrigger.GetComponent<Interactable>().InteractUIPanel.bActive;
        }

        return false;
    }
}
