/*
 * Counts interactions with neutral NPCs, adding one for each event the scene manager raises.
 * Hooking and unhooking are skipped when no scene manager exists.
 */
using UnityEngine;
using UnityEngine.Events;
public class InteractWithNeutralNPCTargetTimes : TaskTarget
{
    public override void AddDelegate()
    {
        if (GameManager.Instance.SceneManager_TD != null)
            GameManager.Instance.SceneManager_TD.OnInteractWithNeutralNPC+=OnInteractWithNeutralNPC;
    }
    public override void RemoveDelegate()
    {
        if (GameManager.Instance.SceneManager_TD != null)
            GameManager.Instance.SceneManager_TD.OnInteractWithNeutralNPC -= OnInteractWithNeutralNPC;
    }
    private void OnInteractWithNeutralNPC()
    {
        TargetProgress++;
    }
}
