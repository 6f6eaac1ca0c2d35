/// <summary>
/// Satisfied while the research panel instance exists and is active; no instance gives false.
/// </summary>
public class RequireOpenResearchPanel : InteractEventRequirement
{
    public override bool IsSatisfied(InteractEventInfo interactEvent)
    {
        var panel = UIResearchPanel.instance;
        if (panel == null)
        {
            return false;
        }

        return panel.bActive;
    }
}
