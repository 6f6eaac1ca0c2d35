/// <summary>
/// 判断地上是否已经存在两个传送点
/// </summary>
public class AIRequireMoreThanTwoTelportSpot : AIRequirement
{
    /// <summary>
    /// Scans the placed buildings for teleport spots and turns true when it finds the second one,
    /// ending the scan there; with zero or one spot the result stays false.
    /// </summary>
    protected override bool IsSatisfied()
    {
        var count = 0;
        val = false;
        foreach (var build in BuildManager.Instance.PlacedBuildingsList)
        {
            if (build.id == EPropId.pi_teleportSpot)
            {
                count++;
                val = count > 1;
                if (val)
                    break;
            }
        }
        return base.IsSatisfied();
    }
}
