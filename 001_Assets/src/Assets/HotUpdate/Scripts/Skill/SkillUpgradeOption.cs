/*
 * Base class for skill upgrade options. InitUpgrade binds the option to a skill and takes its
 * index in that skill's possible-upgrade list. Upgrade and Downgrade change currentCount and copy
 * it into the skill manager's per-skill count array at that index. Subclasses supply the current
 * and upgraded values, which GetValueChangeInfo turns into a short text in the chosen value style.
 */
using UnityEngine;
using I2.Loc;

public class SkillUpgradeOption
{
    public float weight = 1f;
    /// <summary>
    /// <para>meant to record target skill, current level and upgrades info</para>
    /// <para>effect should actually take effect with given value </para>
    /// </summary>

    public int upgradeIndex;
    public int currentCount;

    public PlayerSkill targetSkill;
    public int price;
    /// <summary>
    /// <para>0 or minus means no limit</para>
    /// </summary>
    [Tooltip("0 or minus means no limit")]
    public int maxStack;
    public bool spUpgrade;
    public bool muteUgInfo;

    public enum UpgradeValType
    {
        none,
        second,
        percentage,
        hideVal,
        multiplier
    }
    public UpgradeValType valueType;

    public virtual void InitUpgrade(PlayerSkill tgtSkill)
    {
        targetSkill = tgtSkill;
        // Children of a MultipleUpgrade are not in the list, so IndexOf gives -1 for them until
        // the parent overwrites upgradeIndex before each step.
        upgradeIndex = targetSkill.pssblUpgrades.IndexOf(this);
    }

    public virtual void Upgrade()
    {
        currentCount++;
        if (SkillManager.Instance.SkillIdWithUpgradeNumDict.TryGetValue(targetSkill.id, out int[] nums))
        {
            // The count is copied only when the skill has an entry and the index is within its
            // array; otherwise only the local count changes.
            if (upgradeIndex < nums.Length)
            {
                SkillManager.Instance.SkillIdWithUpgradeNumDict[targetSkill.id][upgradeIndex] = currentCount;
            }
        }
    }

    public virtual void Downgrade()
    {
        currentCount--;
        if (SkillManager.Instance.SkillIdWithUpgradeNumDict.TryGetValue(targetSkill.id, out int[] nums))
        {
            if (upgradeIndex < nums.Length)
            {
                SkillManager.Instance.SkillIdWithUpgradeNumDict[targetSkill.id][upgradeIndex] = currentCount;
            }
        }
    }

    public virtual object[] GetUpgradeOnceValue()
    {
        // The default is a one-element array holding null.
        return new object[1];
    }

    protected virtual float GetCurrentValue()
    {
        return 0f;
    }

    protected virtual float GetUpgradedValue()
    {
        return 0f;
    }

    public virtual string GetValueChangeInfo()
    {
        if (muteUgInfo)
        {
            return "";
        }

        string ans = null;
        float oldVal = GetCurrentValue();
        float newVal = GetUpgradedValue();
        float oldValRound = Mathf.Round(oldVal * 10f) / 10f;
        float newValRound = Mathf.Round(newVal * 10f) / 10f;
        // Equality is tested on the unrounded values, so 1.04 → 1.02 still prints (1→1).
        if (oldVal == newVal)
        {
            ans = "";
        }
        else if (valueType == UpgradeValType.hideVal)
        {
            ans = "";
        }
        else if (valueType == UpgradeValType.second)
        {
            var str = LocalizationManager.GetTranslation("UI/Second");
            ans = $"({oldValRound} {str}→{newValRound} {str})";
        }
        else if (valueType == UpgradeValType.percentage)
        {
            // Percentages are stored as fractions and shown with one decimal, so 0.125 prints
            // 12.5%.
            ans = $"({Mathf.Round(oldVal * 1000f) / 10f}%→{Mathf.Round(newVal * 1000f) / 10f}%)";
        }
        else if (valueType == UpgradeValType.multiplier)
        {
            ans = $"(x{oldValRound}→x{newValRound})";
        }
        else
        {
            ans = $"({oldValRound}→{newValRound})";
        }

        return ans;
    }
}
