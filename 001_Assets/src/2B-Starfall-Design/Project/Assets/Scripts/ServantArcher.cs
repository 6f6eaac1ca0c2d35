/*
 * Applies card buffs to an archer servant's arrow-rain attack. One buff builds a dizzy override
 * whose chance stacks across buffs, and another adds extra delayed spawns. The action found by
 * arrowRainActionId is cast to a spine attack for its pre-spawn event. Each prop then gets the
 * current spawn count and carries the dizzy override until it explodes.
 */
using System.Collections.Generic;
using UnityEngine;

public class ServantArcher : MonoBehaviour
{
    BuffComponent buffComp;
    AIController aiCtrl;
    public int arrowRainActionId = 0;
    AIActionBaseAttack arrowRainAction;
    FBuffOvrdInfo stunBuff;
    int extraSpawnCount = 0;
    public float arrowRainStunInterval = 3f;

    private void Awake()
    {
        buffComp = GetComponent<BuffComponent>();
        aiCtrl = GetComponent<AIController>();
        if (buffComp != null)
        {
            buffComp.OnAddBuff += OnAddBuff;
            buffComp.OnRemoveBuff += OnRemoveBuff;
        }
        arrowRainAction = aiCtrl.GetActionById(arrowRainActionId) as AIActionBaseAttack;
        var spAction = arrowRainAction as AIActionSpineAttack;
        spAction.OnPreSpawnAtkProp += OnPreSpawnAtkProp;
    }

    private void OnDestroy()
    {
        if (buffComp != null)
        {
            buffComp.OnAddBuff -= OnAddBuff;
            buffComp.OnRemoveBuff -= OnRemoveBuff;
        }
        var spAction = arrowRainAction as AIActionSpineAttack;
        spAction.OnPreSpawnAtkProp -= OnPreSpawnAtkProp; 
    }

    void OnAddBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_arrowRainPssbltStun)
        {
            if (stunBuff == null)
            {
                // Created once and kept; value and duration both come from arrowRainStunInterval,
                // and the chance starts at zero.
                stunBuff = new FBuffOvrdInfo() { id = EBuffId.dbf_dizzy, ovrdVal = arrowRainStunInterval, ovrdDuration = arrowRainStunInterval, ovrdPossibility = 0 };
            }
            if (stunBuff.ovrdPossibility == 0)
            {
                stunBuff.ovrdPossibility = buff.val;
                return;
            }
            // Stacks chances as independent rolls: 0.3 then 0.5 gives 0.3 + 0.7 × 0.5 = 0.65.
            stunBuff.ovrdPossibility += (1 - stunBuff.ovrdPossibility) * buff.val;
            return;
        }
        if (buff.id == EBuffId.cardbf_arrowRainExtraSpawn)
        {
            extraSpawnCount += (int)buff.val;
            return;
        }
    }
    void OnRemoveBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_arrowRainPssbltStun)
        {
            // A chance of 1 cannot be divided back out, so the combined chance resets to zero.
            if (buff.val >= 1f)
            {
                stunBuff.ovrdPossibility = 0f;
                return;
            }
            // Reverses the stacking step: (0.65 - 0.5) / (1 - 0.5) = 0.3.
            stunBuff.ovrdPossibility = (stunBuff.ovrdPossibility - buff.val) / (1 - buff.val);
            return;
        }
        if (buff.id == EBuffId.cardbf_arrowRainExtraSpawn)
        {
            extraSpawnCount -= (int)buff.val;
            return;
        }
    }

    void OnPreSpawnAtkProp(AttackProp atkProp)
    {
        atkProp.extraDelaySpawnTimes = extraSpawnCount;
        if (stunBuff != null)
        {
            // Every prop shares this one override object, so buff changes reach props already in
            // flight.
            atkProp.ExtraAtkPropBuffInfoList.Add(stunBuff);
            atkProp.OnExplode += OnAtkPropExplode;
        }
    }

    void OnAtkPropExplode(AttackProp atkProp)
    {
        atkProp.ExtraAtkPropBuffInfoList.Remove(stunBuff);
    }
}
