/*
 * Holds each event's fire count, last fire time, and unsaved detection start time.
 */
using Sirenix.Serialization;
using System;

public class InteractEventInfo
{
    public int eventFireTimes;
    public DateTime eventLastFireDataTime;
    [ES3NonSerializable]
    public float eventDetectingBeginTimestamp;
}
