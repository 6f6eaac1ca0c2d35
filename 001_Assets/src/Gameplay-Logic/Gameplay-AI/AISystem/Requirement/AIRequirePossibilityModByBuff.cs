/// <summary>
/// 判断概率,并受部分buff影响
/// </summary>
public class AIRequirePossibilityModByBuff : AIRequirePossibility
{
    protected override bool IsSatisfied()
    {
        // Adds the values of the owner's buffs with the two listed ids to possibility, then rolls
        // pseudo-randomly, keyed by this instance's hash code. For example, possibility 0.2 plus
        // one such buff of 0.1 rolls at 0.3.
        float offset = 0;
        foreach (var buff in aiInfo.ownerBuff.InBuff)
        {
            if (buff.id == EBuffId.cardbf_stunProbabilityOffset ||
                buff.id == EBuffId.cardbf_incRewindPossibility)
            {
                offset += buff.val;
            }
        }
        var res = PseudoRandomManager.GetPseudoResult(GetHashCode(), possibility + offset);
        val = res;
        return base.IsSatisfied();
    }
}
