// Teams in the order TeamManager walks them (none .. count); names match ECardTag and the team skins.
public enum ETeamId
{
    none = 0,
    warMaster = 1,
    deathSquad = 2,
    strangeTeam = 3,
    mistShadow = 4,
    eagleEyes = 5,
    magician = 6,
    trickMaster = 7,
    lightArmy = 8,
    doveTeam = 9,
    count = 10,
    housekeeper = 11,
    teamEnd = 12,
    TEAM_ONE = warMaster, // the market counts teams from here; declared after warMaster so ToString(1) stays "warMaster"
}
