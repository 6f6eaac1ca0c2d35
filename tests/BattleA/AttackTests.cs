using UnityEngine;
using Xunit;

// B7: a tower searches its hit layers, plays its attack; the Spine "shoot" event spawns an AttackProp from the pool
// that flies to the target and takes HP off it through HPComponent.GetDamage.
[Collection("Engine")]
public class BattleAAttackTests
{
    [Fact]
    public void TowerFindsTheEnemyAndItsProjectileDamagesIt()
    {
        BattleFixture.Managers();
        BattleFixture.DormantBattleScene();
        var enemy = BattleFixture.Target("enemy", new Vector3(3, 0, 0), BattleFixture.EnemyLayer, 100);
        var outOfRange = BattleFixture.Target("far", new Vector3(0, 9, 0), BattleFixture.EnemyLayer, 100);
        var attack = new AIActionSpineAttack { AnimationName = "atk", AtkProp = BattleFixture.Arrow(), AtkPrm = new FAtkParam(0), MDmgMod = 0 };
        var tower = BattleFixture.Tower("tower", Vector3.zero, attack);
        AttackProp shot = null;
        attack.OnSpawnAtkProp += p => shot = p;

        Engine.Step(10);
        Assert.Same(enemy, tower.aiInfo.target);
        Assert.NotNull(shot);                          // fired on the animation's "shoot" event
        Engine.Step(20);
        Assert.Equal(80, enemy.HP, 3);                 // BaseAtk 20 × DmgMod 1, no armour, one hit
        Assert.Equal(100, outOfRange.HP);
        Assert.Empty(BattleFixture.Errors);
    }
}
