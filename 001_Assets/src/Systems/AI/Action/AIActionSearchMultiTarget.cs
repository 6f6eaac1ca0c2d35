/// <summary>
/// On the owner's throttled frame, assigns up to targetNum targets from HitLayers within range when
/// the first TargetOrderList entry is hit, then finishes; other frames do nothing.
/// </summary>
public class AIActionSearchMultiTarget : AIActionSearchTarget
{
    public int targetNum;

    public override void TickAction(float tick)
    {
        var updateFreqMod = GameManager.Instance.frameSkipCount * 2;
        if (GameManager.Instance.fixedFrameCount % updateFreqMod == aiInfo.owner.updateId % updateFreqMod)
        {
            if(TargetOrderList[0] == ETargetObj.hit)
            {
                aiInfo.owner.SetMultipleTargets(aiInfo.owner.HitLayers, false, range, targetNum);
            }
            isDone = true;
        }
    }
}
