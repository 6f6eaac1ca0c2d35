/*
 * Compares the owner's current HP with a fraction of its modified maximum HP, and fails when the
 * owner has no HPComponent.
 */
using UnityEngine;
/// <summary>
/// 判断生命值是否小于给定比例
/// </summary>
public class AIRequireHealthLessThan : AIRequirement
{
    [Range(0f, 1f)]
    public float percent;

    protected override bool IsSatisfied()
    {
        if (aiInfo.owner.GetComponent<HPComponent>())
        {
            // With percent 0.3 and ModedMaxHP 200, this is true while HP is below 60.
            val = aiInfo.owner.GetComponent<HPComponent>().HP < aiInfo.owner.GetComponent<HPComponent>().ModedMaxHP * percent;
        }
        else
        {
            val = false;
        }

        return base.IsSatisfied();
    }
}
