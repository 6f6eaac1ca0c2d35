/// <summary>
/// Satisfied while the next-level panel is active.
/// </summary>
public class RequireNextLevelPanelEnable : InteractEventRequirement
{
    public override bool IsSatisfied(InteractEventInfo interactEvent)
    {
        return UIManager.Instance.UINextLevelPanel.bActive;
    }
}
