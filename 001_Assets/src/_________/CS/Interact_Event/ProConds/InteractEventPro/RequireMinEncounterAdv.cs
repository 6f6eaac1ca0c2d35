/// <summary>
/// Satisfied when the x of the highest encounter advance level is strictly greater than minAdv.
/// </summary>
public class RequireMinEncounterAdv : InteractEventRequirement
{
    public int minAdv;
    
    public override bool IsSatisfied(InteractEventInfo interactEvent)
    {
        return AdvanceManager.maxEncounterAdvanceLv.Value.x > minAdv;
    }
}
