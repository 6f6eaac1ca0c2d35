/*
 * Samples a 3 by 3 block of land cells around the owner and reports true only when none of the
 * cells has a tag other than -1.
 */
using UnityEngine;
/// <summary>
/// 判断AI是否全在不在陆地上
/// </summary>
public class AIRequireAllOnSea : AIRequirement
{
    protected override bool IsSatisfied()
    {
        val = true;
        for (int x = 0; x != 3; x++)
        {
            for (int y = 0; y != 3; y++)
            {
                // x runs from -1 to 1 and y from 0 to 2, so the block is centered horizontally on
                // the owner's position and extends two units upward.
                Vector3 check = aiInfo.owner.transform.position + new Vector3(x - 1, y);
                if (LandManager.Instance.GetCellTag(check) != -1)
                {
                    val = false;
                    break;
                }
            }   
        }
        return base.IsSatisfied();
    }
}
