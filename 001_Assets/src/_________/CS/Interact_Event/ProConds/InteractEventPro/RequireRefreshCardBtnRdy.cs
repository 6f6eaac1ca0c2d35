/// <summary>
/// Satisfied while the build panel's refresh card button reports that it is ready.
/// </summary>
public class RequireRefreshCardBtnRdy : InteractEventRequirement
{
    public override bool IsSatisfied(InteractEventInfo interactEvent)
    {
        return UIManager.Instance.UIBuildPanel.refreshBdBtn.IsReady;
    }
}
