using Pathfinding;
using UnityEngine;
using Xunit;

// B4: a building picked up as the new building (ghost on the build layer) is moved, confirmed (established, placed,
// the path graph under it blocked) and then removed (despawned, the graph open again).
[Collection("Engine")]
public class BattleABuildTests
{
    const int BuildingLayer = 14;

    [Fact]
    public void PlacedBuildingBlocksThePathGraphUntilItIsRemoved()
    {
        BattleFixture.Managers();
        BattleFixture.PropTable();
        try
        {
            BattleFixture.DormantBattleScene();
            new GameObject("CraftManager").AddComponent<CraftManager>();
            new GameObject("AudioManager").AddComponent<AudioManager>().enabled = false;   // plays the build sounds; no mixer here
            LandManager.Instance.BlockMoveLayer = 1 << BuildingLayer;
            new GameObject("TerrainGridSystem").AddComponent<TGS.TerrainGridSystem>();
            var astar = new GameObject("AstarPath").AddComponent<AstarPath>();
            ((GridGraph)astar.data.AddGraph(typeof(GridGraph))).collision.mask = 1 << BuildingLayer;
            LandManager.Instance.SetupGraphsTGS(new Bounds(Vector3.zero, new Vector3(10, 10)));   // as the land setup sizes them

            var prefab = BattleFixture.PropPrefab<Building>(EPropId.bd_arrowTower_i);
            prefab.space = ESpace.oneOne;
            prefab.gameObject.layer = BuildingLayer;
            prefab.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(0.9f, 0.9f);
            var bd = GameManager.Instance.Spawn(prefab.gameObject, new Vector3(0.5f, 0.5f, 0));
            var building = bd.GetComponent<Building>();
            var bm = BuildManager.Instance;

            bm.BeginBuild(building.id, 0);
            bm.SetNewBuilding(bd);
            Assert.Equal(25, bd.gameObject.layer);              // the ghost does not block while it is moved
            bd.position = new Vector3(2.5f, 0.5f, 0);
            bm.ConfirmBuild(bd);
            Engine.Step(2);
            Assert.True(building.bEstablished);
            Assert.Contains(building, bm.PlacedBuildingsList);
            Assert.Equal(BuildingLayer, bd.gameObject.layer);
            Assert.False(astar.GetNearest(new Vector3(2.5f, 0.5f)).node.Walkable);
            Assert.True(astar.GetNearest(new Vector3(0.5f, 0.5f)).node.Walkable);

            bm.RemoveBuild(bd);
            Engine.Step(2);
            Assert.False(bd.gameObject.activeSelf);
            Assert.DoesNotContain(building, bm.PlacedBuildingsList);
            Assert.True(astar.GetNearest(new Vector3(2.5f, 0.5f)).node.Walkable);
            Assert.Empty(BattleFixture.Errors);
        }
        finally
        {
            BattleFixture.Done();
        }
    }

    // rotating a card's shape: bars swap their sides, an L turns through four corners, a square stays
    [Fact]
    public void RotationTurnsTheShapeAndTheInverseUndoesIt()
    {
        Assert.Equal(ESpace.twoOne, BuildManager.GetRotateSpace(ESpace.oneTwo));
        Assert.Equal(ESpace.oneThree, BuildManager.GetRotateSpace(ESpace.threeOne, true));
        var space = ESpace.l;
        for (var i = 0; i < 4; i++)
        {
            var turned = BuildManager.GetRotateSpace(space);
            Assert.NotEqual(space, turned);
            Assert.Equal(space, BuildManager.GetRotateSpace(turned, true));
            space = turned;
        }
        Assert.Equal(ESpace.l, space);
        Assert.Equal(ESpace.twoTwo, BuildManager.GetRotateSpace(ESpace.twoTwo));
    }
}
