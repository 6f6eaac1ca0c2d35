/*
 * Stackable place skill whose casts are served by golem towers kept in two shared lists on the
 * skill manager. Casting takes the first ready tower, starts its cooldown, plays its summon
 * animation and moves it to the fired list. The skill can cast while any tower is ready, even when
 * the base check refuses. Cooldown progress follows the first fired tower, and the skill leaves
 * cooldown only once no tower is fired.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PlayerSkillSummonGolem : PlayerSkillPlaceSkill, IStackableSkill
{
    public override bool AbleToCast()
    {
        return base.AbleToCast() || GetReadyNum() > 0;
    }

    private List<GolemTower> ReadyGolemList
    {
        get { return SkillManager.Instance.ReadyGolemTowerList; }
    }

    private List<GolemTower> FiredGolemList
    {
        get { return SkillManager.Instance.FiredGolemTowerList; }
    }

    public int GetMaxReadyNum()
    {
        return 0;
    }

    public int GetReadyNum()
    {
        return ReadyGolemList.Count;
    }

    public override int GetSkillEffectNum()
    {
        return 2;
    }

    public override GameObject GetAtkProp(int index)
    {
        if (ReadyGolemList.Count > 0)
        {
            return ReadyGolemList.First()?.GetAtkProp(index);
        }
        else
        {
            return null;
        }
    }

    public override FAtkParam GetAtkPrm(int index)
    {
        return new FAtkParam();
    }

    public override void BeginSkill()
    {
        bActive = true;
        bCooldown = true;

        //initiate cooldown
        ReadyGolemList.First().lastUseTime = ReadyGolemList.First().interval;

        //execute golem's job
        ReadyGolemList.First().GetComponent<AIController>().SetCurrentAction(
           new AIActionPlayAnim
           {
                AnimationName = "summon",
                bResetAnim = false
           }
        );

        FiredGolemList.Add(ReadyGolemList.First());
        ReadyGolemList.RemoveAt(0);

        SkillManager.Instance.OnSkillBegin?.Invoke(this);
    }

    public override float CDPctg()
    {
        float pctg = 0f;
        if (FiredGolemList.Count > 0)
        {
            // lastUseTime is set to interval on cast, which gives 0 at first; with 2 left of an
            // interval of 8 the result is 0.75.
            pctg = 1f - FiredGolemList.First().lastUseTime / FiredGolemList.First().interval;
        }
        else if (ReadyGolemList.Count > 0)
        {
            // With nothing fired, any ready tower counts as fully charged.
            pctg = 1f;
        }

        return pctg;
    }

    public override void TickSkill()
    {
        if (FiredGolemList.Count <= 0)
        {
            EndSkill();
        }

        if (bCooldown && CDPctg() >= 1f && FiredGolemList.Count <= 0)
        {
            bCooldown = false;
        }
    }
}
