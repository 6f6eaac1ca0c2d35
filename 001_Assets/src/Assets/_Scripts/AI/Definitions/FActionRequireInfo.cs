/// <summary>
/// Pairs a set of AIRequirement objects with the AIAction objects they gate. MeetAllRequirements
/// gives each requirement the shared FAIInfo before testing it and stops at the first failure, so
/// later requirements keep their previous aiInfo; an empty array yields true. ContinueThink is true
/// when any action has canContinue set. ResetAll runs Reset and then HardReset on requirements,
/// then Reset on actions.
/// </summary>
public class FActionRequireInfo
{
    public AIRequirement[] requirements;
    public AIAction[] actions;

    public bool MeetAllRequirements(FAIInfo info)
    {
        foreach (var requirement in requirements)
        {
            requirement.aiInfo = info;
            if (!requirement.IsSatisfiedBox())
            {
                return false;
            }
        }

        return true;
    }

    public bool ContinueThink()
    {
        foreach (var aiAction in actions)
        {
            if (aiAction.canContinue)
                return true;
        }

        return false;
    }

    public void ResetAllRequirement()
    {
        foreach (var aiRequirement in requirements)
        {
            aiRequirement.Reset();
        }
    }
    public void HardResetAllRequirement()
    {
        foreach (var aiRequirement in requirements)
        {
            aiRequirement.HardReset();
        }
    }

    public void ResetAllActions()
    {
        foreach (var aiAction in actions)
        {
            aiAction.Reset();
        }
    }

    public void PauseAllRequirement()
    {
        foreach (var aiRequirement in requirements)
        {
            aiRequirement.Pause();
        }
    }

    public void ResetAll()
    {
        ResetAllRequirement();
        HardResetAllRequirement();
        ResetAllActions();
    }

}
