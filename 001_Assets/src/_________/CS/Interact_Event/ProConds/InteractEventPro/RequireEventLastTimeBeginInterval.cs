/*
 * Satisfied once at least interval seconds of wall-clock time have passed since this event last
 * fired.
 */
using UnityEngine;

public class RequireEventLastTimeBeginInterval : InteractEventRequirement
{
    public float interval;

    public override bool IsSatisfied(InteractEventInfo interactEvent)
    {
        return (System.DateTime.Now - interactEvent.eventLastFireDataTime).TotalSeconds >= interval;
    }
}
