/*
 * Lets a unit call rain that heals and affects allies, and optionally adds thunder strikes. Every
 * seventh frame, if energy is full, it checks nearby heal-layer targets and, if any ally needs
 * help, switches to the rain animation and spawns a rain prop that spends 100 energy. Each attack
 * prop from the attack action can also spawn a free, shorter rain by chance. Every rain starts one
 * thunder coroutine per thunder buff stack, and each coroutine strikes random enemies inside the
 * rain until it despawns. Buffs shift the chance, thunder count, duration and heal fraction.
 */
using Sirenix.OdinInspector;
using Framework.Physics;
using MEC;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RainSwallow : SerializedMonoBehaviour
{
    public int atkActionId;
    public float rainDuration;
    public float atkRainDuration;
    public AttackProp rain;
    public FAtkParam rainParam;
    public AttackProp thunder;
    public  AIActionPlayAnim rainAnimAction;
    
    private AIActionSpineAttack atkAction;
    private BuffComponent buffComp;
    private HPComponent hpComp;
    private EnergyComponent energyComp;
    private AIController aiCtrl;
    private float atkRainPssblt;
    private int thunderBfCount;
    
    private void Awake()
    {
        energyComp = GetComponent<EnergyComponent>();
        buffComp = GetComponent<BuffComponent>();
        aiCtrl = GetComponent<AIController>();
        hpComp = GetComponent<HPComponent>();
        if(buffComp != null)
        {   
            buffComp.OnAddBuff += OnAddBuff;
            buffComp.OnRemoveBuff += OnRemoveBuff;
        }
        aiCtrl.OnSetNewAction += OnSetNewAction;
        atkAction = aiCtrl.GetActionById(atkActionId) as AIActionSpineAttack;
        atkAction.OnSpawnAtkProp += OnSpawnAtkProp;
    }


    private void OnEnable()
    {
        if(energyComp)
        {
            // Refilling energy on enable lets a freshly enabled unit rain on the first check that
            // finds a needy ally.
            energyComp.Energy = energyComp.MaxEnergy;
        }
    }

    private void Update()
    {
        Rain();
    }

    private void Rain()
    {
        // Throttles the physics query to frames divisible by 7.
        if(Time.frameCount % 7 != 0)
            return;
        if(energyComp.Energy < energyComp.MaxEnergy)
            return;
        var cols = EasyPhysics.OverlapBoxAll(transform.position, aiCtrl.GetSearchRange(), 0f, aiCtrl.HealLayers);
        // One or no collider in range means nothing to check. The pooled result must be released
        // on this path, as on the main one.
        if (EasyPhysics.TryLength(cols) <= 1)
        {
            EasyPhysics.Release(cols);
            return;
        }
        bool shouldRain = false;
        bool shouldCutEnergy = false;
        foreach (var item in cols)
        {
            if (item)
            {
                // Units of the same servant kind as this one are skipped. Any other target counts
                // if its HP is below 50% while rain heals, or its energy is below 50%.
                if (!item.TryGetComponent<Servant>(out var servant) || !PropManager.IsSameKind(servant.id, GetComponent<Servant>().id))
                {
                    if (rainParam.HealHpPctg > 0f && item.TryGetComponent<HPComponent>(out var iHp) && iHp.GetHPPctg() < 0.5f)
                    {
                        shouldRain = true;
                    }
                    if (item.TryGetComponent<EnergyComponent>(out var iEnergy) && iEnergy.EnergyPctg < 0.5f)
                    {
                        shouldCutEnergy = true;
                    }
                }
            }
        }
        EasyPhysics.Release(cols);
        if (!shouldRain && !shouldCutEnergy)
            return;
        // Clears the target before switching to the rain animation.
        aiCtrl.SetTarget(null);
        aiCtrl.SetCurrentAction(rainAnimAction);
        SpawnRainAtkProp(rainDuration, 100f);
    } 

    private void SpawnRainAtkProp(float duration, float energyCost)
    {
        Transform tf = GameManager.Instance.Spawn(rain.gameObject, aiCtrl.aiInfo.ownerServant.barrack.transform.position);
        AttackProp prop = tf.GetComponent<AttackProp>();
        // Despawn is scheduled at spawn time, so the rain lasts exactly `duration` seconds and the
        // thunder loops end when it is disabled.
        GameManager.Instance.Despawn(prop.transform, duration);
        if (energyCost > 0f)
        {
            // Attack-triggered rain passes 0 and costs no energy; the periodic check passes 100.
            energyComp.CostEnergy(energyCost);
        }
        for (int i = 0; i < thunderBfCount; i++)
        {
            Timing.RunCoroutine(RainSpawnThunder(prop));
        }
        prop.SetupAllProp(transform, rainParam, transform, Vector3.zero ,null, null);
        // Moves the prop by its pivot-to-center offset plus half a unit up: pivot (0,0) with
        // center (0,1) gives (0,-1)+(0,0.5), so the prop moves to (0,-0.5).
        tf.position += (tf.position - prop.transform.GetCenter() + Vector3.up * .5f);
    }

    private void OnSpawnAtkProp(AttackProp atkProp)
    {
        if(Random.value < atkRainPssblt)
        {
            SpawnRainAtkProp(atkRainDuration, 0f);
        }
    }

    private void OnSetNewAction(AIAction aiAct)
    {
    }

    private void OnAddBuff(FBuff buff, BuffComponent buffComp)
    {
        if(buff.id == EBuffId.cardbf_rainSwallowAtkPssbltRain)
        {
            // Add and remove apply matching offsets, so removal restores the earlier values. The
            // thunder stack is truncated to int both ways.
            atkRainPssblt += buff.val;
        }
        else if(buff.id == EBuffId.cardbf_rainSwallowThunderRain)
        {
            thunderBfCount += (int)buff.val;
        }
        else if(buff.id == EBuffId.cardbf_rainSwallowIncRainDuration)
        {
            rainDuration += buff.val;
        }
        else if(buff.id == EBuffId.cardbf_rainSwallowPctgRcvHp)
        {
            rainParam.HealHpPctg += buff.val;
        }
    }

    private void OnRemoveBuff(FBuff buff, BuffComponent buffComp)
    {
        if(buff.id == EBuffId.cardbf_rainSwallowAtkPssbltRain)
        {
            atkRainPssblt -= buff.val;
        }
        else if(buff.id == EBuffId.cardbf_rainSwallowThunderRain)
        {
            thunderBfCount -= (int)buff.val;
        }
        else if(buff.id == EBuffId.cardbf_rainSwallowIncRainDuration)
        {
            rainDuration -= buff.val;
        }
        else if(buff.id == EBuffId.cardbf_rainSwallowPctgRcvHp)
        {
            rainParam.HealHpPctg -= buff.val;
        }
    }

    //雷雨
    private IEnumerator<float> RainSpawnThunder(AttackProp atkProp)
    {
        // Each loop waits 1 to 3 seconds, looks for hit-layer colliders inside the rain's collider
        // bounds, and strikes one at random with the attack action's parameters. Several
        // coroutines on one rain strike independently.
        while (atkProp.isActiveAndEnabled)
        {
            yield return Timing.WaitForSeconds(Random.Range(1f, 3f));
            var bound = atkProp.GetComponent<Collider2D>().bounds;
            var cols = EasyPhysics.OverlapBoxAll(bound.center, bound.size, 0, aiCtrl.HitLayers);
            if (EasyPhysics.TryLength(cols) > 0)
            {
                var pos = EasyPhysics.TryRandomItem(cols).transform.position;
                var prop = GameManager.Instance.Spawn(thunder.gameObject, pos).GetComponent<AttackProp>(); //雷击
                prop?.SetupAllProp(transform, atkAction.AtkPrm, null, default, null, null);
            }
            // Runs after every query, whether or not anything was hit, to return the pooled array.
            EasyPhysics.Release(cols);
        }
    }
}
