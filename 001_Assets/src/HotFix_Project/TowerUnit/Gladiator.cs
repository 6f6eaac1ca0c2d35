/*
 * Gives a taunting tower a timed special attack that raises its defence and healing. When the
 * special action spawns its prop, the tower flags itself for specialAtkDuration and adds a
 * recovery buff and a resist buff. A delayed callback then clears the flag. While the flag is set,
 * regular props take maxEffectedNum from aiCtrl.resistModify, and a coroutine started in OnEnable
 * re-adds the recovery buff every two seconds, scaled by the scene manager's entry for this
 * tower's HPComponent. Card buffs tune duration, recovery rate and extra resist.
 */
using System.Collections;
using System.Collections.Generic;
using MEC;
using Newtonsoft.Json.Serialization;
using UIDesignSaveData;
using UnityEngine;
using UnityEngine.Events;

public class Gladiator : MonoBehaviour
{
    public int atkActionId = 0;
    public int specialAtkActionId = 0;
    public float hpRecByTauntEnemy = 0;
    public float specialAtkDuration = 0;
    public int extraResistNum = 0;
    public LayerMask tauntEnemyLayer;

    AIActionSpineAttack atkAction;
    AIActionSpineAttack specialAtkAction;
    BuffComponent buffComp;
    EnergyComponent energyComp;
    AIController aiCtrl;

    /// <summary>
    /// Templates kept for the component's life. BuffComponent receives Clone() results, and val and
    /// duration here are updated before cloning.
    /// </summary>
    FBuff hpRcvBuff;
    FBuff resistBuff;

    bool duringSpecialAtk = false;

    CoroutineHandle fightingEnmCheck;

    void Awake()
    {
        energyComp = GetComponent<EnergyComponent>();
        buffComp = GetComponent<BuffComponent>();
        aiCtrl = GetComponent<AIController>();

        if (buffComp != null)
        {
            buffComp.OnAddBuff += OnAddBuff;
            buffComp.OnRemoveBuff += OnRemoveBuff;
        }

        aiCtrl.OnSetNewAction += OnSetNewAction;

        atkAction = aiCtrl.GetActionById(atkActionId) as AIActionSpineAttack;
        atkAction.OnSpawnAtkProp += OnSpawnAtkProp;

        specialAtkAction = aiCtrl.GetActionById(specialAtkActionId) as AIActionSpineAttack;
        specialAtkAction.OnSpawnAtkProp += OnSpawnSpecialAtkProp;

        // A duration of 2 matches the two-second wait in FightingEnemyCheck, which adds a fresh
        // clone each cycle.
        hpRcvBuff = new FBuff
        {
            id = EBuffId.basebf_hpPctgRcvOffset,
            duration = 2,
            val = hpRecByTauntEnemy
        };

        resistBuff = new FBuff
        {
            id = EBuffId.basebf_addResist,
            duration = specialAtkDuration,
            val = extraResistNum
        };
    }

    void OnSpawnSpecialAtkProp(AttackProp atkProp)
    {
        atkProp.GetComponent<AutoDespawn>().DespawnAfterSecond = specialAtkDuration;
        duringSpecialAtk = true;

        buffComp.AddBuff(hpRcvBuff.Clone());
        // specialAtkDuration can change through card buffs after Awake, so the resist template's
        // duration is re-synced before each clone.
        resistBuff.duration = specialAtkDuration;
        buffComp.AddBuff(resistBuff.Clone());
        // Clears the flag after the same span the prop despawns at, which stops the raised target
        // counts and the coroutine's refreshes.
        UpdateEx.DelayRun(specialAtkDuration, () =>
        {
            duringSpecialAtk = false;
        });
    }

    void OnSpawnAtkProp(AttackProp atkProp)
    {
        if (duringSpecialAtk)
        {
            // Saved per prop and restored when that prop explodes, so the raised count applies
            // only to props spawned during the special.
            int orgEffectNum = atkProp.maxEffectedNum;
            atkProp.maxEffectedNum = aiCtrl.resistModify;

            atkProp.OnExplode += (AttackProp a) => { atkProp.maxEffectedNum = orgEffectNum; };
        }
    }

    void OnSetNewAction(AIAction aiAct)
    {

    }

    private void OnEnable()
    {
        if (energyComp)
            energyComp.Energy = energyComp.MaxEnergy;

        fightingEnmCheck = Timing.RunCoroutine(FightingEnemyCheck());
    }

    private void OnDisable()
    {
        Timing.KillCoroutines(fightingEnmCheck);
    }

    IEnumerator<float> FightingEnemyCheck()
    {
        while (true)
        {
            var smtd = GameManager.Instance.SceneManager_TD;
            var thisHp = GetComponent<HPComponent>();
            if (duringSpecialAtk && smtd && thisHp && smtd.reciverList.ContainsKey(thisHp))
            {
                // Recovery scales with the recorded value for this tower and never drops below the
                // base rate. With a value of 3 and hpRecByTauntEnemy 0.05 the buff gets 0.15, and
                // a value of 0 still gives 0.05.
                hpRcvBuff.val = smtd.reciverList[thisHp] * hpRecByTauntEnemy;
                hpRcvBuff.val = Mathf.Max(hpRcvBuff.val, hpRecByTauntEnemy);
                buffComp.AddBuff(hpRcvBuff.Clone());
            }

            yield return Timing.WaitForSeconds(2);
        }
    }

    void OnAddBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_gladiatorAbilityDuration)
        {
            specialAtkDuration += buff.val;            
        }
        else if(buff.id == EBuffId.cardbf_gladiatorHpRcvOffset)
        {
            hpRecByTauntEnemy += buff.val;
        }
        else if (buff.id == EBuffId.cardbf_gladiatorExtraTauntNum)
        {
            extraResistNum += (int)buff.val;
            // Keeps the resist template equal to the summed extra resist count; removal below does
            // the same.
            resistBuff.val = extraResistNum;
        }
    }

    void OnRemoveBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_gladiatorAbilityDuration)
        {
            specialAtkDuration -= buff.val;
        }
        else if (buff.id == EBuffId.cardbf_gladiatorHpRcvOffset)
        {
            hpRecByTauntEnemy -= buff.val;
        }
        else if (buff.id == EBuffId.cardbf_gladiatorExtraTauntNum)
        {
            extraResistNum -= (int)buff.val;
            resistBuff.val = extraResistNum;
        }
    }
}
