/*
 * Lengthens or shortens the attack loop by each cardbf_bladeStromIntervalOffset buff on the owner.
 * Their values are added to the loop offset before the action starts and subtracted again on exit.
 */
using UnityEngine;

public class AIActionSpineAttackLoopModByBuff : AIActionSpineAttackLoop
{
    public override void BeginAction()
    {
        // Each matching buff instance adds its value; two buffs of 0.3 extend the loop by 0.6
        // seconds.
        if (aiInfo.ownerBuff != null)
        {
            foreach (var bf in aiInfo.ownerBuff.InBuff)
            {
                if (bf.id == EBuffId.cardbf_bladeStromIntervalOffset)
                {
                    loopIntervalOffset += bf.val;
                }
            }
        }

        // The offset must be set before base.BeginAction starts the timer.
        base.BeginAction();
    }

    public override void ExitAction()
    {
        // The same buffs are subtracted on exit; the offset only returns to its earlier value if
        // the owner's matching buffs have not changed during the action.
        if (aiInfo.ownerBuff != null)
        { 
            foreach (var bf in aiInfo.ownerBuff.InBuff)
            {
                if (bf.id == EBuffId.cardbf_bladeStromIntervalOffset)
                {
                    loopIntervalOffset -= bf.val;
                }
            }

        }

        base.ExitAction();
    }
}
