/*
 * Gives the current time from a network UTC time once SetNetworkUtcTime has been called, advancing
 * that time by Unity's real time since the call. Until then it falls back to the device clock. The
 * stamp properties convert these times to Unix seconds or milliseconds.
 */
using UnityEngine;
using System;

public static class NtpEx
{
    private const string kTag = nameof(NtpEx);

    static DateTime _ntpDate;
    static float _responseReceivedTime;
    static bool dateSynchronized { get; set; }

    public static DateTime Now
    {
        get
        {
            if (!dateSynchronized) return DateTime.Now;
            // E.g. a network time set 30 s of real time ago yields that time plus 30 s, converted
            // to local time.
            return _ntpDate.AddSeconds(Time.realtimeSinceStartup - _responseReceivedTime).ToLocalTime();
        }
    }

    public static DateTime UtcNow
    {
        get
        {
            if (!dateSynchronized) return DateTime.UtcNow;
            return _ntpDate.AddSeconds(Time.realtimeSinceStartup - _responseReceivedTime);
        }
    }
    
    public static int NowStamp => DateTimeUtil.GetUnixStamp(Now);
    public static long NowStampMS => DateTimeUtil.GetUnixStampMS(Now);
    public static int UTCNowStamp => DateTimeUtil.GetUnixStamp(UtcNow);
    public static long UTCNowStampMS => DateTimeUtil.GetUnixStampMS(UtcNow);

    public static DateTimeOffset SetNetworkUtcTime(DateTimeOffset dateTime)
    {
        _ntpDate = dateTime.DateTime;
        _responseReceivedTime = Time.realtimeSinceStartup;
        dateSynchronized = true;
        return dateTime;
    }
}
