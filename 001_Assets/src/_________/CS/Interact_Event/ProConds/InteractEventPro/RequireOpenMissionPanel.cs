/// <summary>
/// Satisfied while the mission panel exists, is active and shows the configured sub-panel; a
/// missing panel instance gives false.
/// </summary>
public class RequireOpenMissionPanel : InteractEventRequirement
{
    public UIMissionPanel.SubPanel subPanelState;
    
    public override bool IsSatisfied(InteractEventInfo interactEvent)
    {
        var panel = UIMissionPanel.instance;
        if (panel == null)
        {
            return false;
        }
        return panel.bActive && panel.subPanelState == subPanelState;
    }
}
