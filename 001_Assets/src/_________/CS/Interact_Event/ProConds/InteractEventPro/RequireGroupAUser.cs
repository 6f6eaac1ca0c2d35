/// <summary>
/// Satisfied for users whom the SDK places in group A.
/// </summary>
public class RequireGroupAUser : InteractEventRequirement
{
    public override bool IsSatisfied(InteractEventInfo interactEvent)
    {
        return SdkManager.isUserGroupA;
    }
}
