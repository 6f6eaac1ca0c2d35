/// <summary>
/// Satisfied while the x of the highest encounter advance level lies in the inclusive range minAdv
/// to maxAdv. With minAdv 2 and maxAdv 4, a value of 4 passes and 5 fails.
/// </summary>
public class RequireEncounterAdv : InteractEventRequirement
{
    public int minAdv;
    public int maxAdv;

    public override bool IsSatisfied(InteractEventInfo interactEvent)
    {
        if (AdvanceManager.maxEncounterAdvanceLv.Value.x >= minAdv && AdvanceManager.maxEncounterAdvanceLv.Value.x <= maxAdv)
        {
            return true;
        }
        return false;
    }
}
