/*
 * Lets card buffs add debuffs and bounces to a mailbox's normal and skill attack props. Awake
 * finds both attack actions by their configured ids and builds one slow for each attack, a burn
 * for the skill and a stun for the normal attack. Each of these override infos starts neutral:
 * slow value 1, chance 0. The buff handlers scale the slow values, combine chances as independent
 * odds, and collect bounce chances in a list. Just before each prop spawns, the pre-spawn handlers
 * attach only the overrides that currently do something and roll the bounce count.
 */
using System.Collections.Generic;
using Framework;
using Framework.AStar;
using Spine.Unity;
using DG.Tweening;
using UnityEngine;
using Sirenix.OdinInspector;
using cfg;

public class MailBox : MonoBehaviour
{
    /// <summary>
    /// Ids passed to GetActionById; both must resolve to spine attack actions, since Awake
    /// subscribes to them without a null check.
    /// </summary>
    public int atkActId, skillAtkActId;

    /// <summary>
    /// Read only in Awake, where it fills both the stun's value and its duration; changing it later
    /// does not reach _stunBuff.
    /// </summary>
    public float stunInterval;

    private BuffComponent _buffComp;
    
    private AIActionSpineAttack _atkAct, _skillAtkAct;

    /// <summary>
    /// Built once and reused: the same instances are added to every prop, so a later card change
    /// also alters what they carry.
    /// </summary>
    private FBuffOvrdInfo _slowBuff, _skillSlowBuff, _skillBurnBuff, _stunBuff;

    private FBuff bounceBuff;
    /// <summary>
    /// One entry per active bounce card, each an independent chance of one extra bounce; equal
    /// values may appear more than once.
    /// </summary>
    private List<float> bouncePsblt;
    
    private AIController aiCtrl;
    private void Awake()
    {
        _buffComp = GetComponent<BuffComponent>();
        _buffComp.OnAddBuff += OnAddBuff;
        _buffComp.OnRemoveBuff += OnRemoveBuff;

        aiCtrl = GetComponent<AIController>();
        _atkAct = aiCtrl.GetActionById(atkActId) as AIActionSpineAttack;
        _skillAtkAct = aiCtrl.GetActionById(skillAtkActId) as AIActionSpineAttack;
        _atkAct.OnPreSpawnAtkProp += OnPreSpawnAtkProp;
        _skillAtkAct.OnPreSpawnAtkProp += OnSkillPreSpawnAtkProp;

        bounceBuff = new FBuff();
        bounceBuff.id = EBuffId.basebf_modAtkPropBounceNumOffset;
        bouncePsblt = new List<float>();

        _slowBuff = new FBuffOvrdInfo();
        _slowBuff.id = EBuffId.dbf_slow50;
        _slowBuff.ovrdDuration = 2;
        // A value of 1 counts as no slow: OnPreSpawnAtkProp attaches it only once a card has
        // multiplied it below 1.
        _slowBuff.ovrdVal = 1;

        _skillSlowBuff = new FBuffOvrdInfo();
        _skillSlowBuff.id = EBuffId.dbf_slow50;
        _skillSlowBuff.ovrdDuration = 2;
        _skillSlowBuff.ovrdVal = 1;

        _skillBurnBuff = new FBuffOvrdInfo();
        _skillBurnBuff.id = EBuffId.dbf_burn;
        _skillBurnBuff.ovrdDuration = 2;
        _skillBurnBuff.ovrdVal = 1;
        
        _stunBuff = new FBuffOvrdInfo();
        _stunBuff.id = EBuffId.dbf_dizzy;
        _stunBuff.ovrdVal = stunInterval; _stunBuff.ovrdDuration = stunInterval;
        // Chance 0 keeps the stun off until a cardbf_atkStun buff raises it.
        _stunBuff.ovrdPossibility = 0;
    }
    private void OnDestroy()
    {
        _buffComp.OnAddBuff -= OnAddBuff;
        _buffComp.OnRemoveBuff -= OnRemoveBuff;
        _atkAct.OnPreSpawnAtkProp -= OnPreSpawnAtkProp;
        _skillAtkAct.OnPreSpawnAtkProp -= OnSkillPreSpawnAtkProp;
    }

    #region 事件
    private void OnAddBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_atkSlow)
        {
            // Slow cards stack by multiplication, so 1 × 0.8 × 0.5 = 0.4, and removal divides the
            // same factor back out.
            _slowBuff.ovrdVal *= buff.val;
        }
        else if (buff.id == EBuffId.cardbf_mailBoxSkillBladeSlow)
        {
            _skillSlowBuff.ovrdVal *= buff.val;
        }
        else if (buff.id == EBuffId.cardbf_mailBoxSkillBurnPctg)
        {
            // Same independent-chance stacking as the stun below: a chance of 0.5 plus a card of
            // 0.5 gives 0.75.
            if (_skillBurnBuff.ovrdPossibility == 0)
            {
                _skillBurnBuff.ovrdPossibility = buff.val;
            }
            else
            {
                _skillBurnBuff.ovrdPossibility += (1 - _skillBurnBuff.ovrdPossibility) * buff.val;
            }
        }
        else if (buff.id == EBuffId.cardbf_atkStun)
        {
            if (_stunBuff.ovrdPossibility == 0)
            {
                _stunBuff.ovrdPossibility = buff.val;
            }
            else
            {
                _stunBuff.ovrdPossibility += (1 - _stunBuff.ovrdPossibility) * buff.val;
            }
        }
        else if (buff.id == EBuffId.cardbf_atkPropBounceByPsblt)
        {
            bouncePsblt.Add(buff.val);
        }
    }

    private void OnRemoveBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_atkSlow)
        {
            _slowBuff.ovrdVal /= buff.val;
        }
        else if (buff.id == EBuffId.cardbf_mailBoxSkillBladeSlow)
        {
            _skillSlowBuff.ovrdVal /= buff.val;
        }
        else if (buff.id == EBuffId.cardbf_mailBoxSkillBurnPctg)
        {
            // A value of 1 or more would divide by zero or a negative number in the inverse
            // formula, so the chance is reset to 0.
            if (buff.val >= 1)
            {
                _skillBurnBuff.ovrdPossibility = 0;
            }
            else
            {
                // Inverse of the combine step: from 0.75, removing 0.5 gives (0.75-0.5)/0.5 = 0.5.
                _skillBurnBuff.ovrdPossibility = (_skillBurnBuff.ovrdPossibility - buff.val) / (1 - buff.val);
            }
        }
        else if (buff.id == EBuffId.cardbf_atkStun)
        {
            if (buff.val >= 1)
            {
                _stunBuff.ovrdPossibility = 0;
            }
            else
            {
                _stunBuff.ovrdPossibility = (_stunBuff.ovrdPossibility - buff.val) / (1 - buff.val);
            }
        }
        else if (buff.id == EBuffId.cardbf_atkPropBounceByPsblt)
        {
            // List.Remove drops only the first equal value, so two cards with the same chance
            // leave one entry when one of them ends.
            bouncePsblt.Remove(buff.val);
        }
    }

    /// <summary>
    /// Runs before each normal-attack prop is spawned, so anything added to its lists applies to
    /// that shot.
    /// </summary>
    private void OnPreSpawnAtkProp(AttackProp atkProp)
    {
        if (_stunBuff.ovrdPossibility > 0)
        {
            atkProp.ExtraAtkPropBuffInfoList.Add(_stunBuff);
        }
        if (_slowBuff.ovrdVal < 1)
        {
            atkProp.ExtraAtkPropBuffInfoList.Add(_slowBuff);
        }

        // bounceBuff is shared by every shot, so its count is reset and rolled again for each
        // prop.
        bounceBuff.val = 0;
        // Each stored chance is rolled on its own: chances 0.5 and 0.3 give 0, 1 or 2 extra
        // bounces.
        for (int i = 0; i < bouncePsblt.Count; ++i)
        {
            if (Random.value < bouncePsblt[i])
            {
                bounceBuff.val++;
            }
        }
        // 邮箱的随机弹跳 = 自身弹跳 + buff计算的弹跳
        if (aiCtrl.atkPropBounceTime > 0)
        {
            // The controller's fixed bounce count is added on top of the rolled ones.
            bounceBuff.val += aiCtrl.atkPropBounceTime;
        }

        // The bounce buff and bounce mode are set only when there is at least one bounce; plain
        // shots are left unchanged.
        if (bounceBuff.val > 0)
        {
            atkProp.AtkPropModBuffList.Add(bounceBuff);
            atkProp.bBounce = true;
            atkProp.HitInterval = 0.05f;
        }
    }

    private void OnSkillPreSpawnAtkProp(AttackProp atkProp)
    {
        if (aiCtrl.skillPropBounceTime > 0)
        {
            // Unlike the normal attack, this builds a new bounce buff for each skill prop, with
            // its count taken from skillPropBounceTime.
            FBuff slotBounceBuff = new FBuff();
            slotBounceBuff.id = EBuffId.basebf_modAtkPropBounceNumOffset;
            slotBounceBuff.val = aiCtrl.skillPropBounceTime;
            slotBounceBuff.duration = 2;
            atkProp.AtkPropModBuffList.Add(slotBounceBuff);
        }
        if (_skillSlowBuff.ovrdVal < 1)
        {
            atkProp.ExtraAtkPropBuffInfoList.Add(_skillSlowBuff);
        }
        if (_skillBurnBuff.ovrdPossibility > 0)
        {
            atkProp.ExtraAtkPropBuffInfoList.Add(_skillBurnBuff);
        }
    }
    #endregion
}
