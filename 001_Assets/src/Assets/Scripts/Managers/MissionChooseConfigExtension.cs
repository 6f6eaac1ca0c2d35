/// <summary>
/// Team choice is hidden only before the prologue is passed and when the config asks for it.
/// </summary>
public static class MissionChooseConfigExtension
{
    public static bool IsHideTeamChoose(this IMissionChooseConfig config)
    {
        return !MissionStoryManager.IsProloguePassed() && config.isHideTeamChoose;
    }
}
