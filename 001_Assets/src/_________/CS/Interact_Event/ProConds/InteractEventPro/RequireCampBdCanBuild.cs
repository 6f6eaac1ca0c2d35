/// <summary>
/// Satisfied when the player's SDK-stored value for buildingID is exactly 1; any other value fails.
/// </summary>
public class RequireCampBdCanBuild : InteractEventRequirement
{
    public EPropId buildingID;
    public override bool IsSatisfied(InteractEventInfo interactEvent)
    {
        if (SdkManager.Player.GetValue<EPropId>(buildingID) == 1)
        {
            return true;
        }
        return false;
    }
}
