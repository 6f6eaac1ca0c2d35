/*
 * Adds card-upgrade effects to a laser attack. Buff events raise the attack's force, a burn
 * duration and a barrier-reflect value. Every attack prop spawned receives the burn buff and the
 * reflect buff when their totals are above zero, plus a fixed laser width offset of -0.6.
 */
using UnityEngine;
using HexTech;

public class ColossusTower : MonoBehaviour {

    public int atkActionId;

    private AIActionSpineAttack atkAction;

    private BuffComponent buffComp;

    private AIController aiCtrl;
    
    private FBuffOvrdInfo burnBuff;

    private FBuff reflectBuff;

    private FBuff laserWidthBf;
    
    private void Awake() {
        buffComp = GetComponent<BuffComponent>();

        aiCtrl = GetComponent<AIController>();
        
        if (buffComp != null) {
            buffComp.OnAddBuff += OnAddBuff;
            buffComp.OnRemoveBuff += OnRemoveBuff;
        }

        atkAction = aiCtrl.GetActionById(atkActionId) as AIActionSpineAttack;
        atkAction.OnSpawnAtkProp += OnSpawnAtkProp;

        burnBuff = new FBuffOvrdInfo { id = EBuffId.dbf_burn };
        reflectBuff = BuffManager.GetBuffByInfo(new FBuffOvrdInfo { id = EBuffId.atkprpbf_reflectByBarrier });
        // The reflect value is reset to 0, so the reflect modifier stays off until a colossus
        // reflect buff raises it.
        reflectBuff.val = 0;

        laserWidthBf = new FBuff() { id = EBuffId.atkprpbf_laserWidthOffset, val = -0.6f };
    }

    private void OnSpawnAtkProp(AttackProp atkProp) {
        if (burnBuff.ovrdDuration > 0) {
            atkProp.ExtraAtkPropBuffInfoList.Add(burnBuff);
        }

        if (reflectBuff.val > 0) {
            atkProp.AtkPropModBuffList.Add(reflectBuff);
        }
        
        // The width offset is added to every prop, whatever buffs are active.
        atkProp.AtkPropModBuffList.Add(laserWidthBf);
    }

    private void OnAddBuff(FBuff buff, BuffComponent buffComp) {
        if (buff.id == EBuffId.cardbf_colossusAtkForce) {
            // Force is changed on the action's own parameters, so it affects every later attack
            // directly rather than being attached per spawned prop.
            atkAction.AtkPrm.Force += buff.val;
        } else if (buff.id == EBuffId.cardbf_colossusBarrierReflect) {
            reflectBuff.val += buff.val;
        } else if (buff.id == EBuffId.cardbf_colossusBurn) {
            burnBuff.ovrdDuration += buff.val;
        }
    }

    private void OnRemoveBuff(FBuff buff, BuffComponent buffComp) {
        if (buff.id == EBuffId.cardbf_colossusAtkForce) {
            atkAction.AtkPrm.Force -= buff.val;
        } else if (buff.id == EBuffId.cardbf_colossusBarrierReflect) {
            reflectBuff.val -= buff.val;
        } else if (buff.id == EBuffId.cardbf_colossusBurn) {
            burnBuff.ovrdDuration -= buff.val;
        }
    }
}
