/*
 * Drains the owner's energy while the attack runs and stops the attack when energy runs out or the
 * target leaves attack range. On exit it can set the energy to zero.
 */
using UnityEngine;
using UnityEngine.AI;
using Spine;
using Event = Spine.Event;

public class AIActionSpineEnergyAttack:AIActionSpineAttack
{
    public float costEnergy = 0f;
    /// <summary>
    /// Reset to zero on each BeginAction.
    /// </summary>
    protected float costEnergyOffset = default;
    protected EnergyComponent engyComp;

    public bool bExitClearEnergy = false;

    public override void BeginAction()
    {
        costEnergyOffset = 0f;
        if (!engyComp)engyComp = aiInfo.owner.GetComponent<EnergyComponent>();
        base.BeginAction();
    }

    public override void TickAction(float tick)
    {
        // The drain is per second scaled by tick, e.g. costEnergy 10 with no offset over a 0.5
        // tick removes 5.
        engyComp.ModEnergy((costEnergyOffset - costEnergy )* tick);
        // Ends the action when energy reaches zero or no target is within attack range.
        if (engyComp.Energy <= 0||!CheckRangeEnemyOwn()) isDone = true;

        base.TickAction(tick);
    }

    public override void ExitAction()
    {
        base.ExitAction();

        // Applied after the base exit so the energy stays empty once the action ends.
        if (bExitClearEnergy) engyComp.Energy = 0;
    }


    /// <summary>
    /// Returns false without a target; the target's size comes from its Collider2D bounds, or zero
    /// if it has none.
    /// </summary>
    bool CheckRangeEnemyOwn()
    { 
        bool bInRange = false;
        if (aiInfo != null && aiInfo.target != null)
        { 
            bInRange = aiInfo.owner.InsideAtkRange(
            aiInfo.targetCenter,
            aiInfo.target.TryGetComponent<Collider2D>(out var tgtCol)
                                                        ? tgtCol.bounds.size : Vector3.zero);
        }
        return bInRange;
    }
}
