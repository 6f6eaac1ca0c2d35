/*
 * Adds or removes extra shots by editing the AI controller's first action requirement list as the
 * extra-bullet buff comes and goes.
 */
using System.Linq;
using UnityEngine;

public class FlakCannon : MonoBehaviour
{
    BuffComponent buffComp;
    AIController aiCtrl;

    void Awake()
    {
        buffComp = GetComponent<BuffComponent>();
        if (buffComp != null)
        {
            buffComp.OnAddBuff += OnAddBuff;
            buffComp.OnRemoveBuff += OnRemoveBuff;
        }
        aiCtrl = GetComponent<AIController>();
    }
    void OnDestroy()
    {
        if (buffComp != null)
        {
            buffComp.OnAddBuff -= OnAddBuff;
            buffComp.OnRemoveBuff -= OnRemoveBuff;
        }
    }

    void OnAddBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_flakCannonExtraBullet)
        {
            // Each buff repeats the first action at the front, so [A, B] becomes [A, A, B].
            // Removal takes the front entry off again, giving [A, B]. The list must hold at least
            // one action.
            var list = aiCtrl.ActionRequirementList[0].actions.ToList();            
            list.Insert(0, list[0]);
            aiCtrl.ActionRequirementList[0].actions = list.ToArray();
        }
    }

    void OnRemoveBuff(FBuff buff, BuffComponent buffComp)
    {

        if (buff.id == EBuffId.cardbf_flakCannonExtraBullet)
        {
            var list = aiCtrl.ActionRequirementList[0].actions.ToList();
            list.RemoveAt(0);
            aiCtrl.ActionRequirementList[0].actions = list.ToArray();
        }
    }
}
