/*
 * An installation that takes its maximum HP from BreakableInstallationData each time it is
 * enabled. When its Building is unestablished while a tower-defence scene is running and not over,
 * it drops the configured reward items at its position. Interacting with it ends the interaction
 * at once.
 */
using UnityEngine;
using UnityEngine.Events;

public class BreakableInstallation: Interactable
{
    protected Building thisBuilding;

    public override void OnEnable()
    {
        if (!thisBuilding)
        {
            thisBuilding = GetComponent<Building>();
        }

        var data = (BreakableInstallationData)CraftManager.Instance.InstallationDatasDict[thisBuilding.id];
        
        if (TryGetComponent<HPComponent>(out var hP))
        {
            // HP is refilled to the new maximum on every enable, before base.OnEnable runs.
            hP.MaxHP = data.maxHp;
            hP.HP = data.maxHp;
        }
        
        base.OnEnable();
        var building = GetComponent<Building>();
        building.OnUnestablished+=OnUnestablished;
    }
    public override void OnDisable()
    {
        base.OnDisable();
        var building = GetComponent<Building>();
        building.OnUnestablished-=OnUnestablished;
    }

    void OnUnestablished()
    {
        var data = (BreakableInstallationData)CraftManager.Instance.InstallationDatasDict[thisBuilding.id];

        if (GameManager.Instance.SceneManager_TD && !GameManager.Instance.SceneManager_TD.bGameOver)
        {
            FPropNum fPropNum = data.rewardProps;
            // The last argument is 720 divided by the item count; for example, 4 items give 180.
            ItemManager.Instance.SpawnItem(fPropNum.id, transform.position, Vector3.up, fPropNum.num,
                720 / fPropNum.num);
        }
        
    }

    public override void OnInteract(Transform btn = null)
    {
        base.OnInteract(btn);
        EndInteract();
    }
}
