// What a battle scene lets the player do after the mission (next-level and pause panels).
public interface IMissionChooseConfig
{
    NextMissionMode nextMissionMode { get; }
    bool isHideTeamChoose { get; }
}
