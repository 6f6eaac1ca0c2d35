/// <summary>
/// Satisfied while the build panel's refresh button has been used at most maxTimes times.
/// </summary>
public class RequireMaxRefreshCardTimes : InteractEventRequirement
{
    public int maxTimes;
    
    public override bool IsSatisfied(InteractEventInfo interactEvent)
    {
        return UIManager.Instance.UIBuildPanel.refreshBdBtn.RefreshTimes <= maxTimes;
    }
}
