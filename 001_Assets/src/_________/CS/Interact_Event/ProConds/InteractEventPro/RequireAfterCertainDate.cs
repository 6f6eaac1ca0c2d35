/*
 * Satisfied once the device's local clock reaches a configured date and time. The target DateTime
 * is built from the serialized Date and TimeOfDay on the first check and reused after that.
 */
using System;
using UnityEngine;

public class RequireAfterCertainDate : InteractEventRequirement
{
    public Date minDate;
    public TimeOfDay minTime;
    private DateTime date;
    
    public override bool IsSatisfied(InteractEventInfo interactEvent)
    {
        // default marks the not-yet-built state, so later edits to minDate or minTime are not
        // picked up.
        if (date == default)
        {
            // The DateTime constructor throws for out-of-range parts, such as month 13 or hour 24.
            date = new DateTime(minDate.y, minDate.m, minDate.d, minTime.h, minTime.m, minTime.s);
        }
        return DateTime.Now >= date;
    }
    
    [System.Serializable]
    public struct Date
    {
        public int y;
        public int m;
        public int d;
    }
    
    [System.Serializable]
    public struct TimeOfDay
    {
        public int h;
        public int m;
        public int s;
    }
}
