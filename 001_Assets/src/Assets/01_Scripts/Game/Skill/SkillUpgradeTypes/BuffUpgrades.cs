/*
 * Defines skill upgrade options: SkillUpgradeOption subclasses that cast targetSkill to the
 * concrete skill type they are written for and edit its tuning fields. Every Upgrade that
 * completes, including its early-return paths, ends by calling base.Upgrade. Most classes pair
 * Upgrade with GetCurrentValue and GetUpgradedValue, which compute the same formula without
 * writing anything, so a preview can show before and after values. GetUpgradeOnceValue returns the
 * per-upgrade amounts as an object array, some scaled by 100 to read as percentages. Repeated
 * upgrades apply to values that earlier upgrades already changed, so they stack.
 */
using Cysharp.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine;
/// <summary>
/// Scales and then offsets one numeric value on whichever supported skill type targetSkill is. For
/// suicide skills that value is explosionMultiplier and tgtEffectIndex is ignored. For the other
/// types the index selects an entry in the buff or effect list and must be valid there.
/// </summary>
public class BuffValUpgrade : SkillUpgradeOption
{
    /// <summary>
    /// valMultiplier defaults to 1 and valOffset to 0, so an option that sets only one of them
    /// leaves the other step neutral.
    /// </summary>
    public float valMultiplier = 1;
    [Tooltip("target buff's index in skill effects")]
    public int tgtEffectIndex;
    public float valOffset;

    /// <summary>
    /// When nonzero, valueForUI replaces both entries returned by GetUpgradeOnceValue.
    /// </summary>
    public float valueForUI;

    public override void Upgrade()
    {
        // Type tests run in order and only the first match is edited. A skill of none of these
        // types gets no change, but base.Upgrade still runs. The multiply comes before the add:
        // ovrdVal 10 with multiplier 1.5 and offset 2 becomes 10 * 1.5 + 2 = 17, not 18. The
        // PlayerSkillPlaceSkill branch also marks its effect active, so it can switch on an
        // inactive effect.
        if (targetSkill is PlayerSkillSuicide) 
        {
            (targetSkill as PlayerSkillSuicide).explosionMultiplier *= valMultiplier;
            (targetSkill as PlayerSkillSuicide).explosionMultiplier += valOffset;
        }
        else if (targetSkill is PlayerSkillAllEnemyDebuff) 
        {
            var sklDbf = targetSkill as PlayerSkillAllEnemyDebuff;
            sklDbf.buffList[tgtEffectIndex].ovrdVal *= valMultiplier;
            sklDbf.buffList[tgtEffectIndex].ovrdVal += valOffset;
        }
        else if (targetSkill is PlayerSkillHomebaseGuard) 
        {
            (targetSkill as PlayerSkillHomebaseGuard).SkillBuffs[tgtEffectIndex].ovrdVal *= valMultiplier;
            (targetSkill as PlayerSkillHomebaseGuard).SkillBuffs[tgtEffectIndex].ovrdVal += valOffset;
        }
        else if (targetSkill is PlayerSkillPlaceSkill)
        {
            (targetSkill as PlayerSkillPlaceSkill).SkillEffects[tgtEffectIndex].active = true;
            (targetSkill as PlayerSkillPlaceSkill).SkillEffects[tgtEffectIndex].atkParam.buffVal *= valMultiplier;
            (targetSkill as PlayerSkillPlaceSkill).SkillEffects[tgtEffectIndex].atkParam.buffVal += valOffset;
        }
        base.Upgrade();
    }

    public override object[] GetUpgradeOnceValue()
    {
        // Normally returns [offset, multiplier]. With valueForUI = 5 it returns [5, 5] whatever
        // the real numbers are.
        return new object[]{ valueForUI == 0?valOffset: valueForUI, valueForUI == 0?valMultiplier: valueForUI };
    }
    protected override float GetCurrentValue()
    {
        // The value stays 0 when targetSkill matches none of the four types, so the preview then
        // shows 0.
        float value = 0;
        if (targetSkill is PlayerSkillSuicide)
        {
            value = (targetSkill as PlayerSkillSuicide).explosionMultiplier;
        }
        else if (targetSkill is PlayerSkillAllEnemyDebuff)
        {
            value = (targetSkill as PlayerSkillAllEnemyDebuff).buffList[tgtEffectIndex].ovrdVal;
        }
        else if (targetSkill is PlayerSkillHomebaseGuard)
        {
            value = (targetSkill as PlayerSkillHomebaseGuard).SkillBuffs[tgtEffectIndex].ovrdVal;
        }
        else if (targetSkill is PlayerSkillPlaceSkill)
        {
            value = (targetSkill as PlayerSkillPlaceSkill).SkillEffects[tgtEffectIndex].atkParam.buffVal;
        }
        return value;
    }

    protected override float GetUpgradedValue()
    {
        // Mirrors Upgrade's multiply-then-add formula on the current value without writing it
        // back. Keep the two in step when changing either one.
        float value = 0;
        if (targetSkill is PlayerSkillSuicide)
        {
            value = (targetSkill as PlayerSkillSuicide).explosionMultiplier * valMultiplier + valOffset;
        }
        else if (targetSkill is PlayerSkillAllEnemyDebuff)
        {
            value = (targetSkill as PlayerSkillAllEnemyDebuff).buffList[tgtEffectIndex].ovrdVal * valMultiplier + valOffset;
        }
        else if (targetSkill is PlayerSkillHomebaseGuard)
        {
            value = (targetSkill as PlayerSkillHomebaseGuard).SkillBuffs[tgtEffectIndex].ovrdVal * valMultiplier + valOffset;
        }
        else if (targetSkill is PlayerSkillPlaceSkill)
        {
            value = (targetSkill as PlayerSkillPlaceSkill).SkillEffects[tgtEffectIndex].atkParam.buffVal * valMultiplier + valOffset;
        }
        return value;
    }
}
/// <summary>
/// Applies one duration change to every effect of a PlayerSkillPlaceSkill. targetSkill must be that
/// type, because the as-cast yields null otherwise and the loop throws. Unlike BuffDurationUpgrade,
/// it does not mark effects active.
/// </summary>
public class AllBuffDurationUpgrade : SkillUpgradeOption {
    public float durationMultiplier = 1;
    public float durationOffset;
    /// <summary>
    /// When true, an effect whose autoDespawnTime is already above 0 has it reset to the new
    /// buffDuration. Effects at 0 or below keep theirs.
    /// </summary>
    public bool updateAtkPropAutoDespawnTime;
    public override void Upgrade()
    {
        var targetSkillPlaceSkill = targetSkill as PlayerSkillPlaceSkill;
        for (int i = 0; i < targetSkillPlaceSkill.SkillEffects.Count; i++)
        {
            // Example: effect durations 2 and 4, with multiplier 1.5 and offset 1, become 4 and 7.
            targetSkillPlaceSkill.SkillEffects[i].atkParam.buffDuration *= durationMultiplier;
            targetSkillPlaceSkill.SkillEffects[i].atkParam.buffDuration += durationOffset;
            if (targetSkillPlaceSkill.SkillEffects[i].atkParam.autoDespawnTime > 0 && updateAtkPropAutoDespawnTime)
            {
                targetSkillPlaceSkill.SkillEffects[i].atkParam.autoDespawnTime = targetSkillPlaceSkill.SkillEffects[i].atkParam.buffDuration;
            }
        }
        base.Upgrade();
    }

    public override object[] GetUpgradeOnceValue()
    {
        return new object[] { durationOffset, durationMultiplier };
    }

    protected override float GetCurrentValue()
    {
        var targetSkillPlaceSkill = targetSkill as PlayerSkillPlaceSkill;
        float value = 0;
        for (int i = 0; i < targetSkillPlaceSkill.SkillEffects.Count; i++)
        {
            value += targetSkillPlaceSkill.SkillEffects[i].atkParam.buffDuration;
        }
        // Previews the average duration across all effects. Durations 2 and 4 give 3 here, and
        // GetUpgradedValue gives (4 + 7) / 2 = 5.5. With no effects, the float division is 0 / 0
        // and yields NaN.
        value /= targetSkillPlaceSkill.SkillEffects.Count;
        return value;
    }

    protected override float GetUpgradedValue()
    {
        var targetSkillPlaceSkill = targetSkill as PlayerSkillPlaceSkill;
        float value = 0;
        for (int i = 0; i < targetSkillPlaceSkill.SkillEffects.Count; i++)
        {
            value += targetSkillPlaceSkill.SkillEffects[i].atkParam.buffDuration * durationMultiplier + durationOffset;
        }
        value /= targetSkillPlaceSkill.SkillEffects.Count;
        return value;
    }
}
/// <summary>
/// Edits only SkillEffects[tgtEffectIndex]. It first marks that effect active, so an upgrade can
/// enable an effect that started inactive.
/// </summary>
public class BuffDurationUpgrade : SkillUpgradeOption
{
    public float durationMultiplier = 1;
    [Tooltip("target buff's index in skill effects")]
    public int tgtEffectIndex;
    public float durationOffset;
    public bool updateAtkPropAutoDespawnTime;
    public override void Upgrade()
    {
        var targetSkillPlaceSkill = targetSkill as PlayerSkillPlaceSkill;
        targetSkillPlaceSkill.SkillEffects[tgtEffectIndex].active = true;
        targetSkillPlaceSkill.SkillEffects[tgtEffectIndex].atkParam.buffDuration *= durationMultiplier;
        targetSkillPlaceSkill.SkillEffects[tgtEffectIndex].atkParam.buffDuration += durationOffset;
        // The despawn sync uses the duration just updated: 3 * 2 + 0 = 6 becomes the new
        // autoDespawnTime.
        if (targetSkillPlaceSkill.SkillEffects[tgtEffectIndex].atkParam.autoDespawnTime > 0 && updateAtkPropAutoDespawnTime)
        {
            targetSkillPlaceSkill.SkillEffects[tgtEffectIndex].atkParam.autoDespawnTime = targetSkillPlaceSkill.SkillEffects[tgtEffectIndex].atkParam.buffDuration;
        }
        base.Upgrade();
    }

    public override object[] GetUpgradeOnceValue()
    {
        return new object[] { durationOffset, durationMultiplier };
    }

    protected override float GetCurrentValue()
    {
        var targetSkillPlaceSkill = targetSkill as PlayerSkillPlaceSkill;
        return targetSkillPlaceSkill.SkillEffects[tgtEffectIndex].atkParam.buffDuration;
    }

    protected override float GetUpgradedValue()
    {
        var targetSkillPlaceSkill = targetSkill as PlayerSkillPlaceSkill;
        return targetSkillPlaceSkill.SkillEffects[tgtEffectIndex].atkParam.buffDuration * durationMultiplier + durationOffset;
    }
}
/// <summary>
/// Works on any skill, because durationScale is reached through the base skill type. Picks
/// compound, so two picks of 0.9 leave 0.81 of the starting scale. The previews fall back to the
/// base class.
/// </summary>
public class DurationScale : SkillUpgradeOption
{
    /// <summary>
    /// Has no initializer, so a value left at 0 makes durationScale 0 after one upgrade.
    /// </summary>
    public float durationScale;

    public override void Upgrade()
    {
        targetSkill.durationScale *= durationScale;
        base.Upgrade();
    }
}
/// <summary>
/// Compounds buffValueScale on a PlayerSkillPlaceSkill only. Any other skill type is left
/// untouched.
/// </summary>
public class AllBuffValueScale : SkillUpgradeOption
{
    public float buffValueScale;

    public override void Upgrade()
    {
        if (targetSkill is PlayerSkillPlaceSkill)
        {
            (targetSkill as PlayerSkillPlaceSkill).buffValueScale *= buffValueScale;
        }
        base.Upgrade();
    }
}
/// <summary>
/// Adds an absolute probability to one effect and marks it active. GetUpgradeOnceValue shows it as
/// a percentage, so 0.15 displays as 15.
/// </summary>
public class BuffPossibilityUpgrade : SkillUpgradeOption {
    [Tooltip("target buff's index in skill effects")]
    public int tgtEffectIndex;
    public float possibilityOffset;

    public override void Upgrade()
    {
        var targetSkillPlaceSkill = targetSkill as PlayerSkillPlaceSkill;
        targetSkillPlaceSkill.SkillEffects[tgtEffectIndex].active = true;
        targetSkillPlaceSkill.SkillEffects[tgtEffectIndex].atkParam.buffPsblty += possibilityOffset;

        base.Upgrade();
    }

    public override object[] GetUpgradeOnceValue()
    {
        return new object[] { possibilityOffset * 100 };
    }
}
/// <summary>
/// Compounds reviveTimeMultiplier on a PlayerSkillSuicide, and GetUpgradeOnceValue reports the cut.
/// With timeMultiplier 0.8 it reports (1 - 0.8) * 100 = 20, and a skill at 1.0 previews 1.0 then
/// 0.8.
/// </summary>
public class ReviveTimeUpgrade : SkillUpgradeOption {
    public float timeMultiplier;

    public override void Upgrade()
    {
        (targetSkill as PlayerSkillSuicide).reviveTimeMultiplier *= timeMultiplier;
        base.Upgrade();
    }

    public override object[] GetUpgradeOnceValue()
    {
        return new object[] { (1 - timeMultiplier) * 100 };
    }

    protected override float GetCurrentValue()
    {
        return (targetSkill as PlayerSkillSuicide).reviveTimeMultiplier;
    }

    protected override float GetUpgradedValue()
    {
        return (targetSkill as PlayerSkillSuicide).reviveTimeMultiplier * timeMultiplier;
    }
}
/// <summary>
/// hpMultiplier is added to reviveHpPctgOffset, not multiplied into it: 0.1 on top of 0.2 gives
/// 0.3, and each upgrade is displayed as 10.
/// </summary>
public class ReviveHpUpgrade : SkillUpgradeOption {
    public float hpMultiplier;

    public override void Upgrade()
    {
        (targetSkill as PlayerSkillSuicide).reviveHpPctgOffset +=hpMultiplier;
        base.Upgrade();
    }

    public override object[] GetUpgradeOnceValue()
    {
        return new object[] { hpMultiplier * 100 };
    }

    protected override float GetCurrentValue()
    {
        return (targetSkill as PlayerSkillSuicide).reviveHpPctgOffset;
    }

    protected override float GetUpgradedValue()
    {
        return (targetSkill as PlayerSkillSuicide).reviveHpPctgOffset  + hpMultiplier;
    }
}
/// <summary>
/// Upgrade changes only a PlayerSkillPlaceTorch. The previews use a direct cast and throw
/// InvalidCastException for any other skill.
/// </summary>
public class TorchMaxHpUpgrade:SkillUpgradeOption
{
    public float hpOffset;

    public override void Upgrade()
    {
        if (targetSkill is PlayerSkillPlaceTorch spt)
        {
            spt.hpOffset += hpOffset;
        }
        base.Upgrade();
    }
    public override object[] GetUpgradeOnceValue()
    {
        return new object[] { hpOffset };
    }

    protected override float GetCurrentValue()
    {
        var spt = (PlayerSkillPlaceTorch)targetSkill;
        // Max HP comes from the HPComponent on the object PropManager returns for the skill's
        // itemId, plus the offset earlier upgrades have added. A base of 100 with 20 added
        // previews 120, and with hpOffset 10 the upgraded preview is 130.
        return PropManager.GetPropGO(spt.itemId).GetComponent<HPComponent>().MaxHP + spt.hpOffset;
    }

    protected override float GetUpgradedValue()
    {
        var spt = (PlayerSkillPlaceTorch)targetSkill;
        return PropManager.GetPropGO(spt.itemId).GetComponent<HPComponent>().MaxHP + spt.hpOffset + hpOffset;
    }
}
/// <summary>
/// Merges newBuff into a PlayerSkillAllEnemyDebuff's buffList, matching by id.
/// </summary>
public class AddBuffUpgrade : SkillUpgradeOption
{
    public FBuffOvrdInfo newBuff;
    public override void Upgrade()
    {
        if (targetSkill is PlayerSkillAllEnemyDebuff)
        {
            var sklDbf = targetSkill as PlayerSkillAllEnemyDebuff;
            // An id already in the list is strengthened in place by adding value, duration and
            // possibility, so picking the same buff twice stacks it rather than listing it twice.
            // An absent id goes through AddNew instead.
            var dbf = sklDbf.buffList.Find(b => b.id == newBuff.id);
            if (dbf == null)
            {
                sklDbf.buffList.AddNew(newBuff);
            }
            else
            {
                dbf.ovrdVal += newBuff.ovrdVal;
                dbf.ovrdDuration += newBuff.ovrdDuration;
                dbf.ovrdPossibility += newBuff.ovrdPossibility;
            }
        }
        base.Upgrade();
    }

    public override object[] GetUpgradeOnceValue()
    {
        // Possibility is scaled by 100 for display; value and duration are shown as stored.
        return new object[] { newBuff.ovrdVal, newBuff.ovrdDuration, newBuff.ovrdPossibility * 100 };
    }
}
/// <summary>
/// Carries three independent offsets for a PlayerSkillPlaceRoadBlocks. Any offset left at 0 adds
/// nothing.
/// </summary>
public class RoadblockUpgrade : SkillUpgradeOption
{
    public float dmgRtOffset;
    public int numOffset;
    public float hpPctgOffset;

    public override void Upgrade()
    {
        if (targetSkill is PlayerSkillPlaceRoadBlocks prb)
        {
            prb.dmgRtOffset += dmgRtOffset;
            prb.maxReadyNum += numOffset;
            // bCooldown is set only when the ready count grows, and it is never cleared here.
            if (numOffset > 0)
            {
                prb.bCooldown = true;
            }
            prb.hpOffset += hpPctgOffset;
        }
        base.Upgrade();
    }

    public override object[] GetUpgradeOnceValue()
    {
        // Rates are fractions shown as percentages, so dmgRtOffset 0.25 displays as 25. numOffset
        // is a plain count.
        return new object[] { dmgRtOffset * 100, hpPctgOffset * 100, numOffset };
    }
    protected override float GetCurrentValue()
    {
        float value = 0;
        var prb = (PlayerSkillPlaceRoadBlocks)targetSkill;
        // Previews only the first nonzero offset, checked in the order damage rate, ready count,
        // hp. An option that sets several shows just the damage rate, and one with all three at 0
        // previews 0.
        if (dmgRtOffset != 0)
        {
            value = prb.dmgRtOffset;
        }
        else if (numOffset != 0)
        {
            value = prb.maxReadyNum;
        }
        else if (hpPctgOffset != 0)
        {
            value = prb.hpOffset;
        }
        return value;
    }

    protected override float GetUpgradedValue()
    {
        float value = 0;
        var prb = (PlayerSkillPlaceRoadBlocks)targetSkill;
        if (dmgRtOffset != 0)
        {
            value = prb.dmgRtOffset + dmgRtOffset;
        }
        else if (numOffset != 0)
        {
            value = prb.maxReadyNum + numOffset;
        }
        else if (hpPctgOffset != 0)
        {
            value = prb.hpOffset + hpPctgOffset;
        }
        return value;
    }
}
public class RoadblockSpUpgrade : SkillUpgradeOption {
    public bool bomb;
    public int bdNum;
    public bool autoRcv;

    public override void Upgrade()
    {
        // Toggles special roadblock behaviours. If targetSkill is not a roadblock skill, only
        // base.Upgrade runs.
        var prb = targetSkill as PlayerSkillPlaceRoadBlocks;
        if (prb == null)
        {
            base.Upgrade();
            return;
        }
        // Turning on bomb also switches the skill's itemId to EPropId.pi_bomb.
        if (bomb)
        {
            prb.bomb = true;
            prb.itemId = EPropId.pi_bomb;
        }
        // bdNum replaces the current value rather than adding to it, and only values above 1 are
        // applied; 0 or 1 leaves it unchanged.
        if (bdNum > 1)
        {
            prb.bdNum = bdNum;
        }
        // autoRcv can only be turned on here. An option with it false never clears it.
        if (autoRcv) 
        {
            prb.autoRcv = autoRcv;
        }
        base.Upgrade();
    }
}
/// <summary>
/// Raises the place limit of a PlayerSkillPlaceItem, then invokes OnPlaceNumChange. The event fires
/// after the increment, so handlers read the new maxPlaceNum.
/// </summary>
public class MaxPlaceNumUpgrade : SkillUpgradeOption {
    public int num;
    public override void Upgrade()
    {
        var tsps = targetSkill as PlayerSkillPlaceItem;
        tsps.maxPlaceNum += num;
        tsps.OnPlaceNumChange?.Invoke();
        base.Upgrade();
    }
    public override object[] GetUpgradeOnceValue()
    {
        return new object[] { num };
    }
    protected override float GetCurrentValue()
    {
        return (targetSkill as PlayerSkillPlaceItem).maxPlaceNum;
    }

    protected override float GetUpgradedValue()
    {
        return (targetSkill as PlayerSkillPlaceItem).maxPlaceNum + num;
    }
}
/// <summary>
/// Same limit increase for the torch skill, but no OnPlaceNumChange is invoked here.
/// </summary>
public class TorchMaxPlaceNumUpgrade : SkillUpgradeOption {
    public int num;
    public override void Upgrade()
    {
        (targetSkill as PlayerSkillPlaceTorch).maxPlaceNum += num;
        base.Upgrade();
    }
    public override object[] GetUpgradeOnceValue()
    {
        return new object[] { num };
    }
    protected override float GetCurrentValue()
    {
        return (targetSkill as PlayerSkillPlaceTorch).maxPlaceNum;
    }

    protected override float GetUpgradedValue()
    {
        return (targetSkill as PlayerSkillPlaceTorch).maxPlaceNum + num;
    }
}
/// <summary>
/// Roadblock counterpart. A wrong skill type throws, because the as-cast result is used without a
/// null check.
/// </summary>
public class RoadblockMaxPlaceNumUpgrade : SkillUpgradeOption {
    public int num;
    public override void Upgrade()
    {
        (targetSkill as PlayerSkillPlaceRoadBlocks).maxPlaceNum += num;
        base.Upgrade();
    }

    public override object[] GetUpgradeOnceValue()
    {
        return new object[] { num };
    }
    protected override float GetCurrentValue()
    {
        return (targetSkill as PlayerSkillPlaceRoadBlocks).maxPlaceNum;
    }

    protected override float GetUpgradedValue()
    {
        return (targetSkill as PlayerSkillPlaceRoadBlocks).maxPlaceNum + num;
    }
}
/// <summary>
/// EPropId.none skips adding a trap, so such an option changes only twoCardPossibility. A real id
/// is added to pssbleTraps with 2 as its value.
/// </summary>
public class TrapDrawerUpgrade : SkillUpgradeOption {
    public EPropId trapId;
    public float twCrdpssbltyOffset;
    public override void Upgrade()
    {
        if (targetSkill is PlayerSkillTrapDrawer ptd)
        {
            if (trapId!= EPropId.none)
                ptd.pssbleTraps.Add(trapId, 2);
            ptd.twoCardPossibility += twCrdpssbltyOffset;
        }
        base.Upgrade();
    }

    public override object[] GetUpgradeOnceValue()
    {
        return new object[] { twCrdpssbltyOffset * 100 };
    }
}
/// <summary>
/// Routes valueOffset to one of three guard offsets chosen by upgradeType. UpgradeType.none changes
/// nothing.
/// </summary>
public class BaseGuardUpgrade : SkillUpgradeOption {
    public UpgradeType upgradeType;
    public float valueOffset;

    public override void Upgrade()
    {
        if (targetSkill is PlayerSkillHomebaseGuard pshg)
        {
            switch (upgradeType)
            {
                case UpgradeType.dmg:
                    pshg.guardAtkDmgOffset += valueOffset;
                    break;
                case UpgradeType.range:
                    // Range and target count are ints, so the float is truncated toward zero: 1.7
                    // adds 1 and 0.5 adds nothing.
                    pshg.guardAtkRangeOffset += (int)valueOffset;
                    break;
                case UpgradeType.tgtNum:
                    pshg.guardMaxTgtNumOffset += (int)valueOffset;
                    break;
            }
        }
        base.Upgrade();
    }

    public override object[] GetUpgradeOnceValue()
    {
        return new object[] { valueOffset };
    }
    public enum UpgradeType { none, dmg, range, tgtNum }
}
public class AirStrikeUpgrade : SkillUpgradeOption {
    public int airforceNumOffset;


    public override void Upgrade()
    {
        if (targetSkill is PlayerSkillAirStrike psas)
        {
            psas.airforceNum += airforceNumOffset;
        }
        base.Upgrade();
    }

    public override object[] GetUpgradeOnceValue()
    {
        return new object[] { airforceNumOffset };
    }
}
/// <summary>
/// Compounds reviveTimeOvrdVal. The default multiplier of 1 leaves it unchanged.
/// </summary>
public class SuicideReviveTimeUpgrade : SkillUpgradeOption {

    public float reviveTimeOvrdValMultiplier = 1;
    public override void Upgrade()
    {
        if (targetSkill is PlayerSkillSuicide pss)
        {
            pss.reviveTimeOvrdVal *= reviveTimeOvrdValMultiplier;
        }
        base.Upgrade();
    }

    public override object[] GetUpgradeOnceValue()
    {
        return new object[] { (1 - reviveTimeOvrdValMultiplier) * 100 };
    }
    protected override float GetCurrentValue()
    {
        var pss = targetSkill as PlayerSkillSuicide;
        // The preview includes reviveTimeOvrdValScale, which Upgrade leaves alone. Values 10 and
        // 0.5 show 5, and a multiplier of 0.8 previews 4, listed as a 20 percent cut.
        return  pss.reviveTimeOvrdVal * pss.reviveTimeOvrdValScale;
    }

    protected override float GetUpgradedValue()
    {
        var pss = targetSkill as PlayerSkillSuicide;
        return pss.reviveTimeOvrdVal * pss.reviveTimeOvrdValScale * reviveTimeOvrdValMultiplier;
    }
}
/// <summary>
/// Upgrade tolerates a wrong skill type by running base.Upgrade and returning. The previews
/// dereference the as-cast result directly, so they throw in that case; the Reinforcement upgrades
/// below follow the same pattern.
/// </summary>
public class SuicideDmgUpgrade : SkillUpgradeOption {
    public float explosionMultiplierOffset;

    public override void Upgrade()
    {
        var tsS = targetSkill as PlayerSkillSuicide;
        if (tsS == null) 
        {
            base.Upgrade();
            return;
        }
        tsS.explosionMultiplier += explosionMultiplierOffset;

        base.Upgrade();
    }

    public override object[] GetUpgradeOnceValue()
    {
        return new object[] { explosionMultiplierOffset };
    }
    protected override float GetCurrentValue()
    {
        var s = targetSkill as PlayerSkillSuicide;
        return s.explosionMultiplier;
    }

    protected override float GetUpgradedValue()
    {
        var s = targetSkill as PlayerSkillSuicide;
        return s.explosionMultiplier + explosionMultiplierOffset;
    }
}
public class SuicideDmgByShieldUpgrade : SkillUpgradeOption {
    public float dmgScaleByShield;
    public override void Upgrade()
    {
        var tsS = targetSkill as PlayerSkillSuicide;
        if (tsS == null)
        {
            base.Upgrade();
            return;
        }
        tsS.dmgByShieldMultiplier += dmgScaleByShield;

        base.Upgrade();
    }

    public override object[] GetUpgradeOnceValue()
    {
        return new object[] { dmgScaleByShield };
    }
    protected override float GetCurrentValue()
    {
        var s = targetSkill as PlayerSkillSuicide;
        return s.dmgByShieldMultiplier;
    }

    protected override float GetUpgradedValue()
    {
        var s = targetSkill as PlayerSkillSuicide;
        return s.dmgByShieldMultiplier + dmgScaleByShield;
    }
}
/// <summary>
/// One offset lengthens both the duplicate and the shield buffs. The previews show only
/// DuplicateBf's duration, which matches ShieldBf's only if the two started equal.
/// </summary>
public class ReinforcementDurUpgrade : SkillUpgradeOption {
    public float durationOffset;
    public override void Upgrade()
    {
        var skill = targetSkill as PlayerSkillReinforcement;
        if (skill == null)
        {
            base.Upgrade();
            return;
        }
        skill.DuplicateBf.ovrdDuration += durationOffset;
        skill.ShieldBf.ovrdDuration += durationOffset;
        base.Upgrade();
    }

    public override object[] GetUpgradeOnceValue()
    {
        return new object[] { durationOffset };
    }
    protected override float GetCurrentValue()
    {
        var s = targetSkill as PlayerSkillReinforcement;
        return s.DuplicateBf.ovrdDuration;
    }

    protected override float GetUpgradedValue()
    {
        var s = targetSkill as PlayerSkillReinforcement;
        return s.DuplicateBf.ovrdDuration + durationOffset;
    }
}
/// <summary>
/// Raises only DuplicateBf's value; ShieldBf's value has its own option.
/// </summary>
public class ReinforcementValUpgrade : SkillUpgradeOption {
    public float inheritValOffset;
    public override void Upgrade()
    {
        var skill = targetSkill as PlayerSkillReinforcement;
        if (skill == null)
        {
            base.Upgrade();
            return;
        }
        skill.DuplicateBf.ovrdVal += inheritValOffset;
        base.Upgrade();
    }

    public override object[] GetUpgradeOnceValue()
    {
        return new object[] { inheritValOffset };
    }
    protected override float GetCurrentValue()
    {
        var s = targetSkill as PlayerSkillReinforcement;
        return s.DuplicateBf.ovrdVal;
    }

    protected override float GetUpgradedValue()
    {
        var s = targetSkill as PlayerSkillReinforcement;
        return s.DuplicateBf.ovrdVal + inheritValOffset;
    }
}
public class ReinforcementMaxCountUpgrade : SkillUpgradeOption {
    public int maxCountOffset;
    public override void Upgrade()
    {
        var skill = targetSkill as PlayerSkillReinforcement;
        if (skill == null)
        {
            base.Upgrade();
            return;
        }
        skill.maxCount += maxCountOffset;
        base.Upgrade();
    }

    public override object[] GetUpgradeOnceValue()
    {
        return new object[] { maxCountOffset };
    }
    protected override float GetCurrentValue()
    {
        var s = targetSkill as PlayerSkillReinforcement;
        return s.maxCount;
    }

    protected override float GetUpgradedValue()
    {
        var s = targetSkill as PlayerSkillReinforcement;
        return s.maxCount + maxCountOffset;
    }
}
public class ReinforcementShieldUpgrade : SkillUpgradeOption {
    public float shieldOffset;
    public override void Upgrade()
    {
        var skill = targetSkill as PlayerSkillReinforcement;
        if (skill == null)
        {
            base.Upgrade();
            return;
        }
        skill.ShieldBf.ovrdVal += shieldOffset;
        base.Upgrade();
    }

    public override object[] GetUpgradeOnceValue()
    {
        return new object[] { shieldOffset  };
    }
    protected override float GetCurrentValue()
    {
        var s = targetSkill as PlayerSkillReinforcement;
        return s.ShieldBf.ovrdVal;
    }

    protected override float GetUpgradedValue()
    {
        var s = targetSkill as PlayerSkillReinforcement;
        return s.ShieldBf.ovrdVal + shieldOffset;
    }
}
public class IntervalUpgrade : SkillUpgradeOption {
    public float intervalOffset;
    public float intervalMultiplier = 1;

    public override void Upgrade()
    {
        var tsS = targetSkill as PlayerSkillPlaceSkill;
        // Multiplies the interval and then subtracts the offset, so a positive intervalOffset
        // shortens it: 10 * 0.9 - 1 = 8.
        tsS.interval = tsS.interval * intervalMultiplier  - intervalOffset;
        base.Upgrade();
    }

    public override object[] GetUpgradeOnceValue()
    {
        return new object[] { intervalOffset ,intervalMultiplier };
    }
    protected override float GetCurrentValue()
    {
        var s = targetSkill as PlayerSkillPlaceSkill;
        return s.interval;
    }

    protected override float GetUpgradedValue()
    {
        var s = targetSkill as PlayerSkillPlaceSkill;
        return s.interval * intervalMultiplier - intervalOffset;
    }
}
/// <summary>
/// Each upgrade adds exactly one extra activation to a PlayerSkillStarDrop. Because the step is
/// fixed, GetUpgradeOnceValue returns 1 and the preview adds 1.
/// </summary>
public class MagicCircleActivateTimesUpgrade : SkillUpgradeOption
{
    public override void Upgrade()
    {
        var skill = targetSkill as PlayerSkillStarDrop;
        skill.extraMagicCircleActivateTimes++;
        base.Upgrade();
    }

    public override object[] GetUpgradeOnceValue()
    {
        return new object[] { 1 };
    }
    protected override float GetCurrentValue()
    {
        var skill = targetSkill as PlayerSkillStarDrop;
        return skill.extraMagicCircleActivateTimes;
    }

    protected override float GetUpgradedValue()
    {
        var skill = targetSkill as PlayerSkillStarDrop;
        return skill.extraMagicCircleActivateTimes+1;
    }
}
