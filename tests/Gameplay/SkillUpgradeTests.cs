using UnityEngine;
using Xunit;

// B14 upgrade a skill: SkillManager.UpgradeSkill -> PlayerSkill.UpgradeByIndex -> CDUpgrade on the skill's ModableValue cooldown.
[Collection("Engine")]
public class SkillUpgradeTests
{
    [Fact]
    public void CooldownUpgradeShortensTheCooldownAsItsPreviewSaid()
    {
        Engine.Reset();
        var sm = new GameObject("SkillManager").AddComponent<SkillManager>();
        var skill = new PlayerSkill { coolDown = new ModableValue { baseValue = 10f } };
        var upgrade = new CDUpgrade { cdMultiplier = 0.5f, cdOffset = -1f };
        skill.pssblUpgrades.Add(upgrade);
        sm.SkillDict[ESkillId.ps_plsThunder] = skill;
        sm.SkillList.Add(skill);
        sm.SkillIdWithUpgradeNumDict[ESkillId.ps_plsThunder] = new int[1];
        upgrade.InitUpgrade(skill);
        Assert.Equal("(10→4)", upgrade.GetValueChangeInfo());

        sm.UpgradeSkill(ESkillId.ps_plsThunder, 0);

        Assert.Equal(4f, (float)skill.coolDown);
        Assert.Equal(1, sm.SkillIdWithUpgradeNumDict[ESkillId.ps_plsThunder][0]);
        skill.BeginSkill();
        Assert.Equal(4f, skill.lastUseTime);
        Assert.False(skill.AbleToCast());
    }
}
