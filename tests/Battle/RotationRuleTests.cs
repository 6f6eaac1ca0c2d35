using Xunit;

// Rotating a card's shape: bars swap their sides, an L turns through four corners, a square stays.
public class BattleRotationRuleTests
{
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
