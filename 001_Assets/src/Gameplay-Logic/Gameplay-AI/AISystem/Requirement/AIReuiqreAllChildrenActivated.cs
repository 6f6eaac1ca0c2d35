/*
 * Passes when every direct child of the owner is activeSelf; an owner with no children passes.
 */
using UnityEngine;
/// <summary>
/// 判断Owner的所有子物体是否已经完成激活
/// </summary>
public class AIReuiqreAllChildrenActivated : AIRequirement
{
    protected override bool IsSatisfied()
    {
        val = true;
        for (int i = 0; i < aiInfo.owner.transform.childCount; i++)
        {
            // Reads only each child's own active flag, not whether its parents are active.
            if (!aiInfo.owner.transform.GetChild(i).gameObject.activeSelf)
            {
                val = false;
            }
        }
        return base.IsSatisfied();
    }
}
