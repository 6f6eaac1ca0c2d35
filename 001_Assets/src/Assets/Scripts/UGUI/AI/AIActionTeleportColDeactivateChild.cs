/*
 * Moves everything overlapping the owner's collider on HitLayers to a randomly chosen other
 * teleport spot. Beforehand it hides the children of every teleport spot. The collected spot list
 * is kept between BeginAction and TickAction, and the tick waits on it.
 */
using System.Collections.Generic;
using Framework.Physics;
using UnityEngine;

public class AIActionTeleportColDeactivateChild : AIAction
{
    private List<Transform> list = new();
    public override void BeginAction()
    {
        base.BeginAction();
        // The list is refilled on each begin, holding only placed buildings whose id is
        // pi_teleportSpot and whose transform exists.
        list.Clear();
        foreach (var building in BuildManager.Instance.PlacedBuildingsList)
        {
            if(building.id!=EPropId.pi_teleportSpot) continue;
            if (building.transform)
            {
                list.Add(building.transform);
            }
        }

        foreach (var tel in list)
        {
            for (var i = 0; i < tel.childCount; i++)
            {
                // Children are hidden on every spot, including the owner's own, before the owner
                // is removed from the list.
                tel.GetChild(i).gameObject.SetActive(false);
            }
        }
        
        list.Remove(aiInfo.owner.transform);
        // The destination is drawn only from spots other than the owner. When no destination is
        // picked, nothing is moved.
        var target=list.RandomItem();
        if (!target) return;
        var cols = EasyPhysics.OverlapBoxAll(aiInfo.ownerCollider.bounds.center,aiInfo.ownerCollider.bounds.size, 0, aiInfo.owner.HitLayers);
        foreach (var col in cols)
        {
            if (!col) continue;
            // A collider with a Rigidbody2D is moved through its body position. Any other collider
            // is moved through its transform.
            if (col.GetComponent<Rigidbody2D>())
            {
                col.GetComponent<Rigidbody2D>().position=target.position;
            }
            else if (col.transform)
            {
                col.transform.position = target.position;
            }
        }
        // The overlap results are released back to EasyPhysics after use.
        EasyPhysics.Release(cols);
    }

    public override void TickAction(float tick)
    {
        // The list no longer holds the owner's spot. The tick waits until some other spot has an
        // active child again, and returns early while every child is still hidden.
        foreach (var t in list)
        {
            for (var i = 0; i < t.childCount; i++)
            {
                if (t.GetChild(i).gameObject.activeSelf)
                {
                    return;
                }
            }
        }

        base.TickAction(tick);
    }
}
