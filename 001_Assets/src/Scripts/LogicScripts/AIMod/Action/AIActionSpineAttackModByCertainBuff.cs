/*
 * Adjusts each attack prop this spine attack spawns using a chosen list of the owner's buffs.
 * ModAtkProp can resize the prop's collider to the owner's full search area and restore its move
 * force and hit count to first-seen values. Depending on buff id, it then either adds to the
 * attack parameters passed by reference or attaches modifier buffs to the prop's
 * AtkPropModBuffList. AddMultiBuffToAtkProp merges multi-buffs into an existing list entry or
 * clones a new one.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AIActionSpineAttackModByCertainBuff:AIActionSpineAttack
{
    /// <summary>
    /// When set, the prop's BoxCollider2D is sized to cover the whole attack and extra search
    /// range.
    /// </summary>
    public bool ovrdAtkPropSizeByMaxRange = false;

    /// <summary>
    /// Only buffs listed here are applied; a null list applies none.
    /// </summary>
    public List<EBuffId> relatedBuffs = new List<EBuffId>();

    /// <summary>
    /// Values first seen on a prop; zero means not yet recorded, so a prop whose real value is zero
    /// is re-read each call.
    /// </summary>
    protected float orgAtkPropMoveForce = default;
    protected int orgAtkPropMaxHitNum = default;

    protected override void ModAtkProp(AttackProp atkProp, ref FAtkParam extraAtkParam)
    {
        if (ovrdAtkPropSizeByMaxRange)
        {
            // Each axis is twice the extra search range plus the attack range, e.g. extra 1 and
            // range 3 by 2 give a 5 by 4 box.
            Vector3 pstblSize = aiInfo.owner.ExtraSearchRange * 2f * Vector3.one + aiInfo.owner.AtkRange;
            atkProp.GetComponent<BoxCollider2D>().size = pstblSize;
        }

        // After the first call these restore the recorded values, so anything changed on a reused
        // prop since then is put back.
        if (orgAtkPropMoveForce == 0f) orgAtkPropMoveForce = atkProp.MoveForce; else atkProp.MoveForce = orgAtkPropMoveForce;
        if (orgAtkPropMaxHitNum == 0) orgAtkPropMaxHitNum = atkProp.MaxHitNum; else atkProp.MaxHitNum = orgAtkPropMaxHitNum;

        foreach (var otBf in aiInfo.ownerBuff.InBuff)
        {
            if (relatedBuffs != null && relatedBuffs.Contains(otBf.id))
            {
                switch (otBf.id)
                {
                    // Duration-type buffs add to the shared buffDuration of this attack's
                    // parameters.
                    case EBuffId.cardbf_stunDurationOffset:
                    case EBuffId.cardbf_spcAtkDbfDurationOffset:
                    case EBuffId.cardbf_brainWashDurationOffset:
                        extraAtkParam.buffDuration += otBf.val;
                        break;
                    
                    // Value-type buffs add to buffVal, whatever effect the prop applies.
                    case EBuffId.cardbf_armorIncOffset:
                    case EBuffId.cardbf_burnDbfValOffset:
                    case EBuffId.cardbf_slowDbfValOffset:
                        extraAtkParam.buffVal += otBf.val;
                        break;

                    case EBuffId.cardbf_bossBrainWash:
                        extraAtkParam.buffDuration += otBf.val;
                        break;

                    case EBuffId.cardbf_bdIntensifyLaser:
                    case EBuffId.cardbf_bdOverloadLaser:
                        // Multi-buffs carry sub-buffs that must be merged entry by entry.
                        AddMultiBuffToAtkProp(otBf.id,atkProp,otBf);
                        break;

                    case EBuffId.cardbf_mDmgOffsetBySplit:
                        // An existing entry on the prop is increased by this buff's value;
                        // otherwise a clone of the registered template is added with this value.
                        var already_have_buff = false;
                        foreach(var buff in atkProp.AtkPropModBuffList)
                        {
                            if(buff.id == EBuffId.cardbf_mDmgOffsetBySplit)
                            {
                                already_have_buff = true;
                                buff.val += otBf.val;
                            }
                        }
                        if(!already_have_buff)
                        {
                            var scObf = BuffManager.Instance.BuffDict[EBuffId.cardbf_mDmgOffsetBySplit].Clone();
                            scObf.val = otBf.val;
                            atkProp.AtkPropModBuffList.Add(scObf);
                        }

                        break;
                        
                    case EBuffId.cardbf_arrowRainScaleOffset:
                        // These cases add a fresh entry on every call instead of merging with one
                        // already on the prop.
                        atkProp.AtkPropModBuffList.Add(new FBuff() { id = EBuffId.basebf_atkPropScaleOffset, val = otBf.val });
                        break;

                    case EBuffId.basebf_modAtkPropBounceNumOffset:
                        atkProp.AtkPropModBuffList.Add(new FBuff() { id = EBuffId.basebf_modAtkPropBounceNumOffset, val = otBf.val });
                        break;

                    case EBuffId.cardbf_aoeAttenuOffset:
                        atkProp.AtkPropModBuffList.Add(new FBuff() { id = EBuffId.atkprpbf_attenuOffset, val = otBf.val });
                        break;
                        
                    default:
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Merges a multi-buff into the prop's list: an existing entry takes buff's value and adds its
    /// sub-buff values index by index, which needs both sub-buff lists to be the same length. With
    /// no entry, a template clone gets buff's sub-buffs, each cloned instead of sharing the owner's
    /// list.
    /// </summary>
    protected void AddMultiBuffToAtkProp(EBuffId buffId, AttackProp atkProp, FBuff buff)
    {
        var already_have_buff = false;
        foreach (var bfff in atkProp.AtkPropModBuffList)
        {
            if (bfff.id == buffId)
            {
                already_have_buff = true;
                bfff.val = buff.val;
                for(int i=0;i<(bfff as FMultiBuff).subBuffs.Count; i++)
                (bfff as FMultiBuff).subBuffs[i].val += (buff as FMultiBuff).subBuffs[i].val;

            }
        }
        if (!already_have_buff)
        {
            var scObf = BuffManager.Instance.BuffDict[buffId].Clone();
            (scObf as FMultiBuff).subBuffs = (buff as FMultiBuff).subBuffs.Select(s => s.Clone()).ToList();
            atkProp.AtkPropModBuffList.Add(scObf);
        }
        return;
    }

}
