/// <summary>
/// 判断是否到达 Rally Point
/// </summary>
public class AIRequireIsRallyPathPossible : AIRequirement
{
    protected override bool IsSatisfied()
    {
        // Asks the pathfinding utility whether a path exists from the owner's center to its rally
        // point; it does not check whether the point has been reached.
        val = PathFindingUtility.IsPathPossible(aiInfo.ownerCenter, aiInfo.owner.GetRallyPoint());
        return base.IsSatisfied();
    }
}
