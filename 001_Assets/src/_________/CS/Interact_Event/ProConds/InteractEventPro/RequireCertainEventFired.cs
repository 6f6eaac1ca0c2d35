/// <summary>
/// Satisfied once the saved record for eventId, looked up by its string form, shows at least one
/// firing.
/// </summary>
public class RequireCertainEventFired : InteractEventRequirement
{
    public InteractEventId eventId;
    public override bool IsSatisfied(InteractEventInfo interactEvent)
    {
        return InteractEventManager.InteractEventSavedateCache[(string)eventId].eventFireTimes > 0;
    }
}
