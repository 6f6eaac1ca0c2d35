/*
 * Rescales the owner's first buff whose id is buffId. The buff is removed before the change and
 * added again after it. When no such buff exists, only the base action runs.
 */
using System.Linq;
using UnityEngine;

public class AIActionModExsistBuff : AIAction
{
    public EBuffId buffId;
    public float valMultiplier = 1f;
    public float valOffset;

    public override void BeginAction()
    {
        FBuff buff = aiInfo.ownerBuff.InBuff.FirstOrDefault(b => b.id == buffId);
        if (buff != null)
        {
            aiInfo.ownerBuff.RemoveBuff(buff);
            // The value is multiplied first, then offset: a val of 10 with multiplier 1.5 and
            // offset 2 becomes 17.
            buff.val *= valMultiplier;
            buff.val += valOffset;
            aiInfo.ownerBuff.AddBuff(buff);
        }

        base.BeginAction();
    }
}
