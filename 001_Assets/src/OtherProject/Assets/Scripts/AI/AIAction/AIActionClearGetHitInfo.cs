/// <summary>
/// Resets the recorded hit info to default before the base begin runs.
/// </summary>
public class AIActionClearGetHitInfo : AIAction
{
    public override void BeginAction()
    {
        aiInfo.damageInfo = default(FHitInfo);
        base.BeginAction();
    }
}
