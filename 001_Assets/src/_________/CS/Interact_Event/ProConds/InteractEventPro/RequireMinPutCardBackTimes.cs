/// <summary>
/// Satisfied when the count of cards put back on the build panel is strictly greater than minTimes.
/// </summary>
public class RequireMinPutCardBackTimes : InteractEventRequirement
{
    public int minTimes;
    
    public override bool IsSatisfied(InteractEventInfo interactEvent)
    {
        return UIBuildPanel.cancelBuildOnPanelTimes > minTimes;
    }
}
