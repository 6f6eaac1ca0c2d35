/*
 * Gives a stone-throwing unit two attack actions, a regular one and a special one, and lets card
 * buffs reshape the special shot. Buff add and remove events update a set of accumulated
 * modifiers. The AI's action selection then sometimes swaps the regular attack for the special
 * one. The special action's spawn and pre-spawn hooks copy those modifiers onto each projectile.
 * When a special projectile explodes, it can spawn a moving follow-up stone. Awake must find both
 * actions by their ids, because every later handler uses them without a null check.
 */
using System;
using Framework;
using Framework.Tool;
using Unity.Collections;
using UnityEngine;
using UnityEngine.Events;
using Proxima;

public class StoneArtillery : MonoBehaviour
{
    public int atkActionId, specialAtkActionId;
    public AttackProp iceStone, fireStoneMove, iceStoneMove;
    AIActionSpineAttack atkAction, specialAtkAction;
    /// <summary>
    /// Default special projectile, cached from the special action so it can be put back after the
    /// ice-stone swap ends.
    /// </summary>
    AttackProp fireStone;
    EnergyComponent energyComp;
    BuffComponent buffComp;
    AIController aiCtrl;
    float fireStoneMoveDist;
    /// <summary>
    /// Running sum of the scale-offset card values, held as one buff that is cloned onto each
    /// special projectile.
    /// </summary>
    FBuff fireStoneScaleBf;
    /// <summary>
    /// Chance from 0 to 1 that a chosen regular attack is replaced by the special attack.
    /// </summary>
    float atkFireStonePssblt;
    /// <summary>
    /// Shared slow entry whose ovrdVal is the product of the ice-stone card values; a value below 1
    /// means the ice stone is active.
    /// </summary>
    FBuffOvrdInfo slowBuff;
    /// <summary>
    /// Extra delayed spawn count written onto each special projectile before it spawns.
    /// </summary>
    int spAtkDelaySpawnTimes;

    void Awake()
    {
        energyComp = GetComponent<EnergyComponent>();
        buffComp = GetComponent<BuffComponent>();
        if (buffComp!=null)
        {
            buffComp.OnAddBuff += OnAddBuff;
            buffComp.OnRemoveBuff += OnRemoveBuff;
        }

        aiCtrl = GetComponent<AIController>();
        aiCtrl.OnSetNewAction += OnSetNewAction;
        atkAction = aiCtrl.GetActionById(atkActionId) as AIActionSpineAttack;
        atkAction.OnSpawnAtkProp += OnSpawnAtkProp;
        specialAtkAction = aiCtrl.GetActionById(specialAtkActionId) as AIActionSpineAttack;
        specialAtkAction.OnSpawnAtkProp += OnSpawnSpecialAtkProp;
        specialAtkAction.OnPreSpawnAtkProp += OnPreSpawnSpecialAtkProp;
        fireStone = specialAtkAction.AtkProp.GetComponent<AttackProp>();
    }

    void OnDestroy()
    {
        if (buffComp!=null)
        {
            buffComp.OnAddBuff -= OnAddBuff;
            buffComp.OnRemoveBuff -= OnRemoveBuff;
        }

        aiCtrl.OnSetNewAction -= OnSetNewAction;
        atkAction.OnSpawnAtkProp -= OnSpawnAtkProp;
        specialAtkAction.OnSpawnAtkProp -= OnSpawnSpecialAtkProp;
        specialAtkAction.OnPreSpawnAtkProp -= OnPreSpawnSpecialAtkProp;
    }
    
    void OnSetNewAction(AIAction aiAction)
    {
        // Random.value lies between 0 and 1, so with a chance of 0.3 about 30% of regular attacks
        // become special ones.
        if (aiAction == atkAction && UnityEngine.Random.value < atkFireStonePssblt)
        {
            aiCtrl.SetCurrentAction(specialAtkAction);
        }
    }
    
    void OnSpawnAtkProp(AttackProp atkProp)
    {
    }
    
    void OnAtkPropExplode(AttackProp atkProp)
    {
    }

    void OnPreSpawnSpecialAtkProp(AttackProp atkProp)
    {
        atkProp.extraDelaySpawnTimes = spAtkDelaySpawnTimes;
    }

    void OnSpawnSpecialAtkProp(AttackProp atkProp)
    {
        // The same slowBuff instance is added, not a clone, so later card changes to ovrdVal also
        // reach projectiles already in flight.
        if (slowBuff != null && slowBuff.ovrdVal > 0)
        {
            atkProp.ExtraAtkPropBuffInfoList.Add(slowBuff);
        }

        if (fireStoneScaleBf != null && fireStoneScaleBf.val > 0)
        {
            atkProp.AtkPropModBuffList.Add(fireStoneScaleBf.Clone());
        }

        // Subscribing here ties the follow-up behaviour to special projectiles only.
        atkProp.OnExplode += OnSpecialAtkPropExplode;
    }

    void OnSpecialAtkPropExplode(AttackProp atkProp)
    {
        if (slowBuff != null)
        {
            // Removes the entry that was added at spawn. Because this happens before the AddRange
            // below, the follow-up stone does not inherit the slow entry; the ice variant is
            // chosen through the prefab instead.
            atkProp.ExtraAtkPropBuffInfoList.Remove(slowBuff);
        }

        if (fireStoneMoveDist > 0)
        {
            // Uses the ice prefab while the slow override is active and the fire prefab otherwise,
            // and spawns it where the first stone burst.
            var atkPropObj = (this.slowBuff != null && this.slowBuff.ovrdVal > 0)
                ? GameManager.Instance.Spawn(iceStoneMove.gameObject, atkProp.transform.position)
                : GameManager.Instance.Spawn(fireStoneMove.gameObject, atkProp.transform.position);
            var newAtkProp = atkPropObj.GetComponent<AttackProp>();
            newAtkProp.maxRange = fireStoneMoveDist;
            var forceDir = (atkProp.transform.position - transform.position).normalized;
            // The spin direction depends on which side of the artillery the impact lies: an impact
            // to the right gives -1, and one to the left or straight above gives 1.
            newAtkProp.rotateForce = Vector3.Dot(forceDir, Vector3.right) > 0 ? -1 : 1;
            foreach (var buff in atkProp.AtkPropModBuffList)
            {
                newAtkProp.AtkPropModBuffList.Add(buff.Clone());
            }
            newAtkProp.ExtraAtkPropBuffInfoList.AddRange(atkProp.ExtraAtkPropBuffInfoList);
            
            // The artillery is passed as owner, so the follow-up stone fires from this unit with
            // the original projectile's attack parameters.
            newAtkProp.SetupAllProp(this.transform, atkProp.OwnerAtkPrm, null, forceDir,null,null);
        }
    }
    
    void OnAddBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_stoneArtiFireStoneScaleOffset)
        {
            if (fireStoneScaleBf == null) fireStoneScaleBf = new FBuff() { id = EBuffId.basebf_atkPropScaleOffset, val = 0 };
            // Stacks additively: cards of 0.2 and 0.3 give an offset of 0.5.
            fireStoneScaleBf.val += buff.val;
        }
        else if (buff.id == EBuffId.cardbf_stoneArtiIceStone)
        {
            if (slowBuff == null) slowBuff = new FBuffOvrdInfo(){id = EBuffId.dbf_slow50, ovrdDuration = specialAtkAction.AtkPrm.buffDuration, ovrdVal = 1};
            slowBuff.ovrdDuration = specialAtkAction.AtkPrm.buffDuration;
            // Stacks by multiplication, starting from 1. A card value of 0.5 gives 0.5, which is
            // below 1, so the ice stone becomes the special projectile. Removing that card divides
            // by 0.5, which restores 1.
            slowBuff.ovrdVal *= buff.val;
            if (slowBuff.ovrdVal < 1) specialAtkAction.AtkProp = iceStone.gameObject;
        }
        else if (buff.id == EBuffId.cardbf_stoneArtiFireStoneMove)
        {
            fireStoneMoveDist += buff.val;
        }
        else if (buff.id == EBuffId.cardbf_stoneArtiAtkPssbltFireStone)
        {
            // Combines chances as independent rolls, p + (1 - p) * v. For example, 0.3 followed by
            // 0.5 gives 0.3 + 0.7 * 0.5 = 0.65.
            if (atkFireStonePssblt == 0) atkFireStonePssblt = buff.val;
            else atkFireStonePssblt += (1 - atkFireStonePssblt) * buff.val;
        }
        else if (buff.id == EBuffId.cardbf_stoneArtiExtraFireStone)
        {
            spAtkDelaySpawnTimes += (int)buff.val;
        }
    }
    
    void OnRemoveBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_stoneArtiFireStoneScaleOffset)
        {
            fireStoneScaleBf.val -= buff.val;
        }
        else if (buff.id == EBuffId.cardbf_stoneArtiIceStone)
        {
            if (slowBuff != null)
            {
                slowBuff.ovrdVal /= buff.val;
                if (slowBuff.ovrdVal >= 1) specialAtkAction.AtkProp = fireStone.gameObject;
            }
        }
        else if (buff.id == EBuffId.cardbf_stoneArtiFireStoneMove)
        {
            fireStoneMoveDist -= buff.val;
        }
        else if (buff.id == EBuffId.cardbf_stoneArtiAtkPssbltFireStone)
        {
            // Inverts the stacking formula: (0.65 - 0.5) / (1 - 0.5) = 0.3. A value of 1 or more
            // would divide by zero, so the chance resets to 0 instead.
            if (buff.val >= 1) atkFireStonePssblt = 0;
            else atkFireStonePssblt = (atkFireStonePssblt - buff.val) / (1 - buff.val);
        }
        else if (buff.id == EBuffId.cardbf_stoneArtiExtraFireStone)
        {
            spAtkDelaySpawnTimes -= (int)buff.val;
        }
    }
}
