/*
 * Holds the owner in a defensive pose. On begin it adds four stat buffs (hp recovery, armor, magic
 * defense and mass offsets), each with duration 999, and plays AnimName under the attack body
 * state. On exit it removes those buffs and returns to idle. The buff objects are created on the
 * first run and kept in fields, so later runs re-add the same instances. TickAction forwards to
 * the base only after interval seconds.
 */
using UnityEngine;
using static AIController;
using cfg.battle;

/// <summary>
/// 防御模式
/// </summary>
public class AIActionDefend : AIAction
{
    public string AnimName = "";
    public float interval = 1f;
    public float IncHPRec;
    public float incArmor;
    public float IncMDef;
    public float IncMass;
    /// <summary>
    /// Time.fixedTime at begin, used by TickAction's interval check.
    /// </summary>
    private float beginTime = 0f;
    private FBuff hpRcvBf = null;
    private FBuff incArmorBf = null;
    private FBuff incMDefBf = null;
    private FBuff massOffsetBf = null;

    public override void BeginAction()
    {
        base.BeginAction();
        // The Inc values are read only on this first creation; later changes to those fields do
        // not affect the cached buffs.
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
        if (massOffsetBf == null)
        {
            massOffsetBf = aiInfo.ownerBuff.AddBuff(EBuffId.basebf_massOffset, IncMass, 999, 0, default(FHitInfo));
        }
        else
        {
            aiInfo.ownerBuff.AddBuff(massOffsetBf);
        }
        aiInfo.owner.SetBodyState(EAIBodyState.attack, AnimName);
        beginTime = Time.fixedTime;
    }
    public override void TickAction(float tick)
    {
        // For example, with interval 1 and a begin at fixedTime 5, the base tick starts running
        // after fixedTime 6.
        if (Time.fixedTime - beginTime > interval)
        {
            base.TickAction(tick);
        }
    }
    public override void ExitAction()
    {
        base.ExitAction();
        // Removes exactly the instances added in BeginAction, so they can be re-added next run.
        aiInfo.ownerBuff.RemoveBuff(hpRcvBf);
        aiInfo.ownerBuff.RemoveBuff(incArmorBf);
        aiInfo.ownerBuff.RemoveBuff(incMDefBf);
        aiInfo.ownerBuff.RemoveBuff(massOffsetBf);
        aiInfo.owner.SetBodyState(EAIBodyState.idle, "");
    }
}
