using UnityEngine;
using Xunit;

// B8: a card MonoBehaviour hooks its tower's attack action and buffs. The crossbow tower's extra-arrow card buff makes
// every shot spawn parallel arrows beside the first.
[Collection("Engine")]
public class BattleACardTests
{
    [Fact]
    public void CrossbowerCardBuffAddsParallelArrowsToEachShot()
    {
        BattleFixture.Managers();
        BattleFixture.DormantBattleScene();
        var enemy = BattleFixture.Target("enemy", new Vector3(3, 0, 0), BattleFixture.EnemyLayer, 1000);
        var arrow = BattleFixture.Arrow();
        var attack = new AIActionSpineAttack { AnimationName = "atk", AtkProp = arrow, AtkPrm = new FAtkParam(0), MDmgMod = 0 };
        // the prefab's table: search (action 0) then idle (1) while no target, attack (2) with one
        var tower = BattleFixture.Unit("crossbower", Vector3.zero, true, BattleFixture.Components(typeof(BuffComponent), typeof(Crossbower)),
            BattleFixture.Row(new AIRequirement[] { new AIRequireNoTarget() }, new AIActionSearchTarget(), new AIActionIdle()),
            BattleFixture.Row(new AIRequirement[] { new AIRequireNoTarget { bOpposite = true } }, attack));
        tower.HitLayers = 1 << BattleFixture.EnemyLayer;
        tower.AtkRange = new Vector3(8, 8, 0);
        var firePoint = new GameObject("firePoint").transform;
        firePoint.SetParent(tower.transform, false);
        tower.aiInfo.firePoint = firePoint;

        var arrows = new System.Collections.Generic.HashSet<AttackProp>();
        tower.GetComponent<BuffComponent>().AddBuff(new FBuff { id = EBuffId.cardbf_xBowerExtraArrow, val = 2, duration = 0 });
        for (var i = 0; i < 15; i++)
        {
            Engine.Step();
            arrows.UnionWith(Object.FindObjectsOfType<AttackProp>());
        }
        Assert.Equal(3, arrows.Count);                 // the first volley: the shot and its two parallel arrows
        Assert.Empty(BattleFixture.Errors);
    }
}
