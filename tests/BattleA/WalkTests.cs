using Pathfinding;
using UnityEngine;
using Xunit;

// B6: an enemy sets the home base as its target, asks the A* graph for a path around a wall and walks it by force
// on its rigidbody until it stands beside the base.
[Collection("Engine")]
public class BattleAWalkTests
{
    const int HomebaseLayer = 26, WallLayer = 11;

    [Fact]
    public void EnemyWalksItsPathAroundAWallToTheHomeBase()
    {
        var gm = BattleFixture.Managers();
        gm.EnemyLayers = 1 << BattleFixture.EnemyLayer;
        var wall = new GameObject("Wall") { layer = WallLayer };
        wall.AddComponent<BoxCollider2D>().size = new Vector2(1, 6);
        wall.transform.position = new Vector3(0, 1, 0);       // open below y = -2
        var astar = new GameObject("AstarPath").AddComponent<AstarPath>();
        var grid = (GridGraph)astar.data.AddGraph(typeof(GridGraph));
        grid.SetDimensions(16, 10, 1f);
        grid.collision.mask = 1 << WallLayer;
        astar.Scan();

        var baseGo = new GameObject("HomeBase") { layer = HomebaseLayer };
        baseGo.SetActive(false);
        baseGo.transform.position = new Vector3(5.5f, 0.5f, 0);
        baseGo.AddComponent<BoxCollider2D>().size = new Vector2(1, 1);
        baseGo.AddComponent<HPComponent>().MaxHP = 10;
        baseGo.AddComponent<HomeBaseController>().enabled = false;   // only its Instance and HP are asked here
        baseGo.SetActive(true);

        var go = new GameObject("enemy") { layer = BattleFixture.EnemyLayer };
        go.SetActive(false);
        go.transform.position = new Vector3(-5.5f, 0.5f, 0);
        go.AddComponent<Rigidbody2D>().drag = 10;              // the prefab's linear drag
        go.AddComponent<CircleCollider2D>().radius = 0.3f;
        go.AddComponent<Seeker>();
        go.AddComponent<Enemy>().id = EPropId.enm_desert_beetle_ii;
        go.AddComponent<HPComponent>().MaxHP = 10;
        var ai = BattleFixture.AI(go,
            BattleFixture.Row(new AIRequirement[] { new AIRequireNoTarget() }, new AIActionSetTargetHomebase(), new AIActionGoPath { refreashPathTime = 0 }));
        ai.HitLayers = 1 << HomebaseLayer;
        go.SetActive(true);

        var lowest = 0f;
        for (var i = 0; i < 60 * 8; i++)
        {
            Engine.Step();
            lowest = Mathf.Min(lowest, go.transform.position.y);
        }
        Assert.Same(HomeBaseController.Instance.HpComp, ai.aiInfo.target);
        Assert.True(lowest < -2.5f);                          // it went round the wall's open end
        Assert.True(Vector2.Distance(go.transform.position, baseGo.transform.position) < 1.6f, go.transform.position.ToString());
        Assert.Null(ai.currentAction);                        // arrived: the walk is done
        Assert.Empty(BattleFixture.Errors);
    }
}
