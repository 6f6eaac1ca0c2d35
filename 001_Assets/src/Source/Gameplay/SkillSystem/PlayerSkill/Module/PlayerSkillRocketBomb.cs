/*
 * Treats rocket towers as charges. SkillManager's ready list holds towers that can fire and the
 * fired list holds those in flight. Charge counts and cooldown progress are read from those
 * towers, not from the skill's own timer. Attack prop, parameters and owner come from the first
 * ready tower.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PlayerSkillRocketBomb : PlayerSkillPlaceSkill, IStackableSkill
{
    public override bool AbleToCast()
    {
        return base.AbleToCast() || GetReadyNum() > 0;
    }

    private List<RocketTower> ReadyRocketList => SkillManager.Instance.ReadyRocketTowerList;

    private List<RocketTower> FiredRocketList => SkillManager.Instance.FiredRocketTowerList;

    public int GetMaxReadyNum()
    {
        return ReadyRocketList.Count + FiredRocketList.Count;
    }

    public int GetReadyNum()
    {
        return ReadyRocketList.Count;
    }

    public override Transform GetAtkPropOwner()
    {
        if (ReadyRocketList.Count > 0)
            return ReadyRocketList.First()?.transform;
        return null;
    }

    public override GameObject GetAtkProp(int index)
    {
        if (ReadyRocketList.Count > 0)
            return ReadyRocketList.First()?.GetAtkProp();
        return null;
    }

    public override FAtkParam GetAtkPrm(int index)
    {
        if (ReadyRocketList.Count > 0)
        {
            if (ReadyRocketList.First() == null)
                return new FAtkParam();
            return ReadyRocketList.First().GetAtkPrm();
        }
        return new FAtkParam();
    }

    public override void BeginSkill()
    {
        bActive = true;
        bCooldown = true;

        if (ReadyRocketList.Count <= 0 || ReadyRocketList.First() == null) return;
        //将sbd取出发射
        var sbd = ReadyRocketList.First();
        // CDPctg reads the first fired tower, so progress restarts at 0 when this is the only
        // tower in flight.
        sbd.lastUseTime = sbd.interval; //赋值最大值保证技能可用
        //播放动画：视为过m_attackCount号攻击节点发射，进入出发射进程
        AIActionPlayAnim sbdAction = new AIActionPlayAnim { AnimationName = "atk", bResetAnim = false };
        sbd.GetComponent<AIController>().SetCurrentAction(sbdAction);
        FiredRocketList.Add(sbd);
        ReadyRocketList.RemoveAt(0);

        SkillManager.Instance.OnSkillBegin?.Invoke(this);
    }

    public override float CDPctg()
    {
        float total = 0;
        if (FiredRocketList.Count > 0)
        {
            // Uses the progress of the earliest fired tower: interval 30 with 12 left gives 0.6.
            // With none fired, progress is 1 if any tower is ready, else 0.
            total = 1 - FiredRocketList.First().lastUseTime / FiredRocketList.First().interval;
        }
        else if (ReadyRocketList.Count > 0)
        {
            total = 1;
        }

        return total;
    }

    public override void TickSkill()
    {
        // With no tower in flight the skill is ended; the base countdown is not used here.
        if (FiredRocketList.Count <= 0)
        {
            EndSkill();
        }

        // Cooldown clears only when no tower is in flight, which by CDPctg means at least one is
        // ready.
        if (bCooldown && CDPctg() >= 1 && FiredRocketList.Count <= 0)
        {
            bCooldown = false;
        }

    }
}
