/// <summary>
/// Resets every requirement group in the owner's ActionRequirementList when the action begins,
/// provided aiInfo and owner exist.
/// </summary>
public class AIActionResetRequirement : AIAction
{
    public override void BeginAction()
    {
        if (aiInfo != null && aiInfo.owner)
        {
            foreach (var a in aiInfo.owner.ActionRequirementList)
            {
                a.ResetAllRequirement();
            }
        }
        base.BeginAction();
    }
}
