/*
 * Adds an attack-speed slow to a unit's normal attacks and tunes its skill action through buffs.
 * Awake builds one slow override, a dbf_slow50 entry lasting 2 seconds with value 1. Before each
 * attack prop spawns, that override is attached only if card buffs have brought its value below 1.
 * Other card buffs raise the skill action's override value and duration.
 */
using MEC;
using Unity.Mathematics;
using UnityEngine;

public class Postman : MonoBehaviour
{
    public int atkActId;
    public int skillActId;
    HPComponent _hpComp;
    BuffComponent _buffComp;
    AIController _aiCtrl;
    AIActionSpineAttack _atkAct;
    FBuffOvrdInfo _slowBuff; //攻速减缓
    AIActionAddBuffImmediately _skillAct;

    private void Awake()
    {
        _hpComp = GetComponent<HPComponent>();
        // The missing-component checks only log; the following lines still use the component.
        if (_hpComp == null)
        {
            Debug.LogError("Cannot find hp comp");
        }
        _aiCtrl = GetComponent<AIController>();
        if (_aiCtrl == null)
        {
            Debug.LogError("Cannot find ai ctrl");
        }
        _atkAct = (AIActionSpineAttack)_aiCtrl.GetActionById(atkActId);
        _atkAct.OnPreSpawnAtkProp += OnPreSpawnAtkProp;
        _skillAct = (AIActionAddBuffImmediately)_aiCtrl.GetActionById(skillActId);
        _buffComp = GetComponent<BuffComponent>();
        if (_buffComp == null)
        {
            Debug.LogError("Cannot find buff comp");
        }
        _buffComp.OnAddBuff += OnAddBuff;
        _buffComp.OnRemoveBuff += OnRemoveBuff;
        _slowBuff = new FBuffOvrdInfo();
        _slowBuff.id = EBuffId.dbf_slow50;
        _slowBuff.ovrdDuration = 2f;
        _slowBuff.ovrdVal = 1f;
    }

    private void OnDestroy()
    {
        _buffComp.OnAddBuff -= OnAddBuff;
        _buffComp.OnRemoveBuff -= OnRemoveBuff;
        _atkAct.OnPreSpawnAtkProp -= OnPreSpawnAtkProp;
    }

    private void OnAddBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_atkSlow)
        {
            // The slow value is multiplicative: an atkSlow buff of 0.8 takes 1 to 0.8, a second
            // one takes it to 0.64. Removal divides by the same value to restore the earlier
            // state.
            _slowBuff.ovrdVal *= buff.val;
        }
        else if (buff.id == EBuffId.cardbf_postmanSkillBuffUp)
        {
            // These edit fields on the shared skill action, so the change applies to every later
            // use of that action until the buff is removed.
            _skillAct.ovrdVal += buff.val;
        }
        else if (buff.id == EBuffId.cardbf_postmanSkillBuffExtend)
        {
            _skillAct.ovrdDuration += buff.val;
        }
    }

    private void OnRemoveBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_atkSlow)
        {
            _slowBuff.ovrdVal /= buff.val;
        }
        else if (buff.id == EBuffId.cardbf_postmanSkillBuffUp)
        {
            _skillAct.ovrdVal -= buff.val;
        }
        else if (buff.id == EBuffId.cardbf_postmanSkillBuffExtend)
        {
            _skillAct.ovrdDuration -= buff.val;
        }
    }

    private void OnPreSpawnAtkProp(AttackProp atkProp)
    {
        // At value 1, with no atkSlow buff, attacks carry no slow at all.
        if(_slowBuff.ovrdVal < 1f)
        {
            atkProp.ExtraAtkPropBuffInfoList.Add(_slowBuff);
        }
    }
}
