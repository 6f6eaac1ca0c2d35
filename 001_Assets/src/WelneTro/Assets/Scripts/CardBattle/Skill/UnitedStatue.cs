/*
 * Runs a statue's two spine attacks. Each of their props gets a random sprite from
 * randomAtkPropImg, and skill props also gain damage for each surrounding unit, up to maxStack.
 * Whenever the AI picks the normal attack, a roll against atkShootPssblt can swap in the skill
 * action. Card buffs shift maxStack and the per-unit offset, and they combine skill chances as
 * independent events, which OnRemoveBuff inverts.
 */
using UnityEngine;
using UnityEngine.Events;

public class UnitedStatue : MonoBehaviour
{
    // config
    #region config
    public int maxStack;
    /// <summary>
    /// Fraction of the prop's damage added per counted unit.
    /// </summary>
    public float atkOffsetPerUnit;
    public int atkActId;
    public int skillActId;
    public Sprite[] randomAtkPropImg;
    public string fullIdle;
    #endregion
    // runtime
    #region runtime
    float atkShootPssblt;

    BuffComponent _buffComp;
    AIActionSpineAttack _atkAct;
    AIActionSpineAttack _skillAct;
    AIController aiCtrl;
    SurroundUnitCounter _surroundUnitCounter;
    #endregion
    // properties
    #region properties
    public int friendInRangeUnitCount => _surroundUnitCounter ? Mathf.Min(maxStack, _surroundUnitCounter.unitCount) : 0;
    #endregion

    #region message
    private void Awake()
    {
        _buffComp = GetComponent<BuffComponent>();
        _buffComp.OnAddBuff += OnAddBuff;
        _buffComp.OnRemoveBuff += OnRemoveBuff;

        aiCtrl = GetComponent<AIController>();
        _surroundUnitCounter = GetComponent<SurroundUnitCounter>();

        _atkAct = aiCtrl.GetActionById(atkActId) as AIActionSpineAttack;
        _atkAct.OnSpawnAtkProp += OnSpawnAtkProp;

        _skillAct = aiCtrl.GetActionById(skillActId) as AIActionSpineAttack;
        _skillAct.OnSpawnAtkProp += OnSpawnSkillAtkProp;

        aiCtrl.OnSetNewAction += OnSetNewAction;
    }

    private void OnDestroy()
    {
        _atkAct.OnSpawnAtkProp -= OnSpawnAtkProp;
        _skillAct.OnSpawnAtkProp -= OnSpawnSkillAtkProp;
        _buffComp.OnAddBuff -= OnAddBuff;
        _buffComp.OnRemoveBuff -= OnRemoveBuff;
        aiCtrl.OnSetNewAction -= OnSetNewAction;
    }
    #endregion

    #region define
    private void OnSpawnAtkProp(AttackProp atkProp)
    {
        if (atkProp.TryGetComponent<SpriteRenderer>(out var sr))
        {
            sr.sprite = randomAtkPropImg.RandomItem();
        }
    }

    private void OnSpawnSkillAtkProp(AttackProp atkProp)
    {
        if (atkProp.TryGetComponent<SpriteRenderer>(out var sr))
        {
            sr.sprite = randomAtkPropImg.RandomItem();
        }
        // With 3 units, 0.1 per unit and Damage 50, offset is 15 and Damage becomes 65.
        float offset = friendInRangeUnitCount * atkOffsetPerUnit * atkProp.AtkPrm.Damage;
        atkProp.AtkPrm.Damage += offset;
        // Subtracts the captured offset rather than recomputing it, so unit count or buff changes
        // before the explosion don't skew the restore.
        atkProp.OnExplode += (prop) =>
        {
            prop.AtkPrm.Damage -= offset;
        };
    }

    private void OnAddBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_unitedStatueMaxStackOffset)
        {
            maxStack += (int)buff.val;
        }
        else if (buff.id == EBuffId.cardbf_unitedStatueDmgOffsetPctg)
        {
            atkOffsetPerUnit += buff.val;
        }
        else if (buff.id == EBuffId.cardbf_unitedStatueAtkPssbltUseSkill)
        {
            // Combines chances as p + (1−p)q: 0.2 then 0.5 gives 0.2 + 0.8×0.5 = 0.6. Starting
            // from 0, both branches give the same result.
            if (atkShootPssblt == 0)
            {
                atkShootPssblt = buff.val;
            }
            else
            {
                atkShootPssblt += (1 - atkShootPssblt) * buff.val;
            }
        }
    }

    private void OnRemoveBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_unitedStatueMaxStackOffset)
        {
            maxStack -= (int)buff.val;
        }
        else if (buff.id == EBuffId.cardbf_unitedStatueDmgOffsetPctg)
        {
            atkOffsetPerUnit -= buff.val;
        }
        else if (buff.id == EBuffId.cardbf_unitedStatueAtkPssbltUseSkill)
        {
            // Inverts the combine: (0.6 − 0.5)/(1 − 0.5) = 0.2. A val of 1 or more resets to 0,
            // since the formula would divide by zero or by a negative number.
            if (buff.val >= 1)
            {
                atkShootPssblt = 0;
            }
            else
            {
                atkShootPssblt = (atkShootPssblt - buff.val) / (1 - buff.val);
            }
        }
    }

    private void OnSetNewAction(AIAction aIAction)
    {
        // Swaps in the skill only when the new action is the normal attack, so the swap does not
        // trigger again on the skill action it sets.
        if (aIAction == _atkAct && Random.value < atkShootPssblt && _skillAct != null)
        {
            aiCtrl.SetCurrentAction(_skillAct);
        }
    }
    #endregion
}
