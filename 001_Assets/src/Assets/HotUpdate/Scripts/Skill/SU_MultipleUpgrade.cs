/*
 * Upgrade that bundles several options and applies them together. It initializes each child
 * against the same skill, hands its own upgrade index to each child on every step, concatenates
 * their once-values, and joins their change texts.
 */
using System.Collections.Generic;
using UnityEngine;

public class MultipleUpgrade : SkillUpgradeOption
{
    public SkillUpgradeOption[] skillUpgrades;

    public override void InitUpgrade(PlayerSkill tgtSkill)
    {
        base.InitUpgrade(tgtSkill);

        foreach (var upgrade in skillUpgrades)
        {
            upgrade.InitUpgrade(tgtSkill);
        }
    }

    public override void Upgrade()
    {
        // Counts its own step without calling base.Upgrade, so only the children write to the
        // skill manager's upgrade counts.
        currentCount++;

        foreach (var upgrade in skillUpgrades)
        {
            upgrade.upgradeIndex = upgradeIndex;
            upgrade.Upgrade();
        }
    }

    public override object[] GetUpgradeOnceValue()
    {
        List<object> result = new List<object>();
        foreach (var skillUpgrade in skillUpgrades)
        {
            foreach (var obj in skillUpgrade.GetUpgradeOnceValue())
            {
                result.Add(obj);
            }
        }

        return result.ToArray();
    }

    public override string GetValueChangeInfo()
    {
        string ans = "";
        for (int i = 0; i < skillUpgrades.Length; i++)
        {
            SkillUpgradeOption opt = skillUpgrades[i];
            ans += opt.GetValueChangeInfo();
            // A comma is added only when the next child is not muted, so a muted child, which
            // returns empty text, leaves no extra separator.
            if (i < skillUpgrades.Length - 1 && !skillUpgrades[i + 1].muteUgInfo)
            {
                ans += ",";
            }
        }

        return ans;
    }
}
