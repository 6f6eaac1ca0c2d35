/*
 * Applies sniper card buffs by changing parts of the AI found by fixed ids in Awake: a possibility
 * requirement for fear, an action that adds a fear buff, and two aim animation actions. The add
 * and remove handlers change the same fields in opposite directions. Aim intervals are clamped to
 * the range of 0.1 to 1 second after each change.
 */
using UnityEngine;

public class ServantSniper: MonoBehaviour
{ 
    private BuffComponent buffComp;
    private AIController aiCtrl;
    AIRequirePossibility fearPossibilityRqr;
    AIActionAddBuffImmediately addFearBuffAction;
    AIActionPlayAnim aimAnim1;
    AIActionPlayAnim aimAnim2;
    /// <summary>
    /// These ids must point at objects of the cast types; if the object found is of another type,
    /// the `as` cast leaves the field null.
    /// </summary>
    private int fearPssblyRqrId = 6;
    private int addFearActionId = 3;
    private int aimAnimId1 = 4;
    private int aimAnimId2 = 6;
    

    private void Awake()
    {
        buffComp = GetComponent<BuffComponent>();
        if (buffComp != null)
        {
            buffComp.OnAddBuff += OnAddBuff;
            buffComp.OnRemoveBuff += OnRemoveBuff;
        }
        aiCtrl = GetComponent<AIController>();
        fearPossibilityRqr = aiCtrl.GetRequirementById(fearPssblyRqrId) as AIRequirePossibility;
        addFearBuffAction = aiCtrl.GetActionById(addFearActionId) as AIActionAddBuffImmediately;
        aimAnim1 = aiCtrl.GetActionById(aimAnimId1) as AIActionPlayAnim;
        aimAnim2 = aiCtrl.GetActionById(aimAnimId2) as AIActionPlayAnim;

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
        if (buff.id == EBuffId.cardbf_sniperIncFearPssblt)
        {
            fearPossibilityRqr.possibility += buff.val;
        }
        else if (buff.id == EBuffId.cardbf_sniperIncFearDuration)
        {
            // The fear duration override grows by buff.val for each buff and shrinks by it when
            // that buff is removed.
            addFearBuffAction.ovrdDuration += buff.val;
        }
        else if (buff.id == EBuffId.cardbf_sniperDecAimTime)
        {
            // Both aim phases get shorter by buff.val and are then held at 0.1 seconds or more;
            // for example, 0.5 with a 0.3 buff becomes 0.2.
            aimAnim1.Interval -= buff.val;
            aimAnim2.Interval -= buff.val;
            if (aimAnim1.Interval < 0.1f)
            {
                aimAnim1.Interval = 0.1f;
            }
            if (aimAnim2.Interval < 0.1f)
            {
                aimAnim2.Interval = 0.1f;
            }

        }
    }
    void OnRemoveBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_sniperIncFearPssblt)
        {
            fearPossibilityRqr.possibility -= buff.val;
        }
        else if (buff.id == EBuffId.cardbf_sniperIncFearDuration)
        {
            addFearBuffAction.ovrdDuration -= buff.val;
        }
        else if (buff.id == EBuffId.cardbf_sniperDecAimTime)
        {
            // Removal adds the value back and caps each interval at 1 second, so 0.2 returns to
            // 0.5.
            aimAnim1.Interval += buff.val;
            aimAnim2.Interval += buff.val;
            if (aimAnim1.Interval > 1f)
            {
                aimAnim1.Interval = 1f;
            }
            if (aimAnim2.Interval > 1f)
            {
                aimAnim2.Interval = 1f;
            }
        }
    }
}
