/*
 * Changes the owner's target when the action exits, by targetType: itself, the closest target on
 * targetLayer, or none; the none type leaves the target as is.
 */
using UnityEngine;

public class AIActionSetTarget : AIAction
{
    public enum TargetType
    {
        none,
        self,
        other,
        clear
    }

    public bool useAtkRange;
    public TargetType targetType;
    public float range;
    public LayerMask targetLayer;


    public override void ExitAction()
    {
        switch (targetType)
        {
            case TargetType.self:
                aiInfo.owner.SetTarget(aiInfo.owner.hpComp);
                break;
            case TargetType.other:
                // Midpoint of the attack range; ModedAtkRange (2, 6) gives 4.
                var range = useAtkRange ? (aiInfo.owner.ModedAtkRange.x + aiInfo.owner.ModedAtkRange.y) * 0.5f : this.range;
                // Passes true in the slot the heal searches fill from bIncludeFullHealth.
                aiInfo.owner.SetClosestTarget(targetLayer, true, range);
                break;
            case TargetType.clear:
                aiInfo.owner.SetTarget(null);
                break;
        }
        base.ExitAction();
    }
}
