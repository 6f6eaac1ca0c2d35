/*
 * Sets up a trap building from its TrapData: any buff is applied before the base establish, then
 * the AI's base attack and every base-attack action's buffVal are taken from the same data.
 */
using UnityEngine;

public class InstallationTrap : Building
{
    public override void Establish(FLandInfo land = null)
    {
        var data = CraftManager.Instance.InstallationDatasDict[id] as TrapData;
        if (data.buffInfo != null)
        {
            GetComponent<BuffComponent>().AddBuff(data.buffInfo, default);
        }
        base.Establish(land);
     
        var ai = GetComponent<AIController>();
        ai.BaseAtk = data.baseAtk;
        foreach (var va in ai.ActionRequirementList)
        {
            foreach (var ba in va.actions)
            {
                if (ba is AIActionBaseAttack)
                {
                    (ba as AIActionBaseAttack).AtkPrm.buffVal = data.buffVal;
                }
            }
        }
    }
}
