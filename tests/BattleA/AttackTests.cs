using UnityEngine;
using Xunit;
using Xunit.Abstractions;

// B7: a tower searches its hit layers, plays its attack; the Spine "shoot" event spawns an AttackProp that flies to
// the target and takes HP off it.
[Collection("Engine")]
public class BattleAAttackTests
{
    readonly ITestOutputHelper output;
    public BattleAAttackTests(ITestOutputHelper output) { this.output = output; }

    [Fact]
    public void TowerFindsTheEnemyAndItsProjectileDamagesIt()
    {
        BattleFixture.Managers();
        const int enemyLayer = 9;
        var enemy = BattleFixture.Target("enemy", new Vector3(3, 0, 0), enemyLayer, 100);

        var arrow = Engine.Prefab("arrow");
        arrow.AddComponent<Rigidbody2D>();
        arrow.AddComponent<CircleCollider2D>().isTrigger = true;
        arrow.AddComponent<AttackProp>();

        var attack = new AIActionSpineAttack { AnimationName = "atk", AtkProp = arrow, AtkPrm = new FAtkParam(0) };
        var tower = BattleFixture.Unit("tower", Vector3.zero,
            BattleFixture.Row(new AIRequirement[] { new AIRequireNoTarget() }, new AIActionSearchTarget()),
            BattleFixture.Row(new AIRequirement[] { new AIRequireNoTarget { bOpposite = true } }, attack));
        tower.HitLayers = 1 << enemyLayer;
        tower.AtkRange = new Vector3(8, 8, 0);
        tower.BaseAtk = 20;
        BattleFixture.Skeleton(tower.gameObject);
        tower.gameObject.SetActive(false); tower.gameObject.SetActive(true);

        Engine.Step(120);
        foreach (var e in BattleFixture.Errors) output.WriteLine(e);
        Assert.Same(enemy, tower.aiInfo.target);
        Assert.True(enemy.HP < 100);
    }
}
