/// <summary>
/// Satisfied while WaveInfo says the boss indicator is shown.
/// </summary>
public class RequireShowBossIndicator : InteractEventRequirement
{
    public override bool IsSatisfied(InteractEventInfo interactEvent)
    {
        return WaveInfo.ShowBossIndicator;
    }
}
