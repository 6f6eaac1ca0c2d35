/*
 * Couples a freeze-wizard building to a magic circle. When this dot leads the circle's activation,
 * the energy bar and the attack's spawn point are moved to the circle. Servants' spine attacks
 * feed energy to the lead dot, and a player skill inside the circle refills it. Two buff ids
 * change durations: one lengthens spawned freeze circles, and the other adds to the freeze buff
 * duration on this building's attack and on each servant's spine action 2. Offsets accumulate, so
 * servants get the current offset on spawn and lose it on despawn. All subscriptions are made in
 * Awake and undone in OnDestroy.
 */
using UnityEngine;

public class AssemblyFreezeWizard : MonoBehaviour
{
    /// <summary>
    /// Energy given to the lead dot for each prop spawned by either servant spine action.
    /// </summary>
    public float atkRcvEnergy = 10f;

    public float freezeCircleDuration = 4f;
    public float freezeDuration = 1.5f; //冰冻时长

    [HideInInspector]
    public MagicCircleDot magicCircleDot;
    /// <summary>
    /// Running sums of active buff values; adding and then removing the same buff returns them to
    /// 0.
    /// </summary>
    float freezeCircleDurationOffset = 0f;
    float freezeDurationOffset = 0f;

    EnergyComponent energyComp;
    BuffComponent buffComp;
    CraftBarrack barrack;
    AIController aiCtrl;
    AIActionAttack attackAction;

    /// <summary>
    /// Action ids on servant controllers: both feed energy, but only id 2 receives freeze duration
    /// changes.
    /// </summary>
    int svSpineAtkId1 = 2;
    int svSpineAtkId2 = 4;
    int atkActionId = 0;
    void Awake()
    {
        magicCircleDot = GetComponent<MagicCircleDot>();
        energyComp = GetComponent<EnergyComponent>();
        barrack = GetComponent<CraftBarrack>();
        buffComp = GetComponent<BuffComponent>();
        aiCtrl = GetComponent<AIController>();
        // Action 0 on this building's controller must be an AIActionAttack for the subscriptions
        // below.
        attackAction = aiCtrl.GetActionById(atkActionId) as AIActionAttack;
        barrack.OnServantSpawn += OnSpawnServant;
        barrack.OnServantDespawn += OnDespawnServant;
        attackAction.OnSpawnAtkProp += OnSpawnFreezeCircle;
        buffComp.OnAddBuff += OnAddBuff;
        buffComp.OnRemoveBuff += OnRemoveBuff;
        magicCircleDot.OnActivateMagicCircle += OnMagicCircleActivate;
        magicCircleDot.OnDeactivateMagicCircle += OnMagicCircleDeactivate;
        magicCircleDot.OnSkillInsideCircle += OnSkillInSideMagicCircle;
    }

    void OnDestroy()
    {
        barrack.OnServantSpawn -= OnSpawnServant;
        barrack.OnServantDespawn -= OnDespawnServant;
        attackAction.OnSpawnAtkProp -= OnSpawnFreezeCircle;
        buffComp.OnAddBuff -= OnAddBuff;
        buffComp.OnRemoveBuff -= OnRemoveBuff;
        magicCircleDot.OnActivateMagicCircle -= OnMagicCircleActivate;
        magicCircleDot.OnDeactivateMagicCircle -= OnMagicCircleDeactivate;
        magicCircleDot.OnSkillInsideCircle -= OnSkillInSideMagicCircle;
    }

    void OnSpawnServant(Servant sv)
    {
        AIActionSpineAttack action1 = sv.GetComponent<AIController>().GetActionById(svSpineAtkId1) as AIActionSpineAttack;
        action1.OnSpawnAtkProp += OnSpineAttack;
        // OnAddBuff only reaches servants present at that time, so a newly spawned servant gets
        // the accumulated offset here, e.g. an offset of 0.5 adds 0.5.
        action1.AtkPrm.buffDuration += freezeDurationOffset;
        AIActionSpineAttack action2 = sv.GetComponent<AIController>().GetActionById(svSpineAtkId2) as AIActionSpineAttack;
        action2.OnSpawnAtkProp += OnSpineAttack;
    }

    void OnDespawnServant(Servant sv)
    {
        AIActionSpineAttack action1 = sv.GetComponent<AIController>().GetActionById(svSpineAtkId1) as AIActionSpineAttack;
        action1.OnSpawnAtkProp -= OnSpineAttack;
        // Subtracting the current offset cancels both the spawn-time addition and any later buff
        // deltas. Example: spawn at offset 0, then a 0.5 buff adds 0.5, and despawn subtracts 0.5,
        // leaving a net change of 0.
        action1.AtkPrm.buffDuration -= freezeDurationOffset;
        AIActionSpineAttack action2 = sv.GetComponent<AIController>().GetActionById(svSpineAtkId2) as AIActionSpineAttack;
        action2.OnSpawnAtkProp -= OnSpineAttack;
    }

    void OnDisable()
    {
        energyComp.enabled = false;
    }

    void OnAddBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cafdbf_freezeCircleDuration)
        {
            freezeCircleDurationOffset += buff.val;
        }
        else if (buff.id == EBuffId.cafdbf_incfreezeDuration)
        {
            if (!barrack) return;
            foreach (Servant sv in barrack.containServants)
            {
                if (!sv) continue;
                AIActionSpineAttack action = sv.GetComponent<AIController>().GetActionById(svSpineAtkId1) as AIActionSpineAttack;
                // Servant actions are nudged by the delta rather than set, so each keeps its own
                // base duration.
                action.AtkPrm.buffDuration += buff.val;
            }
            freezeDurationOffset += buff.val;
            // The building's own attack is set absolutely, e.g. base 1.5 with buffs 0.5 and 0.3
            // gives 2.3.
            attackAction.AtkPrm.buffDuration = freezeDuration + freezeDurationOffset;
        }
    }
    void OnRemoveBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cafdbf_freezeCircleDuration)
        {
            freezeCircleDurationOffset -= buff.val;
        }
        else if (buff.id == EBuffId.cafdbf_incfreezeDuration)
        {
            if (!barrack) return;
            foreach (Servant sv in barrack.containServants)
            {
                if (!sv) continue;
                AIActionSpineAttack action = sv.GetComponent<AIController>().GetActionById(svSpineAtkId1) as AIActionSpineAttack;
                action.AtkPrm.buffDuration -= buff.val;
            }
            freezeDurationOffset -= buff.val;
            attackAction.AtkPrm.buffDuration = freezeDuration + freezeDurationOffset;
        }
    }

    void OnMagicCircleActivate(MagicCircleDot dot)
    {
        // Only the dot that leads the activation moves its energy bar and attack spawn to the
        // circle and turns on energy.
        if (dot.leadActivateDot == magicCircleDot)
        {
            energyComp.SliderOffset = magicCircleDot.magicCircle.position - transform.position;
            attackAction.SpawnOffset = magicCircleDot.magicCircle.position - transform.position;
            energyComp.enabled = true;
        }
        return;
    }
    void OnMagicCircleDeactivate(MagicCircleDot dot)
    {
        energyComp.enabled = false;
    }
    void OnSkillInSideMagicCircle(PlayerSkill skill)
    {
        // The first check keeps a null lead from being dereferenced; only the lead itself is
        // refilled to its maximum.
        if (magicCircleDot.leadActivateDot && magicCircleDot.leadActivateDot == magicCircleDot)
        {
            magicCircleDot.leadActivateDot.GetComponent<EnergyComponent>().ModEnergy(energyComp.MaxEnergy, true);
        }
    }

    void OnSpineAttack(AttackProp atkProp)
    {
        // Any servant attack feeds the lead dot, even when this dot is not the lead.
        if (magicCircleDot.leadActivateDot)
        {
            magicCircleDot.leadActivateDot.GetComponent<EnergyComponent>().ModEnergy(atkRcvEnergy, false);
        }
    }

    void OnSpawnFreezeCircle(AttackProp atkProp)
    {
        // Lifetime is the base plus the offset, e.g. 4 + 2 = 6 seconds; the prop's scale matches
        // the circle's.
        atkProp.GetComponent<AutoDespawn>().DespawnAfterSecond = this.freezeCircleDuration + this.freezeCircleDurationOffset;
        atkProp.transform.localScale = magicCircleDot.magicCircle.localScale;
        return;
    }
}
