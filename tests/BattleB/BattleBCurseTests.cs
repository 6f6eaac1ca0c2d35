using System.Collections.Generic;
using UnityEngine;
using Xunit;

// B19 curses: CurseManager.AddCurse begins each mod; the enemy-speed curse buffs every enemy the wave spawns
// (WaveManager.OnSpawnEnemy) until the curses are cleared.
[Collection("Engine")]
public class BattleBCurseTests
{
    [Fact]
    public void SpeedCurseBuffsEnemiesSpawnedWhileItLasts()
    {
        BattleBFixture.Managers();
        var wm = new GameObject("WaveManager").AddComponent<WaveManager>();
        var cm = new GameObject("CurseManager").AddComponent<CurseManager>();
        wm.WaveCount = 2;
        var first = BattleBFixture.Unit("enemy1", 100).GetComponent<BuffComponent>();
        var second = BattleBFixture.Unit("enemy2", 100).GetComponent<BuffComponent>();

        var curse = new Curse { waveRemain = 1, curseMods = new List<CurseMod> { new EnemySpdMod { spdMod = 1.5f } } };
        cm.AddCurse(curse);
        Assert.Equal(2, curse.beginWave);
        wm.OnSpawnEnemy?.Invoke(first.transform);
        Assert.Equal(1.5f, Assert.Single(first.InBuff, b => b.id == EBuffId.basebf_moveSpdMod).val);

        cm.ClearCurse();
        Assert.Empty(cm.currentCurses);
        wm.OnSpawnEnemy?.Invoke(second.transform);
        Assert.Empty(second.InBuff);
    }
}
