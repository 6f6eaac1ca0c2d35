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
    /// reach (every building's range for 5 s), the flak cannon, the crossbower's and the sentry's barracks. The magician:
    /// its star drop (struck where it is dragged), the fire tower, the blast wizard's barracks, the dance tower; the trick
    /// master: its trap drawer (a single-use trap card to the hand), the trap master's barracks, the mine tower, the sentry
    /// tower; the light army: its recovery (every barracks' servants revived and healed), the magic tower, the guardian's
    /// and the commander's barracks; the dove team: its reinforcement (a servant where it is dragged shielded and
    /// duplicated), the mail box, the postman's and the pigeon star's barracks; the strange team: its road blocks (a place-out
    /// item: it stands on a barrier cell, the wall ringing a land), the crossbow tower, the believer's and the robots' barracks.
    /// </summary>
    public static void Managers(Func<string, GameObject> template)
    {
        var presets = template("TeamManager").GetComponent<TeamManager>().TeamPresetDict;
        foreach (var (team, skill, cards) in new[]
        {
            (ETeamId.mistShadow, ESkillId.crs_foggyCover, new[] { EPropId.pi_assemblyAssassin_i, EPropId.pi_assemblyRedSparrow_i, EPropId.pi_assemblyKiller_i }),
            (ETeamId.deathSquad, ESkillId.crs_fearlessSuicide, new[] { EPropId.pi_assemblySwordsman_i, EPropId.pi_assemblyFuriousWarrior_i, EPropId.pi_assemblyFencer_i }),
            (ETeamId.eagleEyes, ESkillId.crs_increaseAtkRng, new[] { EPropId.bd_flakCannon_i, EPropId.pi_assemblyCrossbower_i, EPropId.pi_assemblySentry_i }),
            (ETeamId.magician, ESkillId.ps_plsStarDrop, new[] { EPropId.bd_fireTower_i, EPropId.pi_assemblyBlastWizard_i, EPropId.bd_danceTower_i }),
            (ETeamId.trickMaster, ESkillId.crs_trapDrawer, new[] { EPropId.pi_assemblyTrapMaster_i, EPropId.bd_mineTower_i, EPropId.bd_sentryTower21_i }),
            (ETeamId.lightArmy, ESkillId.ps_rcvHp, new[] { EPropId.bd_magicTower_i, EPropId.pi_assemblyGuardian_i, EPropId.pi_assemblyCommander_i }),
            (ETeamId.doveTeam, ESkillId.crs_reinforcement, new[] { EPropId.bd_mailBox_i, EPropId.pi_assemblyPostman_i, EPropId.pi_assemblyPigeonStar_i }),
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
        // The dove team's reinforcement: a shield on each servant it lands on, a duplicate of one (half its attack and
        // HP, for 10 s, then it falls).
        buffs.TryAdd(EBuffId.basebf_addShield, new FBuff { id = EBuffId.basebf_addShield, val = 2.5f, duration = 10 });
        foreach (var id in new[] { EBuffId.skbf_duplicate, EBuffId.basebf_duplication })
            buffs.TryAdd(id, new FBuff { id = id, val = 0.5f, duration = 10 });
    }
}