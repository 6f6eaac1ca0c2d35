using Pathfinding;
using UnityEngine;
using Xunit;

// Walking: enemies and rally checks ask PathFindingUtility whether a walkable route exists and where around a target to end.
[Collection("Engine")]
public class PathTests
{
    [Fact]
    public void AWallAcrossTheMapCutsThePathUntilItHasAGap()
    {
        Engine.Reset();
        var wall = new GameObject("Wall") { layer = 11 };
        var box = wall.AddComponent<BoxCollider2D>();
        box.size = new Vector2(1f, 12f);
        var astar = new GameObject("A*").AddComponent<AstarPath>();
        var grid = (GridGraph)astar.data.AddGraph(typeof(GridGraph));
        grid.SetDimensions(10, 10, 1f);
        grid.collision.mask = 1 << 11;
        astar.Scan();
        Assert.False(PathFindingUtility.IsPathPossible(new Vector3(-3f, 0f), new Vector3(3f, 0f)));

        box.size = new Vector2(1f, 8f);
        box.offset = new Vector2(0f, 2f);           // rows at the bottom are open now
        astar.Scan();
        Assert.True(PathFindingUtility.IsPathPossible(new Vector3(-3f, 0f), new Vector3(3f, 0f)));

        var tower = new GameObject("Tower");
        tower.transform.position = new Vector3(2f, 2f);
        tower.AddComponent<BoxCollider2D>();
        var ends = PathFindingUtility.GetTargetMultiCloseEndPos(Vector3.zero, tower.transform);
        Assert.Equal(8, ends.Length);                // the ring of cells around a one-cell building
        Assert.Contains(new Vector3(1f, 1f), ends);
        Assert.Contains(new Vector3(3f, 2f), ends);
        Assert.DoesNotContain(new Vector3(2f, 2f), ends);
    }
}
