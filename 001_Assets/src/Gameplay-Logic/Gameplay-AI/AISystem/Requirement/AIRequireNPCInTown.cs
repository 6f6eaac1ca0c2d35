/// <summary>
/// 判断自己是否是小镇的NPC
/// </summary>
public class AIRequireNPCInTown : AIRequirement
{
    protected override bool IsSatisfied()
    {
        // True whenever GameManager holds a SceneManager_CMP instance, whatever the owner is.
        val = GameManager.Instance.SceneManager_CMP != null;
        return base.IsSatisfied();
    }
}
