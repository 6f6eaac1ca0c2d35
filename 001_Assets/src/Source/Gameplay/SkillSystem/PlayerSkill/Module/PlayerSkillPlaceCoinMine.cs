/*
 * Charges cost coins at cast and refunds them when placement ends with no building, so a cancelled
 * placement costs nothing.
 */
using UnityEngine;

/// <summary>
/// 花费金币生成临时资源点
/// </summary>
public class PlayerSkillPlaceCoinMine : PlayerSkillPlaceItem
{
    public int cost = 10;

    public override void BeginSkill()
    {
        PlayerController.Instance.CostCoin(cost);
        base.BeginSkill();
    }

    public override void OnEndBuild(Building buildComp)
    {
        base.OnEndBuild(buildComp);
        if (!buildComp)
        {
            PlayerController.Instance.AddCoin(cost, false);
        }
    }
}
