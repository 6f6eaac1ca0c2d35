using System;
using System.Linq;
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
    /// TeamManager's presets, each with its skill and its first cards as TeamManager.SetupTeamPreset names them (those
    /// with a prefab), as many as the first team's: the mission panel lays out that many card slots, then the skill
    /// (UIMissionPanel.ShowSkin). The mist shadow: its fog cover (every building hidden for 5 s), the assassin's, the red
    /// sparrow's and the killer's barracks; the death squad: its fearless suicide (the servants where it is dragged blow
    /// up and come back), the swordsman's, the furious warrior's and the fencer's barracks; the eagle eyes: their longer
    /// reach (every building's range for 5 s), the flak cannon, the crossbower's and the sentry's barracks; the strange team:
    /// its road blocks (placed where dragged), the crossbow tower, the believer's and the robots' barracks.
    /// </summary>
    public static void Managers(Func<string, GameObject> template)
    {
        var presets = template("TeamManager").GetComponent<TeamManager>().TeamPresetDict;
        foreach (var (team, skill, cards) in new[]
        {
            (ETeamId.mistShadow, ESkillId.crs_foggyCover, new[] { EPropId.pi_assemblyAssassin_i, EPropId.pi_assemblyRedSparrow_i, EPropId.pi_assemblyKiller_i }),
            (ETeamId.deathSquad, ESkillId.crs_fearlessSuicide, new[] { EPropId.pi_assemblySwordsman_i, EPropId.pi_assemblyFuriousWarrior_i, EPropId.pi_assemblyFencer_i }),
            (ETeamId.eagleEyes, ESkillId.crs_increaseAtkRng, new[] { EPropId.bd_flakCannon_i, EPropId.pi_assemblyCrossbower_i, EPropId.pi_assemblySentry_i }),
            (ETeamId.strangeTeam, ESkillId.ps_roadBlock, new[] { EPropId.bd_crossbowTower21_RT_i, EPropId.pi_assemblyBeliever_i, EPropId.pi_assemblySRobot_iii }),
        })
            presets[team] = new TeamManager.FTeamPreset
            {
                teamId = team, skill = skill, price = 1000, cards = cards.ToList(),
                img = (Sprite)Engine.Placeholder(typeof(Sprite), "team_" + team),
            };
        // The buffs the death squad's suicide puts on a servant before it falls (BuffManager's table is the skills
        // area's: added where missing): its blast on dying, its revive time scaled and set.
        var buffs = template("BuffManager").GetComponent<BuffManager>().BuffDict;
        foreach (var id in new[] { EBuffId.ecbf_svDieExplode, EBuffId.bf_reviveMultiplier, EBuffId.bf_reviveTimeOvrd })
            buffs.TryAdd(id, new FBuff { id = id, duration = 999 });
    }
}