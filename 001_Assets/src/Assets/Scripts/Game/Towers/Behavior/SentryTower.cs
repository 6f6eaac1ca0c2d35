/*
 * Switches a building between a tower mode and a trap mode when the player interacts with it.
 * BeginInteract picks the direction from the current layer, 13 as set by ToTower or 22 as set by
 * ToTrap, and plays the matching AI action. It then refreshes the land graphs and cell tags for
 * the building's bounds and ends the player's interaction. Disabling returns the building to tower
 * mode and makes it interactable again.
 */
using DG.Tweening;
using Framework;
using Framework.Audio;
using Framework.Physics;
using Framework.Timer;
using Sirenix.Utilities;
using UnityEngine;

public class SentryTower : Interactable
{
    private AIController ai;
    private Building building;
    public AIAction TransformAction;
    public AIAction RestoreAction;

    public override void OnEnable()
    {
        base.OnEnable();
        if (!ai)
        {
            ai = GetComponent<AIController>();
        }
        if (!building)
        {
            building = GetComponent<Building>();
        }
    }

    public override void OnDisable()
    {
        base.OnDisable();
        ToTower();
        canInteract = true;
    }

    public override void BeginInteract()
    {
        // Interaction stays off after use; OnDisable turns it back on.
        canInteract = false;

        if (gameObject.layer == 13)
        {
            ai.SetCurrentAction(TransformAction);
            ToTrap();
        }
        else if (gameObject.layer == 22)
        {
            ai?.SetCurrentAction(RestoreAction);
            ToTower();
        }


        LandManager.Instance.UpdateGraphs(building.GetBound(), false);
        LandManager.Instance.UpdateTGSCellTag(building);

        PlayerController.Instance.Interact(null);
    }

    private void ToTrap()
    {
        GetComponent<UnityEngine.Rendering.SortingGroup>().sortingOrder = -2;
        gameObject.layer = 22;
        // The trap's attack area matches the building's footprint: a oneTwo building uses 1 by 2
        // with a 0.5 offset along y.
        if (building.space == ESpace.oneTwo)
        {
            ai.AtkRange = new Vector3(1, 2);
            ai.AtkRangeBias = new Vector3(0, 0.5f);
        }
        else
        {
            ai.AtkRange = new Vector3(2, 1);
            ai.AtkRangeBias = new Vector3(0.5f, 0);
        }

        // Clears the target and removes layers 19 and 21 from HitLayers; ToTower adds them back.
        ai.SetTarget(null);
        ai.HitLayers &= ~(1 << 19);
        ai.HitLayers &= ~(1 << 21);
    }

    private void ToTower()
    {
        GetComponent<UnityEngine.Rendering.SortingGroup>().sortingOrder = 0;
        gameObject.layer = 13;
        // Tower mode uses a centred 9 by 9 range.
        ai.AtkRange = new Vector3(9, 9);
        ai.AtkRangeBias = Vector3.zero;
        ai.HitLayers |= 1 << 19;
        ai.HitLayers |= 1 << 21;
    }
}
