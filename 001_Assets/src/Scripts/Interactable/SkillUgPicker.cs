/*
 * A one-shot skill-upgrade picker that opens its interaction window as soon as it starts. It
 * offers a random set of choiceNum upgrade options drawn from the skills of the team presets. It
 * removes itself when the interaction ends.
 */
using System.Collections.Generic;
using static TeamManager;

public class SkillUgPicker : InfntSkillShelf
{
    protected override void Start()
    {
        if (!InteractUIPanel) InteractUIPanel = UIManager.Instance.UIInteractiveWindowPanel;
        InitPickList();
        PlayerController.Instance.Interact();
        BeginInteract();
    }

    protected override void InitPickList()
    {
        List<ESkillId> currentSkill = new List<ESkillId>();
        foreach(var teamPst in TeamManager.Instance.TeamPresetDict.Values)
        {
            // Only presets with a real team id and a skill present in the upgrade-count table
            // contribute a skill.
            if (teamPst.teamId != ETeamId.none && SkillManager.Instance.SkillIdWithUpgradeNumDict.ContainsKey(teamPst.skill))
            {
                currentSkill.Add(teamPst.skill);
            }
        }
        var sukUg = new List<SkillUpgrade>();
        foreach(var id in currentSkill)
        {
            for(int i = 0; i < SkillManager.Instance.GetSkillById(id).pssblUpgrades.Count; i++)
            {
                var ug = SkillManager.Instance.GetSkillById(id).pssblUpgrades[i];
                // Special upgrades are skipped, as are upgrades at their stack cap; a maxStack of
                // 0 or less means no cap, while maxStack 3 with currentCount 3 is excluded.
                if (ug.spUpgrade) continue;
                if (ug.maxStack > 0 && ug.currentCount >= ug.maxStack) continue;
                var option = new SkillUpgrade();
                option.id = id;
                option.upgradeIndex = i;
                sukUg.Add(option);
            }
        }
        // Each option holds the skill id and the index of the upgrade in pssblUpgrades.
        pickList = sukUg.RandomItems(choiceNum);
    }

    public override void EndInteract()
    {
        base.EndInteract();
        // Destroy(this) removes only this component, leaving the GameObject in place.
        Destroy(this);
    }
}
