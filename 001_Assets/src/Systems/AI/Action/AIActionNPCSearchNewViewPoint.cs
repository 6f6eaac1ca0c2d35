/// <summary>
/// When begun, gives the owner NPC, if any, a random view point from NpcManager.
/// </summary>
public class AIActionNPCSearchNewViewPoint : AIAction
{
    public override void BeginAction()
    {
        if (aiInfo.ownerNPC)
        {
            aiInfo.ownerNPC.viewPoint = NpcManager.Instance.GetRandomViewPoint(aiInfo.ownerNPC);
        }
        base.BeginAction();
    }
}
