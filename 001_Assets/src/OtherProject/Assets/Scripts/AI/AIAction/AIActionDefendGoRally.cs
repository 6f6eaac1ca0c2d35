/*
 * Moves toward the rally point as the base action does, while carrying five defensive buffs: hp
 * recovery, armor, magic defense, move speed and mass. It finishes after interval seconds. As in
 * the plain defend action, each buff is created once and the cached instance is re-added on later
 * runs. Unlike that action, the base tick runs on every tick and this class only adds the timeout.
 * Exit removes all five buffs and sets the body state to idle.
 */
using UnityEngine;
using static AIController;
using cfg.battle;
using Framework.Physics;

/// <summary>
/// 防御模式并前往集结点
/// </summary>
public class AIActionDefendGoRally : AIActionGoRally
{
    public float interval = 1f;
    public float MoveForceMod = 1f;
    public float IncHPRec;
    public float incArmor;
    public float IncMDef;
    public float IncMass;
    private float beginTime = 0f;
    private FBuff hpRcvBf = null;
    private FBuff incArmorBf = null;
    private FBuff incMDefBf = null;
    private FBuff movModBf = null;
    private FBuff massOffset = null;

    public override void BeginAction()
    {
        base.BeginAction();
        // Forces idle after the base begin; this action plays no dedicated animation.
        aiInfo.owner.SetBodyState(EAIBodyState.idle, "");
        if (hpRcvBf == null)
        {
            hpRcvBf = aiInfo.ownerBuff.AddBuff(EBuffId.basebf_hpRcvOffset, IncHPRec, 999, 0, default(FHitInfo));
        }
        else
        {
            aiInfo.ownerBuff.AddBuff(hpRcvBf);
        }
        if (incArmorBf == null)
        {
            incArmorBf = aiInfo.ownerBuff.AddBuff(EBuffId.basebf_armorOffset, incArmor, 999, 0, default(FHitInfo));
        }
        else
        {
            aiInfo.ownerBuff.AddBuff(incArmorBf);
        }
        if (incMDefBf == null)
        {
            incMDefBf = aiInfo.ownerBuff.AddBuff(EBuffId.basebf_mDefOffset, IncMDef, 999, 0, default(FHitInfo));
        }
        else
        {
            aiInfo.ownerBuff.AddBuff(incMDefBf);
        }
        if (movModBf == null)
        {
            // MoveForceMod feeds the move speed buff; its default of 1 is the value used when it
            // is left unset.
            movModBf = aiInfo.ownerBuff.AddBuff(EBuffId.basebf_moveSpdMod, MoveForceMod, 999, 0, default(FHitInfo));
        }
        else
        {
            aiInfo.ownerBuff.AddBuff(movModBf);
        }
        if (massOffset == null)
        {
            massOffset = aiInfo.ownerBuff.AddBuff(EBuffId.basebf_massOffset, IncMass, 999, 0, default(FHitInfo));
        }
        else
        {
            aiInfo.ownerBuff.AddBuff(massOffset);
        }
        beginTime = Time.fixedTime;
    }
    public override void TickAction(float tick)
    {
        // The base movement runs every tick, and the action ends on time even if the rally point
        // is not reached. For example, begin at 10 with interval 1 finishes on the first tick
        // after 11.
        base.TickAction(tick);
        if (Time.fixedTime - beginTime > interval)
        {
            isDone = true;
        }
    }
    public override void ExitAction()
    {
        base.ExitAction();
        aiInfo.owner.SetBodyState(EAIBodyState.idle, "");
        // Removal follows the base exit, so the buffs last through the base's own cleanup.
        aiInfo.ownerBuff.RemoveBuff(hpRcvBf);
        aiInfo.ownerBuff.RemoveBuff(incArmorBf);
        aiInfo.ownerBuff.RemoveBuff(incMDefBf);
        aiInfo.ownerBuff.RemoveBuff(movModBf);
        aiInfo.ownerBuff.RemoveBuff(massOffset);
    }
}
