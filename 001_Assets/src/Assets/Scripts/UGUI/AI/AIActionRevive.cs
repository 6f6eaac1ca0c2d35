/*
 * Plays the revive animation through AIActionPlayAnim and counts each revive in
 * aiInfo.reviveTimes. The buff variant also adds buffId to the owner with its override value and
 * duration.
 */
using Spine.Unity;
using UnityEngine;

public class AIActionRevive : AIActionPlayAnim
{
    public override void BeginAction()
    {
        base.BeginAction();
        aiInfo.reviveTimes++;
    }
}
public class AIActionReviveAddBuff : AIActionRevive
{
    public EBuffId buffId = EBuffId.none;
    public float ovrdVal;
    public float ovrdDuration;

    public override void BeginAction()
    {
        base.BeginAction();
        aiInfo.ownerBuff.AddBuff(buffId, ovrdVal, ovrdDuration);
    }
}
