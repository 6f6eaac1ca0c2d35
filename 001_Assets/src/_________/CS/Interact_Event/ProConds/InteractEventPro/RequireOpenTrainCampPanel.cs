/// <summary>
/// Satisfied while the train camp panel instance exists and is active; no instance gives false.
/// </summary>
public class RequireOpenTrainCampPanel : InteractEventRequirement
{
    public override bool IsSatisfied(InteractEventInfo interactEvent)
    {
        var panel = UITrainCampPanel.instance;
        if (panel == null)
        {
            return false;
        }
        return panel.bActive;
    }
}
