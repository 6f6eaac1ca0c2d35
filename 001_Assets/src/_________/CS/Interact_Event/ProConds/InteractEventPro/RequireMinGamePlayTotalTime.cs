/*
 * Satisfied once total play time, rounded to a whole number, reaches the configured h:m:s
 * converted to seconds. For example, 1h 30m 0s becomes 5400.
 */
using UnityEngine;

public class RequireMinGamePlayTotalTime : InteractEventRequirement
{
    public PlayTime minPlayTime;

    public override bool IsSatisfied(InteractEventInfo interactEvent)
    {
        return Mathf.Round(GameManager.Instance.TotalPlayTime.Value) >=
               minPlayTime.s + minPlayTime.m * 60 + minPlayTime.h * 3600;
    }

    [System.Serializable]
    public struct PlayTime
    {
        public int h;
        public int m;
        public int s;
    }
}
