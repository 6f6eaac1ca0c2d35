/*
 * Adds card-upgrade effects to a unit that attacks and summons decoys. Buff add and remove events
 * from BuffComponent adjust four running totals. The attack and summon actions, looked up in Awake
 * by the inspector ids, use those totals at run time. Each attack prop spawned refunds energy.
 * Each summoned prop gets a death handler that may spawn an explosion and a blinding prop at the
 * dead decoy's position, and may refund energy.
 */
using Sirenix.OdinInspector;
using UnityEngine;

public class Bishop : MonoBehaviour {
    public AttackProp decoyExplode;

    public AttackProp decoyBlind;

    private AIActionSpineAttack atkAction;

    private AIActionSpineSummon specialAtkAction;

    private BuffComponent buffComp;

    private EnergyComponent energyComp;

    public int atkActionId;

    public int summonActionId;

    private AIController ai;

    private FBuffOvrdInfo blindBuffInfo;

    private float energyReturn;

    private float atkEnergyRcvOffset;

    private float explodeDmgMultiplier;

    private FAtkParam explodeAtkPrm;

    private void Awake() {
        energyComp = GetComponent<EnergyComponent>();
        buffComp = GetComponent<BuffComponent>();
        ai = GetComponent<AIController>();

        if (buffComp != null) {
            buffComp.OnAddBuff += OnAddBuff;
            buffComp.OnRemoveBuff += OnRemoveBuff;
        }

        // Both actions must exist under these ids with the cast types, because the results are
        // used without a null check.
        atkAction = ai.GetActionById(atkActionId) as AIActionSpineAttack;
        atkAction.OnSpawnAtkProp += OnSpawnAtkProp;

        specialAtkAction = ai.GetActionById(summonActionId) as AIActionSpineSummon;
        specialAtkAction.OnSummon += OnSummon;

        blindBuffInfo = new FBuffOvrdInfo { id = EBuffId.dbf_blind };

        // One parameter object is reused for every explosion, and its Damage is overwritten before
        // each spawn.
        explodeAtkPrm = new FAtkParam();
    }

    private void OnSummon(Prop prop) {
        if (prop.TryGetComponent(out HPComponent hp)) {
            hp.OnDie += OnSummonSvDie;
        }
    }

    private void OnSummonSvDie(FHitInfo hitInfo) {
        // Without a receiver there is no position to spawn at, so nothing happens and the handler
        // stays attached.
        if (hitInfo == default || !hitInfo.reciever) {
            return;
        }
        if (explodeDmgMultiplier > 0) {
            // Damage scales the modified base attack: a base of 20 with a total multiplier of 0.5
            // gives 20 * 1.5 = 30.
            explodeAtkPrm.Damage = ai.ModedBaseAtk * (1 + explodeDmgMultiplier);
            AttackProp explode =
                GameManager.Instance.Spawn(decoyExplode.gameObject, hitInfo.reciever.position).GetComponent<AttackProp>();
            
            if (hitInfo.sender == null) {
                Debug.Log("NO HIT SENDER");
            }
            else {
                explode.SetupAllProp(transform, explodeAtkPrm, hitInfo.sender);
            }
        }

        // The blind prop reuses the normal attack's parameters and carries the dbf_blind buff with
        // the summed duration.
        if (blindBuffInfo.ovrdDuration > 0) {
            AttackProp blind =
                GameManager.Instance.Spawn(decoyBlind.gameObject, hitInfo.reciever.position).GetComponent<AttackProp>();
            blind.ExtraAtkPropBuffInfoList.Add(blindBuffInfo);
                
            
            if (hitInfo.sender == null) {
                Debug.Log("NO HIT SENDER");
            }
            else {
                blind.SetupAllProp(transform, atkAction.AtkPrm, hitInfo.sender);
            }
        }

        if (energyReturn > 0) {
            energyComp.RecoverEnergy(energyReturn, false);
        }

        // Unsubscribing from the receiver's HPComponent keeps a later death event from running
        // this handler again.
        HPComponent hp = hitInfo.reciever.GetComponent<HPComponent>();
        hp.OnDie -= OnSummonSvDie;
    }

    private void OnSpawnAtkProp(AttackProp atkProp) {
        energyComp.RecoverEnergy(atkEnergyRcvOffset, false);
    }

    /// <summary>
    /// Each matching buff adds its val to a total, and OnRemoveBuff subtracts the same val, so a
    /// total returns to zero once all its buffs are removed. A total at zero or below turns its
    /// effect off.
    /// </summary>
    private void OnAddBuff(FBuff buff, BuffComponent buffComp) {
        if (buff.id == EBuffId.cardbf_bishopDecoyBlind) {
            blindBuffInfo.ovrdDuration += buff.val;;
        }
        else if (buff.id == EBuffId.cardbf_bishopDecoyReturnEnergy) {
            energyReturn += buff.val;
        }
        else if (buff.id == EBuffId.cardbf_atkRcvEnergyOffset) {
            atkEnergyRcvOffset += buff.val;
        }
        else if (buff.id == EBuffId.cardbf_bishopDecoyExplode) {
            explodeDmgMultiplier += buff.val;
        }
    }

    private void OnRemoveBuff(FBuff buff, BuffComponent buffComp) {
        if (buff.id == EBuffId.cardbf_bishopDecoyBlind) {
            blindBuffInfo.ovrdDuration -= buff.val;;
        }
        else if (buff.id == EBuffId.cardbf_bishopDecoyReturnEnergy) {
            energyReturn -= buff.val;
        }
        else if (buff.id == EBuffId.cardbf_atkRcvEnergyOffset) {
            atkEnergyRcvOffset -= buff.val;
        }
        else if (buff.id == EBuffId.cardbf_bishopDecoyExplode) {
            explodeDmgMultiplier -= buff.val;
        }
    }
}
