/*
 * Sets every child of the owner active, or inactive when bDeactivate is true. TickAction holds the
 * action until each child's activeSelf matches, and only then hands the tick to the base.
 */
using Framework.Physics;
using Spine.Unity.Examples;
using UnityEngine;


public class AIActionActivateChildren : AIAction
{
    public bool bDeactivate = false;
    public override void BeginAction()
    {
        for (var i = 0; i < aiInfo.owner.transform.childCount; i++)
        {
            aiInfo.owner.transform.GetChild(i).gameObject.SetActive(!bDeactivate);
        }
        base.BeginAction();
    }

    public override void TickAction(float tick)
    {
        for (var i = 0; i < aiInfo.owner.transform.childCount; i++)
        {
            // A child whose activeSelf still equals bDeactivate has not switched yet, so the tick
            // returns early and the base tick does not run this frame.
            if (aiInfo.owner.transform.GetChild(i).gameObject.activeSelf==bDeactivate)
            {
                return;
            }
        }
        base.TickAction(tick);
    }
}
