/*
 * Controls a believer unit's energy, taunt and counterattacks. Card buffs on it set the energy
 * gained per normal attack, whether the taunt also enrages enemies with attack speed and armor
 * overrides, and a list of counterattack chances. Every taunt also gives the believer 80 armor and
 * 80 magic defence for the attack's buff duration. Enemy hits that are heavy enough, outside a
 * per-attacker cooldown, start a coroutine that rolls each chance and fires a counterattack on
 * each success.
 */
using MEC;
using System.Collections.Generic;
using UnityEngine;
using Framework;

public class Believer : MonoBehaviour
{
    public int tauntActionId;

    public int atkActionId;

    public AttackProp enemyEnrage;

    public AttackProp fightBackAtkProp;

    public float fightBackCd;

    private BuffComponent buffComp;

    private AIController aiCtrl;

    private AIActionBaseAttack atkAction;

    private AIActionBaseAttack tauntAction;

    private EnergyComponent energyComp;

    private float atkRcvEnergy;

    private Dictionary<Transform, float> lastHitTimestamp = new Dictionary<Transform, float>();

    /// <summary>
    /// Holds one chance per fight-back card, each rolled separately in FightBack.
    /// </summary>
    private List<float> fightBackPsblt = new List<float>();

    private bool enrageEnemy;

    /// <summary>
    /// Override values are accumulated from taunt-rage cards and attached to every enrage prop;
    /// their durations come from the taunt's buffDuration at Awake.
    /// </summary>
    private FBuffOvrdInfo enrageAtkSpdOffset;

    private FBuffOvrdInfo enrageArmorOffset;

    private void Awake()
    {
        energyComp = GetComponent<EnergyComponent>();
        buffComp = GetComponent<BuffComponent>();
        aiCtrl = GetComponent<AIController>();
        GetComponent<HPComponent>().OnPreGetDamage += OnPreGetHit;
        if (buffComp != null)
        {
            buffComp.OnAddBuff += OnAddBuff;
            buffComp.OnRemoveBuff += OnRemoveBuff;
        }

        tauntAction = aiCtrl.GetActionById(tauntActionId) as AIActionBaseAttack;
        atkAction = aiCtrl.GetActionById(atkActionId) as AIActionBaseAttack;
        (tauntAction as AIActionSpineAttack).OnSpawnAtkProp += OnSpawnSpecialAtkProp;
        (atkAction as AIActionSpineAttack).OnSpawnAtkProp += OnSpawnAtkProp;

        enrageAtkSpdOffset = new FBuffOvrdInfo()
        {
            id = EBuffId.basebf_atkSpdOffset,
            ovrdDuration = tauntAction.AtkPrm.buffDuration
        };
        enrageArmorOffset = new FBuffOvrdInfo()
        {
            id = EBuffId.basebf_armorOffset,
            ovrdDuration = tauntAction.AtkPrm.buffDuration
        };
    }

    private void OnAddBuff(FBuff buff, BuffComponent buffComp)
    {
        if(buff.id == EBuffId.cardbf_atkRcvEnergyOffset)
        {
            atkRcvEnergy += buff.val;
        }
        else if(buff.id == EBuffId.cardbf_tauntEnmRage && buff is FMultiBuff)
        {
            var multiBuff = buff as FMultiBuff;
            // Sub-buff 0 carries the attack speed value and sub-buff 1 the armor value.
            enrageAtkSpdOffset.ovrdVal += multiBuff.subBuffs[0].val;
            enrageArmorOffset.ovrdVal += multiBuff.subBuffs[1].val;
            enrageEnemy = true;
        }
        else if(buff.id == EBuffId.cardbf_believerPsbltFightBack)
        {
            fightBackPsblt.Add(buff.val);
        }
    }
    private void OnRemoveBuff(FBuff buff, BuffComponent buffComp)
    {
        if(buff.id == EBuffId.cardbf_atkRcvEnergyOffset)
        {
            atkRcvEnergy -= buff.val; 
        }
        else if(buff.id == EBuffId.cardbf_tauntEnmRage && buff is FMultiBuff)
        {
            var multiBuff = buff as FMultiBuff;
            enrageAtkSpdOffset.ovrdVal -= multiBuff.subBuffs[0].val;
            enrageArmorOffset.ovrdVal -= multiBuff.subBuffs[1].val;
            // Enraging stays on while either override total is still positive.
            enrageEnemy = enrageAtkSpdOffset.ovrdVal > 0 || enrageArmorOffset.ovrdVal > 0;
        }
        else if (buff.id == EBuffId.cardbf_believerPsbltFightBack)
        {
            // Removes only one matching entry, so two cards with the same chance leave one behind.
            fightBackPsblt.Remove(buff.val);
        }
    }

    private void OnSpawnAtkProp(AttackProp atkProp)
    {
        // No energy is given while the card offsets total zero or less.
        if (atkRcvEnergy > 0)
        {
            energyComp.RecoverEnergy(atkRcvEnergy, false);
        }
    }
    private void OnSpawnSpecialAtkProp(AttackProp atkProp)
    {
        if(enrageEnemy)
        {
            // Spawned at the taunt prop's position and aimed at the AI's current target.
            var enrage = GameManager.Instance.Spawn(enemyEnrage.gameObject, atkProp.transform.position).GetComponent<AttackProp>();
            enrage.AtkPropBuffInfoList.Add(new FMultiBuffOvrdInfo()
            {
                id = EBuffId.dbf_tauntEnrage,
                ovrdDuration = tauntAction.AtkPrm.buffDuration
            });
            enrage.ExtraAtkPropBuffInfoList.Add(enrageAtkSpdOffset);
            enrage.ExtraAtkPropBuffInfoList.Add(enrageArmorOffset);
            enrage.SetupAllProp(transform, tauntAction.AtkPrm, aiCtrl.aiInfo.target.transform);
        }

        // Taunting always grants +80 armor and +80 magic defence for the taunt's buff duration,
        // whether or not enemies are enraged.
        var FIntWrapArmorOffset = new FBuffOvrdInfo();
        FIntWrapArmorOffset.id = EBuffId.basebf_armorOffset;
        FIntWrapArmorOffset.ovrdVal = 80;
        FIntWrapArmorOffset.ovrdDuration = atkProp.OwnerAtkPrm.buffDuration;
        buffComp.AddBuff(FIntWrapArmorOffset);

        var FIntWrapMDefOffset = new FBuffOvrdInfo();
        FIntWrapMDefOffset.id = EBuffId.basebf_mDefOffset;
        FIntWrapMDefOffset.ovrdVal = 80;
        FIntWrapMDefOffset.ovrdDuration = atkProp.OwnerAtkPrm.buffDuration;
        buffComp.AddBuff(FIntWrapMDefOffset);
    }

    private void OnPreGetHit(FHitInfo hitInfo)
    {
        if(fightBackPsblt.Count == 0)
        {
            return;
        }
        // Hits where both physical and magic damage are under 0.7 never trigger a counterattack.
        if(hitInfo.atkParam.Damage < 0.7f && hitInfo.atkParam.MDamage < 0.7f)
        {
            return;
        }
        if (!PropManager.IsEnemy(hitInfo.sender.GetComponent<Prop>().id))
        {
            return;
        }

        // Each attacker has its own cooldown, and its timestamp is refreshed on every qualifying
        // hit. With a 3 s cooldown, hits at 0, 2, 4 and 8 s trigger only at 0 and 8.
        if(!lastHitTimestamp.ContainsKey(hitInfo.sender) || Time.time - lastHitTimestamp[hitInfo.sender] > fightBackCd)
        {
            Timing.RunCoroutine(FightBack(hitInfo.sender));
        }
        lastHitTimestamp[hitInfo.sender] = Time.time;
    }

    private IEnumerator<float> FightBack(Transform tgt)
    {
        var fightBackDelay = 0.25f;
        for(int i = 0; i < fightBackPsblt.Count; i++)
        {
            var percntSum = fightBackPsblt[i];
            // Each chance rolls independently, so with [0.3, 0.5] none, one or two counterattacks
            // can fire.
            if (Random.value < percntSum)
            {
                var unit = GameManager.Instance.Spawn(fightBackAtkProp.gameObject, aiCtrl.aiInfo.firePoint.position).GetComponent<AttackProp>();
                // Counterattacks reuse the normal attack's parameters.
                var atkPrm = atkAction.AtkPrm;
                unit.SetupAllProp(transform, atkPrm, tgt);

                // The 0.25 s wait follows only a successful roll, spacing out consecutive
                // counterattacks.
                yield return Timing.WaitForSeconds(fightBackDelay);
            }
        }
    }
}
