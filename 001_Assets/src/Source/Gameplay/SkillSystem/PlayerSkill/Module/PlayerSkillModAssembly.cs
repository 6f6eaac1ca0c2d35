/*
 * A placement skill with no behaviour of its own; BeginSkill just forwards to
 * PlayerSkillPlaceSkill.
 */
using UnityEngine;

public class PlayerSkillModAssembly : PlayerSkillPlaceSkill
{
    public override void BeginSkill()
    {
        base.BeginSkill();
    }
}
