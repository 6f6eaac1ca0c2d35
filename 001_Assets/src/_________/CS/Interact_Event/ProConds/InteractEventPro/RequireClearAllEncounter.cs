/// <summary>
/// Satisfied once the x of the highest encounter advance level reaches the total number of
/// encounter advances.
/// </summary>
public class RequireClearAllEncounter : InteractEventRequirement
{
    public override bool IsSatisfied(InteractEventInfo interactEvent)
    {
       return AdvanceManager.maxEncounterAdvanceLv.Value.x >= AdvanceManager.Instance.totalEncounterAdvance; 
    }
}
