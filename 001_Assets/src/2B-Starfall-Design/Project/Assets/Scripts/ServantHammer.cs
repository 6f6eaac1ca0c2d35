/*
 * Applies card buffs to a hammer servant whose normal and special attacks are spine attacks found
 * by the public ids. A normal attack restores energy and may carry an instant-kill override. When
 * the AI picks the normal attack, a stacked chance can swap it for the special one. Special attack
 * props get extra delayed spawns and fire one ring of four shock waves per stacked count. Each add
 * handler has a matching remove handler that reverses it.
 */
using System.Collections.Generic;
using UnityEngine;

public class ServantHammer : MonoBehaviour
{
    EnergyComponent energyComp;
    BuffComponent buffComp;
    public int atkActionId;
    public int specialAtkActionId;
    public float atkRcvEnergy;
    public AttackProp shockWave;
    public FAtkParam shockWaveParam;
    AIController aiCtrl;
    AIActionSpineAttack atkAction;
    AIActionSpineAttack specialAtkAction;
    /// <summary>
    /// Summed from integer-truncated buff values and copied onto each special prop before it
    /// spawns.
    /// </summary>
    int spAtkDelaySpawnTimes;
    int shockWaveSpawnTimes;
    /// <summary>
    /// Created on the first kill buff and kept afterwards; its ovrdVal holds the stacked chance,
    /// back to 0 once every buff is removed.
    /// </summary>
    FBuffOvrdInfo killBuff;
    float atkheavyHammerPssblt;

    private void Awake()
    {
        energyComp = GetComponent<EnergyComponent>();
        buffComp = GetComponent<BuffComponent>();
        if (buffComp != null)
        {
            buffComp.OnAddBuff += OnAddBuff;
            buffComp.OnRemoveBuff += OnRemoveBuff;
        }
        aiCtrl = GetComponent<AIController>();
        aiCtrl.OnSetNewAction += OnSetNewAction;
        atkAction = (AIActionSpineAttack)aiCtrl.GetActionById(atkActionId);
        atkAction.OnSpawnAtkProp += OnSpawnAtkProp;
        specialAtkAction = (AIActionSpineAttack)aiCtrl.GetActionById(specialAtkActionId);
        specialAtkAction.OnSpawnAtkProp += OnSpawnSpecialAtkProp;
        specialAtkAction.OnPreSpawnAtkProp += OnPreSpawnSpecialAtkProp;
    }

    private void OnDestroy()
    {
        if (buffComp != null)
        {
            buffComp.OnAddBuff -= OnAddBuff;
            buffComp.OnRemoveBuff -= OnRemoveBuff;
        }
        aiCtrl.OnSetNewAction -= OnSetNewAction;
        atkAction.OnSpawnAtkProp -= OnSpawnAtkProp;
        specialAtkAction.OnSpawnAtkProp -= OnSpawnSpecialAtkProp;
        specialAtkAction.OnPreSpawnAtkProp -= OnPreSpawnSpecialAtkProp;
    }

    void OnSpawnAtkProp(AttackProp atkProp)
    {
        // Uses the current atkRcvEnergy, so energy-offset buffs take effect on the next normal
        // attack.
        energyComp.RecoverEnergy(atkRcvEnergy, false);
        if (killBuff != null)
        {
            atkProp.ExtraAtkPropBuffInfoList.Add(killBuff);
            // The shared override is taken off again when this prop explodes.
            atkProp.OnExplode += OnAtkPropExplode;
        }
    }

    void OnPreSpawnSpecialAtkProp(AttackProp atkProp)
    {
        atkProp.extraDelaySpawnTimes = spAtkDelaySpawnTimes;
    }

    void OnSpawnSpecialAtkProp(AttackProp atkProp)
    {
        // spawn shock wave
        for (int i = 0; i < shockWaveSpawnTimes; ++i)
        {
            // Integer spacing between rings around the z axis, measured from this servant's
            // rotation. With 2 rings t is 45, so ring 0 fires at 0, 90, 180 and 270 degrees and
            // ring 1 at 45, 135, 225 and 315. With 0 rings the body never runs, so there is no
            // division by zero.
            int t = 90 / shockWaveSpawnTimes;
            var pos = atkProp.transform.position;
            var rot = Quaternion.Euler(transform.rotation.eulerAngles + Vector3.forward * (t * i));
            var prop = GameManager.Instance.Spawn(shockWave.gameObject, pos).GetComponent<AttackProp>();
            // Direction is the rotated x axis; each following step turns it a further 90 degrees
            // about z.
            prop?.SetupAllProp(transform, shockWaveParam, null, (rot * Vector3.right), null);
            rot *= Quaternion.Euler(Vector3.forward * 90f);
            prop = GameManager.Instance.Spawn(shockWave.gameObject, pos).GetComponent<AttackProp>();
            prop?.SetupAllProp(transform, shockWaveParam, null, (rot * Vector3.right), null);
            rot *= Quaternion.Euler(Vector3.forward * 90f);
            prop = GameManager.Instance.Spawn(shockWave.gameObject, pos).GetComponent<AttackProp>();
            prop?.SetupAllProp(transform, shockWaveParam, null, (rot * Vector3.right), null);
            rot *= Quaternion.Euler(Vector3.forward * 90f);
            prop = GameManager.Instance.Spawn(shockWave.gameObject, pos).GetComponent<AttackProp>();
            prop?.SetupAllProp(transform, shockWaveParam, null, (rot * Vector3.right), null);
        }
    }

    void OnAddBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_hammerEnergyRcvOffset)
        {
            atkRcvEnergy += buff.val;
            return;
        }
        if (buff.id == EBuffId.cardbf_hammerSpecialAtkDelaySpawn)
        {
            spAtkDelaySpawnTimes += (int)buff.val;
            return;
        }
        if (buff.id == EBuffId.cardbf_hammerShockWave)
        {
            shockWaveSpawnTimes += (int)buff.val;
            return;
        }
        if (buff.id == EBuffId.cardbf_hammerPssbltKill)
        {
            if (killBuff == null)
            {
                killBuff = new FBuffOvrdInfo();
                killBuff.id = EBuffId.dbf_instantKill;
                killBuff.ovrdVal = 0;
                killBuff.ovrdDuration = 1f;
            }
            if (killBuff.ovrdVal == 0)
            {
                killBuff.ovrdVal = buff.val;
                return;
            }
            // Stacks as independent chances: 0.2 then 0.5 gives 0.2 + 0.8 × 0.5 = 0.6.
            killBuff.ovrdVal += (1 - killBuff.ovrdVal) * buff.val;
            return;
        }
        if (buff.id == EBuffId.cardbf_hammerDizzyOffset)
        {
            // Edits the special attack's parameters in place, so the longer buff duration applies
            // to every later special prop.
            specialAtkAction.AtkPrm.buffDuration += buff.val;
            return;
        }
        // Only the first sub-buff's value is used; it is the chance that a normal attack becomes
        // the special attack.
        if (buff.id == EBuffId.cardbf_extraHeavyHammer && buff is FMultiBuff multiBuff)
        {
            if (atkheavyHammerPssblt == 0f)
            {
                atkheavyHammerPssblt = multiBuff.subBuffs[0].val;
                return;
            }
            atkheavyHammerPssblt += (1f - atkheavyHammerPssblt) * multiBuff.subBuffs[0].val;
            return;
        }

    }
    void OnRemoveBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_hammerEnergyRcvOffset)
        {
            atkRcvEnergy -= buff.val;
            return;
        }
        if (buff.id == EBuffId.cardbf_hammerSpecialAtkDelaySpawn)
        {
            spAtkDelaySpawnTimes -= (int)buff.val;
            return;
        }
        if (buff.id == EBuffId.cardbf_hammerShockWave)
        {
            shockWaveSpawnTimes -= (int)buff.val;
            return;
        }
        if (buff.id == EBuffId.cardbf_hammerPssbltKill)
        {
            // A value of 1 or more cannot be divided back out, so the chance resets to zero.
            // Otherwise (0.6 - 0.5) / (1 - 0.5) = 0.2 undoes the stack.
            if (buff.val >= 1f)
            {
                killBuff.ovrdVal = 0f;
                return;
            }
            killBuff.ovrdVal = (killBuff.ovrdVal - buff.val) / (1 - buff.val);
            return;
        }
        if (buff.id == EBuffId.cardbf_hammerDizzyOffset)
        {
            specialAtkAction.AtkPrm.buffDuration -= buff.val;
            return;
        }
        if (buff.id == EBuffId.cardbf_extraHeavyHammer && buff is FMultiBuff multiBuff)
        {
            if (multiBuff.subBuffs[0].val >= 1f)
            {
                atkheavyHammerPssblt = 0f;
                return;
            }
            atkheavyHammerPssblt = (atkheavyHammerPssblt - multiBuff.subBuffs[0].val) / (1f - multiBuff.subBuffs[0].val);
            return;
        }
    }

    void OnAtkPropExplode(AttackProp atkProp)
    {
        atkProp.ExtraAtkPropBuffInfoList.Remove(killBuff);
    }

    void OnSetNewAction(AIAction aiAction)
    {
        // Runs when the AI chooses an action; swapping the normal attack for the special one here
        // is how the heavy-hammer chance takes effect.
        if (aiAction == atkAction && Random.value < atkheavyHammerPssblt)
        {
            aiCtrl.SetCurrentAction(specialAtkAction);
        }
    }
}
