// A number of one prop (or of a team's cards when id is none): prices, rewards, materials.
[System.Serializable]
public class FPropNum
{
    public EPropId id = EPropId.none;
    public int num;
    public ETeamId teamId = ETeamId.none;
}
