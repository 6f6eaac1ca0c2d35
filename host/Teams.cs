using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The teams the TeamManager prefab holds besides the first (TeamManager.SetupTeamPreset bakes each team's skill and
/// cards into it in the editor); a team reaches the player once the server holds it as an item. Scenes.cs calls
/// these hooks while it builds the start's assets and the managers' prefabs.
/// </summary>
public static class Teams
{
    public static void Register() { }

    /// <summary>
    /// TeamManager's presets: the mist shadow, its fog cover skill (every building hidden for 5 s) and its first cards
    /// (the assassin's, the red sparrow's and the killer's barracks), as many as the first team's: the mission panel
    /// lays out that many card slots, then the skill (UIMissionPanel.ShowSkin).
    /// </summary>
    public static void Managers(Func<string, GameObject> template)
    {
        template("TeamManager").GetComponent<TeamManager>().TeamPresetDict[ETeamId.mistShadow] = new TeamManager.FTeamPreset
        {
            teamId = ETeamId.mistShadow, skill = ESkillId.crs_foggyCover, price = 1000,
            cards = new List<EPropId> { EPropId.pi_assemblyAssassin_i, EPropId.pi_assemblyRedSparrow_i, EPropId.pi_assemblyKiller_i },
            img = (Sprite)Engine.Placeholder(typeof(Sprite), "team_mistShadow"),
        };
    }
}
