/*
 * Hides the owner by disabling every child renderer, its collider and its HP slider, and waits
 * interval seconds. On exit it moves the owner to showPos and re-enables them.
 */
using UnityEngine;
using cfg;
using AYellowpaper.SerializedCollections;
using UnityEngine.Events;


public class AIActionHideAndShow : AIAction
{
    public float interval;
    public Vector3 showPos;
    float beginTime;
    public override void BeginAction()
    {
        var rends = aiInfo.owner.GetComponentsInChildren<Renderer>();
        foreach(var rend in rends)
        {
            rend.enabled = false;
        }
        aiInfo.owner.GetComponent<Collider2D>().enabled = false;

        aiInfo.owner.hpComp.HideSlider = true;

        beginTime = Time.fixedTime;
        base.BeginAction();
    }

    public override void TickAction(float tick)
    {
        // With an interval of 999 or more, the base tick never runs, and the owner stays hidden
        // until the action is exited some other way.
        if(Time.fixedTime - beginTime > interval && interval < 999f)
        {
            base.TickAction(tick);
        }
        
    }

    public override void ExitAction()
    {
        aiInfo.owner.transform.position = showPos;
        var rends = aiInfo.owner.GetComponentsInChildren<Renderer>();
        foreach (var rend in rends)
        {
            rend.enabled = true;
        }
        aiInfo.owner.GetComponent<Collider2D>().enabled = true;

        aiInfo.owner.hpComp.HideSlider = false;
        base.ExitAction();
    }
}
