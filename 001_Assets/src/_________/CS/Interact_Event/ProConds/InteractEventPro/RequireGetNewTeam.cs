/// <summary>
/// Satisfied when the player's SDK data holds any team key from TeamManager's preset dictionary,
/// leaving out the enum's zero value and none. The loop visits every entry without stopping early.
/// </summary>
public class RequireGetNewTeam : InteractEventRequirement
{
    public override bool IsSatisfied(InteractEventInfo interactEvent)
    {
        bool get = false;
        foreach (var kv in TeamManager.Instance.TeamPresetDict)
        {
            var (teamEnum, _) = kv;
            if (SdkManager.Player.Exist(teamEnum) && 
                (int)teamEnum != 0 && 
                teamEnum != ETeamId.none)
            {
                get = true;
            }
        }

        return get;
    }
}
