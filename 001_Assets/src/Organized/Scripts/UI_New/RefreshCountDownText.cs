/*
 * A countdown that, once its end has passed, pushes the end forward by whole periods so it keeps
 * counting to the next refresh.
 */
using System;

/// 周期刷新的倒计时：到点后自动顺延一个周期继续倒数
public class RefreshCountDownText : CountDownText
{
    private long _period;

    /// endStamp：Unix 秒；period：刷新周期（秒）
    public void BeginCountDown(long endStamp, long period)
    {
        _period = period;
        SetEndTime(DateTimeOffset.FromUnixTimeSeconds(endStamp).UtcDateTime);
    }

    protected override void Refresh()
    {
        // With a period of 0 or less the end is never moved.
        if (_period > 0)
        {
            var now = NtpEx.UtcNow;
            while (endTime <= now) endTime = endTime.AddSeconds(_period);
        }
        base.Refresh();
    }
}
