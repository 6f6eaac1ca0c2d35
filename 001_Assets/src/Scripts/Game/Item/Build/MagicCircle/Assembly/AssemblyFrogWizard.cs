/*
 * Couples a frog-wizard building to a magic circle. It handles activation, energy and skill
 * refills the same way as the freeze wizard, but listens to only one servant spine action. One
 * buff id sets the frog buff duration to base plus accumulated offset on this building's attack
 * and on every present servant's spine action. Another buff id raises or lowers the energy each
 * spine attack gives. Spawned frog props are placed at the circle and scaled to match it.
 */
using UnityEngine;

public class AssemblyFrogWizard : MonoBehaviour
{
    /// <summary>
    /// Energy per servant spine-attack prop; the atkRcvEnergyOffset buff adds to and subtracts from
    /// it directly.
    /// </summary>
    public float atkRcvEnergy = 10f;

    //召唤青蛙的增幅BUFF
    public float frogDuration = 3f;

    /// <summary>
    /// Sum of active duration buff values, added to frogDuration whenever durations are rewritten.
    /// </summary>
    float frogDurationOffset = 0f;
    [HideInInspector]
    public MagicCircleDot magicCircleDot;

    EnergyComponent energyComp;
    BuffComponent buffComp;
    CraftBarrack barrack;
    AIController aiCtrl;
    AIActionAttack attackAction;

    int svSpineAtkId1 = 2;
    int atkActionId = 0;
    void Awake()
    {
        magicCircleDot = GetComponent<MagicCircleDot>();
        energyComp = GetComponent<EnergyComponent>();
        barrack = GetComponent<CraftBarrack>();
        buffComp = GetComponent<BuffComponent>();
        aiCtrl = GetComponent<AIController>();
        attackAction = aiCtrl.GetActionById(atkActionId) as AIActionAttack;
        barrack.OnServantSpawn += OnSpawnServant;
        barrack.OnServantDespawn += OnDespawnServant;
        attackAction.OnSpawnAtkProp += OnSpawnFrogeCircle;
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
        attackAction.OnSpawnAtkProp -= OnSpawnFrogeCircle;
        buffComp.OnAddBuff -= OnAddBuff;
        buffComp.OnRemoveBuff -= OnRemoveBuff;
        magicCircleDot.OnActivateMagicCircle -= OnMagicCircleActivate;
        magicCircleDot.OnDeactivateMagicCircle -= OnMagicCircleDeactivate;
        magicCircleDot.OnSkillInsideCircle -= OnSkillInSideMagicCircle;
    }

    void OnSpawnServant(Servant sv)
    {
        // No duration is applied at spawn, so a new servant keeps its action's own duration until
        // the next duration buff change rewrites it.
        AIActionSpineAttack action1 = sv.GetComponent<AIController>().GetActionById(svSpineAtkId1) as AIActionSpineAttack;
        action1.OnSpawnAtkProp += OnSpineAttack;
    }

    void OnDespawnServant(Servant sv)
    {
        AIActionSpineAttack action1 = sv.GetComponent<AIController>().GetActionById(svSpineAtkId1) as AIActionSpineAttack;
        action1.OnSpawnAtkProp -= OnSpineAttack;
    }

    void OnDisable()
    {
        energyComp.enabled = false;
    }

    void OnAddBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_incFrogBuffDuration)
        {
            frogDurationOffset += buff.val;
            // Durations are written absolutely, e.g. 3 + offset 1 gives 4 on the attack and on
            // every current servant.
            attackAction.AtkPrm.buffDuration = frogDuration + frogDurationOffset;
            foreach (Servant sv in barrack.containServants)
            {
                AIActionSpineAttack action = sv.GetComponent<AIController>().GetActionById(svSpineAtkId1) as AIActionSpineAttack;
                action.AtkPrm.buffDuration = frogDuration + frogDurationOffset;
            }
        }
        else if (buff.id == EBuffId.cardbf_atkRcvEnergyOffset)
        {
            atkRcvEnergy += buff.val;
        }
    }
    void OnRemoveBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_incFrogBuffDuration)
        {
            // Removal rewrites the same absolute value, so the order in which buffs are removed
            // does not matter.
            frogDurationOffset -= buff.val;
            attackAction.AtkPrm.buffDuration = frogDuration + frogDurationOffset;
            foreach (Servant sv in barrack.containServants)
            {
                AIActionSpineAttack action = sv.GetComponent<AIController>().GetActionById(svSpineAtkId1) as AIActionSpineAttack;
                action.AtkPrm.buffDuration = frogDuration + frogDurationOffset;
            }
        }
        else if (buff.id == EBuffId.cardbf_atkRcvEnergyOffset)
        {
            atkRcvEnergy -= buff.val;
        }
    }

    void OnMagicCircleActivate(MagicCircleDot dot)
    {
        // Only the dot that leads the activation moves the energy bar and spawn offset to the
        // circle.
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
        if (magicCircleDot.leadActivateDot && magicCircleDot.leadActivateDot == magicCircleDot)
        {
            magicCircleDot.leadActivateDot.GetComponent<EnergyComponent>().ModEnergy(energyComp.MaxEnergy, true);
        }
    }

    void OnSpineAttack(AttackProp atkProp)
    {
        if (magicCircleDot.leadActivateDot)
        {
            // Every servant spine attack feeds the lead dot, whether or not this dot leads.
            magicCircleDot.leadActivateDot.GetComponent<EnergyComponent>().ModEnergy(atkRcvEnergy, false);
        }
    }

    void OnSpawnFrogeCircle(AttackProp atkProp)
    {
        // Position is snapped to the circle itself, not only offset by SpawnOffset.
        atkProp.transform.position = magicCircleDot.magicCircle.position;
        atkProp.transform.localScale = magicCircleDot.magicCircle.localScale;
        return;
    }
}
