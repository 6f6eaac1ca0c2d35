/// <summary>
/// Satisfied exactly when MissionStoryManager reports the prologue as passed.
/// </summary>
public class RequireAdvanceProloguePassed : InteractEventRequirement
{
    public override bool IsSatisfied(InteractEventInfo interactEvent)
    {
        return MissionStoryManager.IsProloguePassed();
    }
}
