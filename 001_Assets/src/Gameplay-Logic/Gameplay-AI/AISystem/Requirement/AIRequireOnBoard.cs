/// <summary>
/// 判断AI是否在船上
/// </summary>
public class AIRequireOnBoard : AIRequirement
{
    protected override bool IsSatisfied()
    {
        // True when the owner's transform has a parent with a Spray component; an owner with no
        // parent fails.
        val = aiInfo.owner.transform.parent != null 
              && aiInfo.owner.transform.parent.GetComponent<Spray>();
        return base.IsSatisfied();
    }
}
