/// <summary>
/// Six bonds take 0–5; none is -1, so default is archeaologicalTeam.
/// </summary>
public enum ENPCBond
{
    none = -1,
    archeaologicalTeam = 0,
    constructionTeam = 1,
    pigeonBrother = 2,
    warmheartIslander = 3,
    crunchRestaurant = 4,
    thePipe = 5,
}
