using UnityEngine;
using UnityEngine.Events;
public class InteractWithNeutralNPCTargetTimes : TaskTarget
{
    public override void AddDelegate()
    {
        GameManager.Instance.SceneManager_TD.OnInteractWithNeutralNPC+=OnInteractWithNeutralNPC;
    }
    public override void RemoveDelegate()
    {
        GameManager.Instance.SceneManager_TD.OnInteractWithNeutralNPC -= OnInteractWithNeutralNPC;
    }
    private void OnInteractWithNeutralNPC()
    {
        TargetProgress++;
    }
}
