/*
 * Ties a wizard building, its magic circle and the servants of its barrack together. The wizard's
 * attack is moved onto the circle and scaled to it, and it gives every collider matched by the 1
 * << 22 mask inside the circle a revive time reduction. Servant spine attacks feed energy to the
 * lead circle dot, and a skill cast inside the circle fills that energy. Card buffs raise the
 * revive reduction and the duration carried by each servant's first spine attack, both for
 * servants alive now and for those spawned later.
 */
using UnityEngine;
using Framework.Physics;

public class AssemblyTimeWizard: MonoBehaviour
{
    public float atkRcvEnergy = 10f;

    public float decReviveTime = 2f; // second    

    [HideInInspector] public MagicCircleDot magicCircleDot;

    /// <summary>
    /// These are running totals of card buff values; rewindDurationOffset is also added to each
    /// servant's first spine attack when it spawns.
    /// </summary>
    private float decReviveTimeOffset;
    private float rewindDurationOffset;

    private EnergyComponent energyComp;

    private BuffComponent buffComp;

    private CraftBarrack barrack;

    private AIController aiCtrl;

    private AIActionAttack attackAction;

    private int atkActionId;

    /// <summary>
    /// Action ids looked up on each servant: the first receives the duration offset, and both feed
    /// energy.
    /// </summary>
    private int svSpineAtkId1 = 2;

    private int svSpineAtkId2 = 4;

    private void Awake()
    {
        magicCircleDot = GetComponent<MagicCircleDot>();
        energyComp = GetComponent<EnergyComponent>();
        barrack = GetComponent<CraftBarrack>();
        buffComp = GetComponent<BuffComponent>();
        aiCtrl = GetComponent<AIController>();
        attackAction = aiCtrl.GetActionById(atkActionId) as AIActionAttack;

        barrack.OnServantSpawn += OnSpawnServant;
        barrack.OnServantDespawn += OnDespawnServant;
        attackAction.OnSpawnAtkProp += OnSpawnWizardCircle;

        buffComp.OnAddBuff += OnAddBuff;
        buffComp.OnRemoveBuff += OnRemoveBuff;
        magicCircleDot.OnActivateMagicCircle += OnMagicCircleActivate;
        magicCircleDot.OnDeactivateMagicCircle += OnMagicCircleDeactivate;
        magicCircleDot.OnSkillInsideCircle += OnSkillInSideMagicCircle;
    }

    private void OnDestroy()
    {
        barrack.OnServantSpawn -= OnSpawnServant;
        barrack.OnServantDespawn -= OnDespawnServant;
        attackAction.OnSpawnAtkProp -= OnSpawnWizardCircle;

        buffComp.OnAddBuff -= OnAddBuff;
        buffComp.OnRemoveBuff -= OnRemoveBuff;
        magicCircleDot.OnActivateMagicCircle -= OnMagicCircleActivate;
        magicCircleDot.OnDeactivateMagicCircle -= OnMagicCircleDeactivate;
        magicCircleDot.OnSkillInsideCircle -= OnSkillInSideMagicCircle;
    }

    private void OnSpawnServant(Servant sv)
    {
        var atkAction1 = sv.GetComponent<AIController>().GetActionById(svSpineAtkId1) as AIActionSpineAttack;
        atkAction1.OnSpawnAtkProp += OnSpineAttack;
        // New servants pick up the current offset, so with 1.5 from rewind cards a buffDuration of
        // 3 becomes 4.5. The same amount is taken off at despawn.
        atkAction1.AtkPrm.buffDuration += rewindDurationOffset;

        var atkAction2 = sv.GetComponent<AIController>().GetActionById(svSpineAtkId2) as AIActionSpineAttack;
        atkAction2.OnSpawnAtkProp += OnSpineAttack;
    }
    private void OnDespawnServant(Servant sv)
    {
        var atkAction1 = sv.GetComponent<AIController>().GetActionById(svSpineAtkId1) as AIActionSpineAttack;
        atkAction1.OnSpawnAtkProp -= OnSpineAttack;
        // Subtracting the current offset stays balanced because OnRemoveBuff also takes removed
        // card values off live servants.
        atkAction1.AtkPrm.buffDuration -= rewindDurationOffset;

        var atkAction2 = sv.GetComponent<AIController>().GetActionById(svSpineAtkId2) as AIActionSpineAttack;
        atkAction2.OnSpawnAtkProp -= OnSpineAttack;
    }

    private void OnDisable()
    {
        energyComp.enabled = false;
    }

    private void OnAddBuff(FBuff buff, BuffComponent buffComp)
    {
        if(buff.id == EBuffId.cardbf_decReviveTime)
        {
            decReviveTimeOffset += buff.val;
        }
        else if(buff.id == EBuffId.cardbf_incRewindDuration)
        {
            if (!barrack)
            {
                return;
            }
            // Live servants are adjusted directly, then the offset is stored so later spawns
            // match.
            foreach (var sv in barrack.containServants)
            {
                if (sv)
                {
                    var atkAction1 = sv.GetComponent<AIController>().GetActionById(svSpineAtkId1) as AIActionSpineAttack;
                    atkAction1.AtkPrm.buffDuration += buff.val;
                }
            }
            rewindDurationOffset += buff.val;
        }
    }
    private void OnRemoveBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_decReviveTime)
        {
            decReviveTimeOffset -= buff.val;
        }
        else if (buff.id == EBuffId.cardbf_incRewindDuration)
        {
            if (!barrack)
            {
                return;
            }
            foreach (var sv in barrack.containServants)
            {
                if (sv)
                {
                    var atkAction1 = sv.GetComponent<AIController>().GetActionById(svSpineAtkId1) as AIActionSpineAttack;
                    atkAction1.AtkPrm.buffDuration -= buff.val;
                }
            }
            rewindDurationOffset -= buff.val;
        }
    }


    private void OnMagicCircleActivate(MagicCircleDot dot)
    {
        if (dot.leadActivateDot == magicCircleDot)
        {
            // Only the leading dot moves its energy bar and attack spawn point to the circle's
            // position, given relative to this wizard.
            energyComp.SliderOffset = magicCircleDot.magicCircle.position - transform.position;
            attackAction.SpawnOffset = magicCircleDot.magicCircle.position - transform.position;
            energyComp.enabled = true;
        }
    }
    private void OnMagicCircleDeactivate(MagicCircleDot dot)
    {
        energyComp.enabled = false;
    }

    private void OnSkillInSideMagicCircle(PlayerSkill skill)
    {
        if (magicCircleDot.leadActivateDot && magicCircleDot.leadActivateDot == magicCircleDot)
        {
            // A skill cast inside a circle this dot leads refills its energy by the full maximum.
            magicCircleDot.leadActivateDot.GetComponent<EnergyComponent>().ModEnergy(energyComp.MaxEnergy, true);
        }
    }

    private void OnSpineAttack(AttackProp atkProp)
    {
        if (magicCircleDot.leadActivateDot)
        {
            // Each servant spine attack adds atkRcvEnergy, 10 by default, to whichever dot leads
            // the circle.
            magicCircleDot.leadActivateDot.GetComponent<EnergyComponent>().ModEnergy(atkRcvEnergy, false);
        }
    }

    private void OnSpawnWizardCircle(AttackProp atkProp)
    {
        if(!magicCircleDot || !magicCircleDot.magicCircle)
        {
            return;
        }
        // The radius is half the circle's x scale, so a circle scaled 6 checks a radius of 3; the
        // 1 << 22 mask limits which colliders are returned.
        var all = EasyPhysics.OverlapCircleAll(magicCircleDot.magicCircle.position, magicCircleDot.magicCircle.localScale.x * 0.5f, 1 << 22);
        foreach (var col in all)
        {
            if (col)
            {
                // The reduction is the base plus card offsets, so a 2 s base with 0.5 from cards
                // gives 2.5.
                col.GetComponent<BuffComponent>()?.AddBuff(EBuffId.bf_decReviveTime, decReviveTime + decReviveTimeOffset);
            }
        }

        // The attack prop is placed on the circle and sized to it, so it covers the same area that
        // was just checked.
        atkProp.transform.position = magicCircleDot.magicCircle.position;
        atkProp.transform.localScale = magicCircleDot.magicCircle.localScale;
    }
}
