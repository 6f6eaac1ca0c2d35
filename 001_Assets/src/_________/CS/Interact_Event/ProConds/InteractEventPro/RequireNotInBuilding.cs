/// <summary>
/// Satisfied while no new building is being placed.
/// </summary>
public class RequireNotInBuilding : InteractEventRequirement
{
    public override bool IsSatisfied(InteractEventInfo interactEvent)
    {
        return BuildManager.Instance.newBuilding == null;
    }
}
