/*
 * Handles card buffs for a warrior servant's blade storm. Awake hooks the blade storm action's
 * pre-spawn event and the AIController's range change event, so each blade storm attack prop gets
 * a scale offset that matches the current attack range, and the visual effect scales with it. An
 * absorb buff lowers the force of the looping attack. A shock buff subscribes to action start and
 * exit, so that while the blade storm action runs, a coroutine keeps spawning projectiles in
 * random directions. bladeStormActionId must name an AIActionSpineAttack, because Awake uses that
 * action directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MEC;
using UnityEngine;

public class ServantWarrior: MonoBehaviour
{
    public AttackProp atkProp;
    public int bladeStormActionId;
    public int atkActionId;
    public Transform bladeStormEffect;
    private AIActionSpineAttack atkAction;
    private float bladeStormScaleMod = 1.0f;
    private BuffComponent buffComp;
    private AIController aiCtrl;
    List<CoroutineHandle> coroutineHandles = new List<CoroutineHandle>();
    /// <summary>
    /// A single scale offset buff whose val is rewritten by OnModRange; a Clone() of it is added to
    /// each blade storm prop.
    /// </summary>
    FBuff atkPropScaleModBf;
    
    
    private void Awake()
    {
        buffComp = GetComponent<BuffComponent>();
        aiCtrl = GetComponent<AIController>();

        if (buffComp != null)
        {
            buffComp.OnAddBuff += OnAddBuff;
            buffComp.OnRemoveBuff += OnRemoveBuff;
        }

        atkAction = aiCtrl.GetActionById(atkActionId) as AIActionSpineAttack;
        aiCtrl.OnModRange += OnModRange;
        var bladeStormAtk = aiCtrl.GetActionById(bladeStormActionId) as AIActionSpineAttack;
        bladeStormAtk.OnPreSpawnAtkProp += OnPreSpawnAtkProp;
        atkPropScaleModBf = new FBuff()
        {
            id = EBuffId.basebf_atkPropScaleOffset,
        };
    }


    private void OnDestroy()
    {
        if (buffComp != null)
        {
            buffComp.OnAddBuff -= OnAddBuff;
            buffComp.OnRemoveBuff -= OnRemoveBuff;
        }
        var bladeStormAtk = (aiCtrl.GetActionById(bladeStormActionId)) as AIActionSpineAttack;
        bladeStormAtk.OnPreSpawnAtkProp -= OnPreSpawnAtkProp;
        aiCtrl.OnModRange -= OnModRange;
    }
    void OnAddBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_bladeStormAbsorb)
        {
            var atkLoopAction = aiCtrl.GetActionOfType<AIActionSpineAttackLoop>() as AIActionSpineAttackLoop;
            if (atkLoopAction != null)
            {
                // Force drops by buff.val on add and rises by the same amount on remove; the loop
                // action is found by type each time, not by id.
                atkLoopAction.AtkPrm.Force -= buff.val;
            }
        }
        else if(buff.id == EBuffId.cardbf_bladeStormShock)
        {
            // Only these two subscriptions make blade storm fire projectiles, and removing the
            // buff unsubscribes both.
            aiCtrl.OnSetNewAction += OnBeginBladeStorm;
            aiCtrl.OnExitAction += OnEndBladeStorm;
        }

    }
    void OnRemoveBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_bladeStormAbsorb)
        {
            var atkLoopAction = aiCtrl.GetActionOfType<AIActionSpineAttackLoop>() as AIActionSpineAttackLoop;
            if (atkLoopAction != null)
            {
                atkLoopAction.AtkPrm.Force += buff.val;
            }
        }
        else if(buff.id == EBuffId.cardbf_bladeStormShock)
        {
            aiCtrl.OnSetNewAction -= OnBeginBladeStorm;
        
            aiCtrl.OnExitAction -= OnEndBladeStorm;
        }

    }

    void OnModRange()
    {
        // Scale is (offset + mean range + 0.5) divided by the mean range; with AtkRange (2, 2) and
        // offset 1 that is 3.5 / 2 = 1.75, so the buff val becomes 0.75 and the effect is drawn
        // 1.75 times its size.
        bladeStormScaleMod = aiCtrl.AtkRangeOffset + aiCtrl.AtkRange.x * 0.5f + aiCtrl.AtkRange.y * 0.5f + 0.5f;
        bladeStormScaleMod /= (aiCtrl.AtkRange.x * 0.5f) + (aiCtrl.AtkRange.y * 0.5f);
        atkPropScaleModBf.val = bladeStormScaleMod - 1;
        bladeStormEffect.localScale = bladeStormScaleMod * Vector3.one;
    }

    void OnPreSpawnAtkProp(AttackProp atkProp)
    {
        atkProp.AtkPropModBuffList.Add(atkPropScaleModBf.Clone());
    }

    void OnBeginBladeStorm(AIAction aIAction)
    {
        if (aIAction.actionId != bladeStormActionId)
        {
            return;
        }
        if (coroutineHandles == null)
        {
            coroutineHandles = new List<CoroutineHandle>();
        }
        // Each start adds its own handle, so starts that overlap run several spawners at once, and
        // the end handler kills them all.
        coroutineHandles.Add(Timing.RunCoroutine(OnBladeStorm()));
    }

    void OnEndBladeStorm(AIAction aIAction)
    {
        if (aIAction == null)
        {
            return;
        }
        if (aIAction.actionId != bladeStormActionId)
        {
            return;
        }

        if (coroutineHandles == null)
        {
            return;
        }
        foreach (var handle in coroutineHandles)
        {
            Timing.KillCoroutines(handle);
        }
        coroutineHandles.Clear();
    }

    IEnumerator<float> OnBladeStorm()
    {
        float timestamp = Time.time;

        // Spawns one projectile every 0.15 to 0.45 seconds for at most 20 seconds, or until
        // OnEndBladeStorm kills the coroutine.
        while (Time.time - timestamp < 20)
        {
            float duration = UnityEngine.Random.Range(0.15f, 0.45f);
            yield return Timing.WaitForSeconds(duration);
            var prjGo = GameManager.Instance.Spawn(atkProp.gameObject, transform.position);
            prjGo.GetComponent<AttackProp>()?.SetupAllProp(transform, atkAction.AtkPrm, null, UnityEngine.Random.insideUnitCircle.normalized);
        }
    }
}
