/*
 * Pays the player the coin amount from this building's installation data when it becomes
 * unestablished, and allows interaction only while permitted and not already interacting.
 */
using UnityEngine;

public class EnemyInteractive : Interactable
{
    protected Building thisBuilding;
    
    public override void OnEnable()
    {
        base.OnEnable();
        if (!thisBuilding)
        {
            thisBuilding = GetComponent<Building>();
        }

        // Subscribed on each enable and removed in OnDisable, so reuse does not stack handlers.
        thisBuilding.OnUnestablished += OnUnestablished;

    }

    public override void OnDisable()
    {
        base.OnDisable();
        thisBuilding.OnUnestablished -= OnUnestablished;
    }

    private void OnUnestablished()
    {
        var data = (EnemyInteractiveData)CraftManager.Instance.InstallationDatasDict[thisBuilding.id];
        PlayerController.Instance.AddCoin(data.coinNum, false);
    }

    public override bool CheckInteractable()
    {
        return canInteract && !bInteracting;
    }
}
