/*
 * Drives a tower tied to a magic circle dot. Its energy charges only while a circle is active and
 * this dot led the activation. Spine attacks send energy to the lead dot, and player skills cast
 * inside the circle fill the lead's energy outright. When the energy fills, it is drained and a
 * burn window opens. During that window Update spawns burn-tile attack props at random Land points
 * inside the circle, at a set interval. Buffs change burn strength, duration, tile lifetime and
 * interval.
 */
using UnityEngine;

public class FireTower : MonoBehaviour
{
    public float burnInterval = 0.3f;
    /// <summary>
    /// Product of all active modBurnTileInterval values. It is multiplied on add and divided on
    /// remove, so removing one buff keeps the others: 0.5 and 0.8 give 0.4, and removing 0.5 leaves
    /// 0.8.
    /// </summary>
    float burnIntervalMod = 1;
    public float burnDuration = 4f;
    public GameObject burnTileAtkProp;
    public FAtkParam burnTileAtkPrm;
    public float atkRcvEnergy = 10;

    float lastBurnTime;

    float burnDurationOffset;

    /// <summary>
    /// The offset this script has added to the energy slider, kept so it can be taken back before a
    /// new one is applied.
    /// </summary>
    Vector3 appliedSliderOffset;

    /// <summary>
    /// Time.time when the current burn window began. It stays 0 until the energy first fills, which
    /// stops Update from burning before then.
    /// </summary>
    float beginBurnTime;

    [HideInInspector]
    public MagicCircleDot magicCircleDot;
    EnergyComponent energyComp;
    AIController aiCtrl;
    AIActionSpineAttack spineAttackAction;
    BuffComponent buffComp;
    int spineAtkId;

    void Awake()
    {
        magicCircleDot = GetComponent<MagicCircleDot>();
        energyComp = GetComponent<EnergyComponent>();
        aiCtrl = GetComponent<AIController>();
        spineAttackAction = aiCtrl.GetActionById(spineAtkId) as AIActionSpineAttack;
        spineAttackAction.OnSpawnAtkProp += OnSpineAttack;

        buffComp = GetComponent<BuffComponent>();
        buffComp.OnAddBuff += OnAddBuff;
        buffComp.OnRemoveBuff += OnRemoveBuff;

        magicCircleDot.OnActivateMagicCircle += OnMagicCircleActivate;
        magicCircleDot.OnDeactivateMagicCircle += OnMagicCircleDeactivate;
        magicCircleDot.OnSkillInsideCircle += OnSkillInSideMagicCircle;
        energyComp.OnEnergyFull += OnEnergyFull;
    }

    void OnDestroy()
    {
        if (spineAttackAction != null)
        {
            spineAttackAction.OnSpawnAtkProp -= OnSpineAttack;
        }
        buffComp.OnAddBuff -= OnAddBuff;
        buffComp.OnRemoveBuff -= OnRemoveBuff;
        magicCircleDot.OnActivateMagicCircle -= OnMagicCircleActivate;
        magicCircleDot.OnDeactivateMagicCircle -= OnMagicCircleDeactivate;
        magicCircleDot.OnSkillInsideCircle -= OnSkillInSideMagicCircle;
        energyComp.OnEnergyFull -= OnEnergyFull;
    }

    void OnDisable()
    {
        // Energy only charges while the circle is active, and disabling the tower stops it too.
        energyComp.enabled = false;
    }
    void OnAddBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_incBurnVal)
        {
            // Applied to both the spine attack and the burn tiles so the two stay in step. Removal
            // subtracts the same value.
            spineAttackAction.AtkPrm.buffVal += buff.val;
            burnTileAtkPrm.buffVal += buff.val;
        }
        else if (buff.id == EBuffId.cardbf_incBurnDuration)
        {
            spineAttackAction.AtkPrm.buffDuration += buff.val;
            burnTileAtkPrm.buffDuration += buff.val;
        }
        else if(buff.id == EBuffId.cardbf_incBurnTileDuration)
        {
            burnDurationOffset += buff.val;
        }
        else if(buff.id == EBuffId.cardbf_modBurnTileInterval)
        {
            burnIntervalMod *= buff.val;
        }
    }
    void OnRemoveBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_incBurnVal)
        {
            spineAttackAction.AtkPrm.buffVal -= buff.val;
            burnTileAtkPrm.buffVal -= buff.val;
        }
        else if (buff.id == EBuffId.cardbf_incBurnDuration)
        {
            spineAttackAction.AtkPrm.buffDuration -= buff.val;
            burnTileAtkPrm.buffDuration -= buff.val;
        }
        else if (buff.id == EBuffId.cardbf_incBurnTileDuration)
        {
            burnDurationOffset -= buff.val;
        }
        else if (buff.id == EBuffId.cardbf_modBurnTileInterval)
        {
            burnIntervalMod /= buff.val;
        }
    }
    void OnMagicCircleActivate(MagicCircleDot dot)
    {
        // Only the dot that led the activation shows and charges its energy.
        if(dot.leadActivateDot == magicCircleDot)
        {
            // Takes the previous offset off before adding the new one, so repeated activations
            // don't stack. The new offset places the slider one unit below the circle's centre.
            energyComp.SliderOffset -= appliedSliderOffset;
            appliedSliderOffset = magicCircleDot.magicCircle.position - transform.position + Vector3.down;
            energyComp.SliderOffset += appliedSliderOffset;
            energyComp.enabled = true;
        }
    }

    void OnMagicCircleDeactivate(MagicCircleDot dot)
    {
        energyComp.enabled = false;
    }

    void OnSkillInSideMagicCircle(PlayerSkill skill)
    {
        if(magicCircleDot.leadActivateDot &&
            magicCircleDot.leadActivateDot == magicCircleDot)
        {
            // Runs only when this dot is the lead, so it fills this tower's own energy by a full
            // MaxEnergy.
            magicCircleDot.leadActivateDot.GetComponent<EnergyComponent>()
                .ModEnergy(energyComp.MaxEnergy, true);
        }
    }

    void OnSpineAttack(AttackProp atkProp)
    {
        // Every spine attack gives atkRcvEnergy to whichever dot leads the activation, which may
        // belong to another tower.
        if(magicCircleDot.leadActivateDot)
        {
            magicCircleDot.leadActivateDot.GetComponent<EnergyComponent>()
                .ModEnergy(atkRcvEnergy);
        }
    }
    void OnEnergyFull()
    {
        // Drains the energy to zero and opens a burn window that lasts burnDuration +
        // burnDurationOffset seconds.
        energyComp.ModEnergy(-energyComp.Energy);
        beginBurnTime = Time.time;
    }
    void Update()
    {
        // With the default 4 s duration and a 1 s offset, tiles spawn for 5 s after the energy
        // fills, one every 0.3 * burnIntervalMod seconds.
        if (magicCircleDot && magicCircleDot.activatingDot.Count>0 &&
            beginBurnTime > 0 && Time.time - beginBurnTime < burnDuration + burnDurationOffset &&
            Time.time - lastBurnTime > burnInterval * burnIntervalMod)
        {
            // Picks a random point within 0.4 of the circle's x scale around its centre, shifted
            // half a unit down. A scale of 5 gives a radius of 2.
            var targetPos = magicCircleDot.magicCircle.position + (Vector3)UnityEngine.Random.insideUnitCircle * 
                (magicCircleDot.magicCircle.localScale.x * 0.4f) - Vector3.up * 0.5f;
            var tileCellTag = LandManager.Instance.GetCellTag(targetPos);
            // A point off Land skips this frame without updating lastBurnTime, so the next frame
            // tries a new point.
            if (tileCellTag != (int)ELayer.Land)
            {
                return;
            }
            var trans = GameManager.Instance.Spawn(burnTileAtkProp, targetPos);
            // Tiles deal an eighth of the spine attack's MDamage. The value is recomputed on each
            // spawn, so changes to the attack carry over.
            burnTileAtkPrm.MDamage = spineAttackAction.AtkPrm.MDamage * 0.125f;
            trans.GetComponent<AttackProp>()?.SetupAllProp(PlayerController.Instance.transform, burnTileAtkPrm);
            // A circle scale of 6 gives tiles a scale of 2.
            trans.localScale = magicCircleDot.magicCircle.localScale / 3f;
            lastBurnTime = Time.time;
        }
    }
}
