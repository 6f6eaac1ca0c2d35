/*
 * Place skill that adds only a count of extra magic circle activations.
 */
using PathologicalGames;
using UnityEngine;

public class PlayerSkillStarDrop : PlayerSkillPlaceSkill
{
    public int extraMagicCircleActivateTimes;
}
