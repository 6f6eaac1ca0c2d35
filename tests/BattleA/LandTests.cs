using Pathfinding;
using UnityEngine;
using UnityEngine.Tilemaps;
using Xunit;

// B2: a land spawned from its prefab rises into place, then its tilemap tags the grid cells it covers as land
// (walkable for units) and the path graph over it is updated.
[Collection("Engine")]
public class BattleALandTests
{
    const int LandLayer = 9;   // ELayer.Land

    [Fact]
    public void SpawnedLandTagsItsCellsAsWalkableLand()
    {
        BattleFixture.Managers();
        var scene = BattleFixture.DormantBattleScene();
        scene.currentMission = new FMission();
        new GameObject("TerrainGridSystem").AddComponent<TGS.TerrainGridSystem>();
        var astar = new GameObject("AstarPath").AddComponent<AstarPath>();
        astar.data.AddGraph(typeof(GridGraph));
        LandManager.Instance.SetupGraphsTGS(new Bounds(new Vector3(0.5f, 0.5f), new Vector3(12, 12)));

        // the land prefab: a 5×5 "land" tilemap with colliders and its "wall" tilemap
        var prefab = Engine.Prefab("land_grass_0");
        var wall = new GameObject("wall");
        wall.transform.SetParent(prefab.transform, false);
        var wallMap = wall.AddComponent<Tilemap>();
        var landGo = new GameObject("land") { layer = LandLayer };
        landGo.transform.SetParent(prefab.transform, false);
        var landMap = landGo.AddComponent<Tilemap>();
        landGo.AddComponent<TilemapRenderer>();
        var tile = ScriptableObject.CreateInstance<Tile>();
        for (var x = -2; x <= 2; x++)
            for (var y = -2; y <= 2; y++)
            {
                landMap.SetTile(new Vector3Int(x, y, 0), tile);
                wallMap.SetTile(new Vector3Int(x, y, 0), tile);
            }
        prefab.AddComponent<LandInfoBasic>();
        prefab.AddComponent<LandObstacles>();
        Engine.RegisterAsset("Assets/Prefabs/Res/Lands/grass/land_grass_0.prefab", prefab);

        var info = new FLandInfo { id = 0, CenterPos = new Vector3(0.5f, 0.5f), landPrefab = prefab.GetComponent<LandInfoBasic>() };
        Assert.False(LandManager.Instance.IsAvailWalkPos(new Vector3(0.5f, 0.5f)));
        LandManager.Instance.SpawnLand(info);
        Engine.Step(30);

        Assert.True(LandManager.Instance.IsAvailWalkPos(new Vector3(0.5f, 0.5f)));
        Assert.True(LandManager.Instance.IsAvailWalkPos(new Vector3(2.5f, -1.5f)));
        Assert.False(LandManager.Instance.IsAvailWalkPos(new Vector3(4.5f, 0.5f)));   // sea beside the land
        Assert.Empty(BattleFixture.Errors);
    }
}
