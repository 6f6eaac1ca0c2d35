/*
 * Applies slingshot card buffs to the servant's AI by changing a multi-target search action and
 * the distance-based possibility requirement with id 1, both looked up once in Awake. Adding a
 * buff raises a setting and removing it lowers the same setting by the same amount, so the two
 * handlers must stay paired.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class ServantSlingshooter: MonoBehaviour
{ 
    private BuffComponent buffComp;
    private AIController aiCtrl;
    AIActionSearchMultiTarget searchMultiTarget;
    AIrequirePossibilityByDist possibilityByDist;
    private int pssbilyByDistRqrId = 1;
    private void Awake()
    {
        buffComp = GetComponent<BuffComponent>();
        if (buffComp != null)
        {
            buffComp.OnAddBuff += OnAddBuff;
            buffComp.OnRemoveBuff += OnRemoveBuff;
        }
        aiCtrl = GetComponent<AIController>();
        searchMultiTarget = aiCtrl.GetActionOfType<AIActionSearchMultiTarget>() as AIActionSearchMultiTarget;
        possibilityByDist = aiCtrl.GetRequirementById(pssbilyByDistRqrId) as AIrequirePossibilityByDist;
    }

    private void OnDestroy()
    {
        if (buffComp != null)
        {
            buffComp.OnAddBuff -= OnAddBuff;
            buffComp.OnRemoveBuff -= OnRemoveBuff;
        }
    }
    void OnAddBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_slingshootMultiTarget)
        {
            // Each multi-target buff adds exactly one target whatever buff.val is, and each
            // removal takes one away.
            searchMultiTarget.targetNum++;
            Debug.Log(searchMultiTarget.targetNum);
        }
        else if (buff.id == EBuffId.cardbf_slingshootIncPossibility)
        {
            // The offset moves by buff.val, so stacked buffs add up and each removal subtracts
            // only its own value.
            possibilityByDist.possibilityOffset += buff.val;
            Debug.Log(possibilityByDist.possibilityOffset);
        }
    }
    void OnRemoveBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_slingshootMultiTarget)
        {
            searchMultiTarget.targetNum--;
        }
        else if (buff.id == EBuffId.cardbf_slingshootIncPossibility)
        {
            possibilityByDist.possibilityOffset -= buff.val;
        }
    }
}
