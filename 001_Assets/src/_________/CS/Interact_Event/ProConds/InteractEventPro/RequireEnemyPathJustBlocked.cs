/// <summary>
/// Acts as an edge detector: it is true only on a check where blockedPathCount differs from the
/// last seen value and is above zero. If the count goes from 0 to 2, the next check passes.
/// </summary>
public class RequireEnemyPathJustBlocked : InteractEventRequirement
{
    private int lastUpdateBlockedPathCount;
    
    public override bool IsSatisfied(InteractEventInfo interactEvent)
    {
        var res = false;
        if(lastUpdateBlockedPathCount != PathFinder.blockedPathCount)
            res = PathFinder.blockedPathCount > 0;
        
        lastUpdateBlockedPathCount = PathFinder.blockedPathCount;
        return res;
    }
}
