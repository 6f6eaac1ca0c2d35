/// <summary>
/// Satisfied for every user whom the SDK does not place in group A.
/// </summary>
public class RequireGroupBUser : InteractEventRequirement
{
    public override bool IsSatisfied(InteractEventInfo interactEvent)
    {
        return !SdkManager.isUserGroupA;
    }
}
