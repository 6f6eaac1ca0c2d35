/*
 * Turns two card buffs into changes on this unit's multi-target attack. One raises the attack's
 * buff possibility, and the other raises how many targets the search action picks. The add and
 * remove handlers apply equal and opposite changes to the actions found by fixed ids in Awake.
 */
using UnityEngine;

public class BlastWizard : MonoBehaviour {
    private BuffComponent buffComp;

    private int spineAtkMultiTgtActionId = 2;

    private int multiSearchActionId = 4;

    private AIController aiCtrl;

    private AIActionSpineAttackMultiTgt spineAtk;

    private AIActionSearchMultiTarget multiSearch;

    private void Awake() {
        buffComp = GetComponent<BuffComponent>();
        buffComp.OnAddBuff += OnAddBuff;
        buffComp.OnRemoveBuff += OnRemoveBuff;

        aiCtrl = GetComponent<AIController>();
        spineAtk = aiCtrl.GetActionById(spineAtkMultiTgtActionId) as AIActionSpineAttackMultiTgt;
        multiSearch = aiCtrl.GetActionById(multiSearchActionId) as AIActionSearchMultiTarget;
    }

    private void OnDestroy() {
        buffComp.OnAddBuff -= OnAddBuff;
        buffComp.OnRemoveBuff -= OnRemoveBuff;
    }

    private void OnAddBuff(FBuff buff, BuffComponent comp) {
        if (buff.id == EBuffId.cardbf_incExplodePossibility) {
            spineAtk.AtkPrm.buffPsblty += buff.val;
        }
        else if (buff.id == EBuffId.cardbf_incTargetNum) {
            // The value is rounded the same way on add and on remove, so 2.4 gives +2 and then -2,
            // and the count returns to where it was.
            multiSearch.targetNum += Mathf.RoundToInt(buff.val);
        }
    }

    private void OnRemoveBuff(FBuff buff, BuffComponent bfComp) {
        if (buff.id == EBuffId.cardbf_incExplodePossibility) {
            spineAtk.AtkPrm.buffPsblty -= buff.val;
        }
        else if (buff.id == EBuffId.cardbf_incTargetNum) {
            multiSearch.targetNum -= Mathf.RoundToInt(buff.val);
        }
    }
}
