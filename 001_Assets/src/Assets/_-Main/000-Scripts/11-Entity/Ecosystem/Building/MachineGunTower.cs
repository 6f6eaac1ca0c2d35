/*
 * Lets card buffs shape a tower's special attack. Awake wires handlers into the buff component and
 * into the normal and special attack actions, so it must run before any attack fires; OnDestroy
 * removes them again. Each normal shot can queue the special attack on the AI action queue with
 * chance openFirePsblt. Each special-attack prop gets a modifier buff carrying the current
 * spAtkAoePctg. The buff handlers raise or lower the special loop interval, that percentage and
 * that chance, and each removal undoes the matching addition.
 */
using Framework;
using Framework.AStar;
using Spine.Unity;
using DG.Tweening;
using UnityEngine;
using Sirenix.OdinInspector;
using cfg;

public class MachineGunTower : MonoBehaviour
{
    private EnergyComponent energyComp;
    private BuffComponent buffComp;
    private AIController aiCtrl;
    /// <summary>
    /// Both are cast with `as` and then used without a null check, so the AI must provide a spine
    /// attack action for both the normal and the special slot.
    /// </summary>
    private AIActionSpineAttack atkAction, spAtkAction;

    /// <summary>
    /// Created on the first special shot and then reused: the same instance is added to every
    /// special-attack prop, with its val refreshed just before.
    /// </summary>
    private FBuff spAtkPropAoePctg;
    private float spAtkAoePctg;
    /// <summary>
    /// Chance in the range 0 to 1 that a normal shot queues the special attack; several cards
    /// combine as independent chances.
    /// </summary>
    private float openFirePsblt;
    private void Awake()
    {
        energyComp = GetComponent<EnergyComponent>();
        buffComp = GetComponent<BuffComponent>();
        if (buffComp != null)
        {
            buffComp.OnAddBuff += OnAddBuff;
            buffComp.OnRemoveBuff += OnRemoveBuff;
        }
        aiCtrl = GetComponent<AIController>();
        atkAction = aiCtrl.GetAtkAction(false) as AIActionSpineAttack;
        spAtkAction = aiCtrl.GetAtkAction(true) as AIActionSpineAttack;
        atkAction.OnSpawnAtkProp += OnSpawnAtkProp;
        spAtkAction.OnSpawnAtkProp += OnSpawnSpAtkProp;
    }
    private void OnDestroy()
    {
        if (buffComp != null)
        {
            buffComp.OnAddBuff -= OnAddBuff;
            buffComp.OnRemoveBuff -= OnRemoveBuff;
        }
        atkAction.OnSpawnAtkProp -= OnSpawnAtkProp;
        spAtkAction.OnSpawnAtkProp -= OnSpawnSpAtkProp;
    }

    private void OnSpawnAtkProp(AttackProp atkProp)
    {
        // With openFirePsblt at 0 this almost never passes, so no special attack is queued until a
        // card buff raises the chance.
        if (Random.value < openFirePsblt)
        {
            aiCtrl.actionQueue.Enqueue(spAtkAction);
        }
    }
    private void OnSpawnSpAtkProp(AttackProp atkProp)
    {
        spAtkPropAoePctg ??= new FBuff(){id = EBuffId.atkprpbf_attenuOffset, duration = 999, val = spAtkAoePctg};
        // Refreshed on every spawn because spAtkAoePctg can change after the buff object was first
        // built.
        spAtkPropAoePctg.val = spAtkAoePctg;
        atkProp.AtkPropModBuffList.Add(spAtkPropAoePctg);
    }
    
    #region 事件
    private void OnAddBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_addOpenFireDur)
        {
            (spAtkAction as AIActionSpineAttackLoop).loopInterval += buff.val;
        }
        else if (buff.id == EBuffId.cardbf_openFireExplode)
        {
            spAtkAoePctg += buff.val;
        }
        else if (buff.id == EBuffId.cardbf_normalAtkPsbltOpenFire)
        {
            // When nothing is stacked yet, the card's value becomes the chance directly; the
            // general formula below gives the same result from 0.
            if (openFirePsblt == 0)
            {
                openFirePsblt = buff.val;
            }
            else
            {
                // Combines as independent chances, 1-(1-p)(1-v): p 0.5 plus v 0.5 gives 0.75.
                openFirePsblt += (1 - openFirePsblt) * buff.val;
            }
        }
    }
    private void OnRemoveBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_addOpenFireDur)
        {
            (spAtkAction as AIActionSpineAttackLoop).loopInterval -= buff.val;
        }
        else if (buff.id == EBuffId.cardbf_openFireExplode)
        {
            spAtkAoePctg -= buff.val;
        }
        else if (buff.id == EBuffId.cardbf_normalAtkPsbltOpenFire)
        {
            // A card value of 1 or more would make the divisor below zero or negative, so the
            // chance is reset to 0 instead.
            if (buff.val >= 1)
            {
                openFirePsblt = 0;
            }
            else
            {
                // Exact inverse of the add formula: from 0.75, removing 0.5 gives (0.75-0.5)/0.5 =
                // 0.5.
                openFirePsblt = (openFirePsblt - buff.val) / (1 - buff.val);
            }
        }
    }
    #endregion
}
