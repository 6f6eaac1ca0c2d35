/*
 * Pools HP across the master's sservants and passes when the total is below percent of their total
 * modified max HP; with no master or no sservants it fails.
 */
using UnityEngine;
/// <summary>
/// 判断自己盟友的总血量是否在给定的比例之内
/// </summary>
public class AIRequireSsvHealthLessTahn : AIRequirement
{
    [Range(0f, 1f)]
    public float percent; //[0, 1]

    protected override bool IsSatisfied()
    {
        if (aiInfo.ownerMaster && aiInfo.ownerMaster.sservants.Count > 0)
        {
            float curHP = 0;
            float maxHP = 0;
            foreach (var sservant in aiInfo.ownerMaster.sservants)
            {
                curHP += sservant.GetComponent<HPComponent>().HP;
                maxHP += sservant.GetComponent<HPComponent>().ModedMaxHP * percent;
            }

            // For two sservants with max HP 100 and percent 0.5, the threshold is 100, so HP 20
            // and 60 (total 80) pass, while 30 and 80 (total 110) do not.
            val = curHP < maxHP;
        }
        else
        {
            val = false;
        }

        return base.IsSatisfied();
    }
}
