/*
 * If the owner's master has any servants, clears the owner's target and points aiInfo.target at a
 * random servant's HPComponent; otherwise leaves the target unchanged.
 */
using I2.Loc;

/// <summary>
/// 切换目标:自身主人的随从仆人
/// </summary>
public class AIActionChangeTargetToSsv : AIAction
{
    public override void BeginAction()
    {
        if (aiInfo.ownerMaster.sservants.Count > 0)
        {
            aiInfo.owner.SetTarget(null);
            aiInfo.target = aiInfo.ownerMaster.sservants.RandomItem().GetComponent<HPComponent>();
        }
        base.BeginAction();
    }
}
