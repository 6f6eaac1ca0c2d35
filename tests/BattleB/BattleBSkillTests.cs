using System.Collections.Generic;
using UnityEngine;
using Xunit;

// B13 cast a player skill: PlayerSkill.BeginSkill starts the cooldown; SkillManager.Update ticks it while a wave runs;
// the all-enemy debuff skill slows every enemy of the wave; it ends after its duration, then the cooldown runs out.
[Collection("Engine")]
public class BattleBSkillTests
{
    [Fact]
    public void SlowAllEnemiesSkillSlowsTheWaveForItsDurationThenCoolsDown()
    {
        BattleBFixture.Managers();
        BattleBFixture.Buffs(new FBuff { id = EBuffId.basebf_moveSpdMod, val = 0.5f, duration = 999f });
        var wm = new GameObject("WaveManager").AddComponent<WaveManager>();
        var sm = new GameObject("SkillManager").AddComponent<SkillManager>();
        var enemy = BattleBFixture.Prefab("enemy");
        var hp = enemy.AddComponent<HPComponent>();
        hp.MaxHP = 100; hp.bHideSlider = true;
        enemy.AddComponent<BuffComponent>();
        var ai = enemy.AddComponent<AIController>();
        enemy.SetActive(true);
        wm.WaveCount = 1;
        wm.WaveEnemyDict[1] = new List<Transform> { enemy.transform };

        var skill = new PlayerSkillAllEnemyDebuff { coolDown = new ModableValue { baseValue = 2f }, duration = 1f };
        skill.buffList.Add(new FBuffOvrdInfo { id = EBuffId.basebf_moveSpdMod });
        sm.SkillDict[ESkillId.ps_plsThunder] = skill;
        Assert.True(sm.AddSkill(ESkillId.ps_plsThunder));
        Assert.True(skill.AbleToCast());

        skill.BeginSkill();
        Assert.False(skill.AbleToCast());
        Engine.Step(10);
        Assert.Equal(0.5f, ai.MoveSpeedMod, 3);
        Engine.Step(60);                                        // past the 1 s duration
        Assert.False(skill.bActive);
        Assert.True(skill.bCooldown);

        wm.breaking = true;                                     // the cooldown only runs during a wave
        Engine.Step(120);
        Assert.True(skill.bCooldown);
        wm.breaking = false;
        Engine.Step(60);
        Assert.False(skill.bCooldown);
        Assert.True(skill.AbleToCast());
    }
}
