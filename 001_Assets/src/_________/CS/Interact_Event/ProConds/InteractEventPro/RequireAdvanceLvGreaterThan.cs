/// <summary>
/// Satisfied once the x component of the highest encounter advance level reaches minLv, inclusive.
/// </summary>
public class RequireAdvanceLvGreaterThan : InteractEventRequirement
{
    public int minLv;

    public override bool IsSatisfied(InteractEventInfo interactEvent)
    {
        return AdvanceManager.maxEncounterAdvanceLv.Value.x >= minLv;
    }
}
