/*
 * Spawns a defensive muzzle prop at the home base when the skill begins and strengthens it through
 * its AI controller. It adds the configured buffs, long-lasting attack and range offset buffs, and
 * a larger target count on each multi-target search action. Nothing spawned here is tracked, so
 * EndSkill only runs the base logic.
 */
using System.Collections.Generic;
using UniRx;
using UnityEngine;

public class PlayerSkillHomebaseGuard : PlayerSkill
{
    public int guardAtkRangeOffset;
    public int guardNum = 1;
    public int guardMaxTgtNumOffset;
    public float guardAtkDmgOffset;

    public List<FBuffOvrdInfo> SkillBuffs= new List<FBuffOvrdInfo>();

    public override void BeginSkill()
    {
        var obj = GameManager.Instance.Spawn(PropManager.GetPropGO(EPropId.nsv_defencemuzzle), HomeBaseController.Instance.transform.position);

        AIController aicontroller = obj.GetComponent<AIController>();

        foreach (FBuffOvrdInfo buffInfo in SkillBuffs)
        {
            aicontroller.aiInfo.ownerBuff.AddBuff(buffInfo.id, buffInfo.ovrdVal, buffInfo.ovrdDuration, buffInfo.ovrdPossibility);
        }

        aicontroller.aiInfo.ownerBuff.AddBuff(EBuffId.basebf_atkOffset, guardAtkDmgOffset, 999f);
        aicontroller.aiInfo.ownerBuff.AddBuff(EBuffId.basebf_atkRangeOffset, guardAtkRangeOffset, 999f);

        foreach (var action in aicontroller.ActionRequirementList)
        {
            foreach (var actionElement in action.actions)
            {
                // Only multi-target search actions are changed; for example, a targetNum of 3 with
                // an offset of 2 becomes 5.
                if (actionElement is AIActionSearchMultiTarget)
                {
                    (actionElement as AIActionSearchMultiTarget).targetNum += guardMaxTgtNumOffset;
                }
            }
        }

        base.BeginSkill();
    }

    public override void EndSkill()
    {
        base.EndSkill();
    }
}
