/*
 * Satisfied while the UI manager's main task panel exists and is active; a null panel gives false.
 */
using Builtin.Common.Framework;

public class RequireOpenTaskCenterPanel : InteractEventRequirement
{
    public override bool IsSatisfied(InteractEventInfo interactEvent)
    {
        var panel = UIManager.Instance.UIMainTaskPanel;
        if (panel == null)
        {
            return false;
        }
        return panel.bActive;
    }
}
