// A team's skin: (int)ETeamId * 100 + tier (0 = i, 1 = ii, 2 = iii), named "<team>_<tier>" (ETeamSkinExtension, TeamManager.SetupTeamPresetSkin).
public enum ETeamSkin
{
    /// <summary>
    /// Integer division by 100 gives the ETeamId value and the remainder gives the tier; e.g. 902 /
    /// 100 = 9, doveTeam, and 902 % 100 = 2, tier iii. A tier above 99 would collide with the next
    /// team's values.
    /// </summary>
    warMaster_i = 100, warMaster_ii = 101, warMaster_iii = 102,
    deathSquad_i = 200, deathSquad_ii = 201, deathSquad_iii = 202,
    strangeTeam_i = 300, strangeTeam_ii = 301, strangeTeam_iii = 302,
    mistShadow_i = 400, mistShadow_ii = 401, mistShadow_iii = 402,
    eagleEyes_i = 500, eagleEyes_ii = 501, eagleEyes_iii = 502,
    magician_i = 600, magician_ii = 601, magician_iii = 602,
    trickMaster_i = 700, trickMaster_ii = 701, trickMaster_iii = 702,
    lightArmy_i = 800, lightArmy_ii = 801, lightArmy_iii = 802,
    doveTeam_i = 900, doveTeam_ii = 901, doveTeam_iii = 902,
}
