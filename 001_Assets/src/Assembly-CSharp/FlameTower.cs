/*
 * Runs a tower that switches between a normal attack and a skill attack, with buffs tuning both
 * and controlling energy regeneration. Awake connects it to the energy, buff and AI components.
 * OnAddBuff and OnRemoveBuff keep running totals for the slow override, extra bullets, force, hold
 * time and skill chance. OnSpawnAtkProp attaches these totals to skill projectiles, or they are
 * written straight onto the skill action. While the skill action runs, the automatic energy
 * recovery is taken out of the energy component and put back on exit. Each time the normal attack
 * is chosen, a random roll may replace it with the skill action.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class FlameTower: MonoBehaviour
{
    public int atkActionId;
    public int normalAtkActionId;

    public float enemyDieRcvEnergy;
    /// <summary>
    /// Amount added to the energy component's recovery offset whenever the skill action is not
    /// running; buff changes update this total and, outside the skill, the live offset by the same
    /// delta.
    /// </summary>
    public float energyAutoRcv;

    private EnergyComponent energyComp;

    private BuffComponent buffComp;

    AIController aiCtrl;
    AIActionSpineAttack atkAction, normalAtkAction;

    private SurroundUnitDieCounter unitDieCounter;

    /// <summary>
    /// Shared extra-bullet modifier attached to every skill projectile; it is created on the first
    /// enlarge-arc buff and its val counts the stacked buffs.
    /// </summary>
    FBuff atkNumBf;
    float dieEnemyRcvEnergyByHpMultiplier;

    /// <summary>
    /// Chance, from 0 to 1, that picking the normal attack is turned into the skill attack; stacked
    /// buffs combine like independent rolls.
    /// </summary>
    float atkUseSkillPssblt;

    bool inAtkAction;

    /// <summary>
    /// Slow override handed to each skill projectile; it stays null until the first slow card buff
    /// arrives.
    /// </summary>
    FBuffOvrdInfo slowBf;

    void Awake()
    {
        energyComp = GetComponent<EnergyComponent>();
        // Recovery starts switched on because the tower is not in the skill action yet;
        // OnSetNewAction subtracts it and OnExitAction adds it back.
        energyComp.energyRcvOffset += energyAutoRcv;

        buffComp = GetComponent<BuffComponent>();
        if (buffComp != null)
        {
            buffComp.OnAddBuff += OnAddBuff;
            buffComp.OnRemoveBuff += OnRemoveBuff;
        }

        aiCtrl = GetComponent<AIController>();
        aiCtrl.OnSetNewAction += OnSetNewAction;
        aiCtrl.OnExitAction += OnExitAction;

        atkAction = (AIActionSpineAttack)aiCtrl.GetActionById(atkActionId);
        normalAtkAction = (AIActionSpineAttack)aiCtrl.GetActionById(normalAtkActionId);

        atkAction.OnSpawnAtkProp += OnSpawnAtkProp;

        unitDieCounter = GetComponent<SurroundUnitDieCounter>();
    }

    void OnDestroy()
    {
        if (buffComp != null)
        {
            buffComp.OnAddBuff -= OnAddBuff;
            buffComp.OnRemoveBuff -= OnRemoveBuff;
        }

        atkAction.OnSpawnAtkProp -= OnSpawnAtkProp;
        aiCtrl.OnSetNewAction -= OnSetNewAction;
    }

    /// <summary>
    /// Only projectiles of the skill action reach this handler; each one gets the current slow and
    /// extra-bullet buffs, if those exist.
    /// </summary>
    void OnSpawnAtkProp(AttackProp atkProp)
    {
        if (slowBf != null)
        {
            atkProp.ExtraAtkPropBuffInfoList.Add(slowBf);
        }

        if (atkNumBf != null)
        {
            atkProp.AtkPropModBuffList.Add(atkNumBf);
        }

        // When the projectile explodes, its handler takes the slow entry off the projectile's list
        // again.
        atkProp.OnExplode += OnAtkPropExplode;
    }

    void OnAtkPropExplode(AttackProp atkProp)
    {
        if (slowBf != null)
        {
            atkProp.ExtraAtkPropBuffInfoList.Remove(slowBf);
        }
    }

    /// <summary>
    /// Energy per nearby death is the flat enemyDieRcvEnergy plus the dead unit's max HP times the
    /// multiplier: flat 5, max HP 200 and multiplier 0.05 give 15. A default hit info, or a
    /// receiver without an HPComponent, yields only the flat amount.
    /// </summary>
    void OnSurroundingUnitDie(FHitInfo hitInfo)
    {
        float p = 0;
        if (hitInfo != default(FHitInfo))
        {
            HPComponent hp;
            if (hitInfo.reciever.TryGetComponent<HPComponent>(out hp))
            {
                p = hp.MaxHP * dieEnemyRcvEnergyByHpMultiplier;
            }
        }

        energyComp.RecoverEnergy(enemyDieRcvEnergy + p);
    }

    void OnExitAction(AIAction aIAction)
    {
        if (aIAction == atkAction)
        {
            energyComp.energyRcvOffset += energyAutoRcv;
            inAtkAction = false;
        }
    }

    void OnSetNewAction(AIAction aIAction)
    {
        // Entering the skill withdraws automatic recovery, and inAtkAction records this so buff
        // changes made during the skill leave the live offset alone.
        if (aIAction == atkAction)
        {
            energyComp.energyRcvOffset -= energyAutoRcv;
            inAtkAction = true;
        }
        else if (aIAction == normalAtkAction)
        {
            // Random.value falls in [0,1], so a chance of 0 never switches to the skill and a
            // chance of 1 effectively always does.
            if (UnityEngine.Random.value < atkUseSkillPssblt)
            {
                aiCtrl.SetCurrentAction(atkAction);
                // After the skill action is forced, a delayed call clears the current action.
                UpdateEx.DelayRun(1, () =>
                {
                    aiCtrl.SetCurrentAction(null);
                });
            }
        }
    }

    void OnAddBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_flameTowerSlow)
        {
            if (this.slowBf == null)
            {
                // The override starts at 1 and is multiplied by each stacked buff's val, while
                // removal divides it back out: buffs of 0.8 and 0.5 give 0.4, and removing the 0.5
                // returns it to 0.8.
                this.slowBf = new FBuffOvrdInfo { id = EBuffId.dbf_slow50, ovrdDuration = 1.5f, ovrdVal = 1 };
            }

            this.slowBf.ovrdVal *= buff.val;
        }
        else if (buff.id == EBuffId.cardbf_flameTowerEnlargeArc)
        {
            if (this.atkNumBf == null)
            {
                this.atkNumBf = new FBuff { id = EBuffId.basebf_modAtkPropExtraBullet, val = 0};
            }

            this.atkNumBf.val++;
        }
        else if (buff.id == EBuffId.cardbf_flameTowerEnemyDieRcvEnergyByMaxHp)
        {
            this.dieEnemyRcvEnergyByHpMultiplier += buff.val;
        }
        else if (buff.id == EBuffId.cardbf_flameTowerForce)
        {
            this.atkAction.AtkPrm.Force += buff.val;
        }
        else if (buff.id == EBuffId.cardbf_autoEnergyRcvOffset)
        {
            this.energyAutoRcv += buff.val;
            // During the skill the live offset lacks energyAutoRcv entirely, and OnExitAction
            // re-adds the updated total, so it is left untouched here.
            if (!inAtkAction)
            {
                energyComp.energyRcvOffset += buff.val;
            }
        }
        else if (buff.id == EBuffId.cardbf_flameTowerSkillTimeOffset)
        {
            this.atkAction.HoldTime += buff.val;
        }
        else if (buff.id == EBuffId.cardbf_flameTowerAtkPssbltUseSkill)
        {
            if (buff is FMultiBuff multiBf)
            {
                if (this.atkUseSkillPssblt == 0)
                {
                    this.atkUseSkillPssblt = multiBf.subBuffs[0].val;
                }
                else
                {
                    // Combines the chances as independent rolls: 0.3 plus a 0.5 buff gives 0.3 +
                    // 0.7 × 0.5 = 0.65.
                    this.atkUseSkillPssblt += (1 - this.atkUseSkillPssblt) * multiBf.subBuffs[0].val;
                }
            }
        }
    }

    void OnRemoveBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_flameTowerSlow)
        {
            this.slowBf.ovrdVal /= buff.val;
        }
        else if (buff.id == EBuffId.cardbf_flameTowerEnlargeArc)
        {
            this.atkNumBf.val--;
        }
        else if (buff.id == EBuffId.cardbf_flameTowerEnemyDieRcvEnergyByMaxHp)
        {
            this.dieEnemyRcvEnergyByHpMultiplier -= buff.val;
        }
        else if (buff.id == EBuffId.cardbf_flameTowerForce)
        {
            this.atkAction.AtkPrm.Force -= buff.val;
        }
        else if (buff.id == EBuffId.cardbf_autoEnergyRcvOffset)
        {
            this.energyAutoRcv -= buff.val;
            if (!inAtkAction)
            {
                energyComp.energyRcvOffset -= buff.val;
            }
        }
        else if (buff.id == EBuffId.cardbf_flameTowerSkillTimeOffset)
        {
            this.atkAction.HoldTime -= buff.val;
        }
        else if (buff.id == EBuffId.cardbf_flameTowerAtkPssbltUseSkill)
        {
            if (buff is FMultiBuff multiBf)
            {
                // A sub-buff value of 1 or more cannot be inverted because the divisor would be
                // zero or negative, so the chance resets to 0.
                if (multiBf.subBuffs[0].val >= 1)
                {
                    this.atkUseSkillPssblt = 0;
                }
                else
                {
                    // Inverts the combination rule: (0.65 − 0.5) / (1 − 0.5) = 0.3, which restores
                    // the chance that existed before the buff.
                    this.atkUseSkillPssblt = (this.atkUseSkillPssblt - multiBf.subBuffs[0].val) / (1 - multiBf.subBuffs[0].val);
                }
            }
        }
    }
}
