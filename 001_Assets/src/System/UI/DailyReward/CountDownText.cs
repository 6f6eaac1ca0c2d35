/*
 * Shows the time from NtpEx.UtcNow to endTime, clamped at zero, and redraws it every frame once
 * SetEndTime has run. It keeps showing zeros after the end.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// 显示到某个服务器时间（UTC）为止的剩余时间，每帧刷新
[RequireComponent(typeof(Text))]
public class CountDownText : MonoBehaviour
{
    private Text _text;
    protected DateTime endTime;
    private bool _running;

    public Text text => _text ? _text : (_text = GetComponent<Text>());

    public void SetEndTime(DateTime time)
    {
        endTime = time;
        _running = true;
        Refresh();
    }

    protected virtual void Update()
    {
        if (_running) Refresh();
    }

    protected virtual void Refresh()
    {
        var left = endTime - NtpEx.UtcNow;
        if (left < TimeSpan.Zero) left = TimeSpan.Zero;
        text.text = Format(left);
    }

    /// <summary>
    /// Days appear only when a whole day remains: 1 day 2 h 3 min 4 s prints 1d 02:03:04, while 5 h
    /// prints 05:00:00.
    /// </summary>
    protected static string Format(TimeSpan left) =>
        left.Days > 0
            ? $"{left.Days}d {left.Hours:00}:{left.Minutes:00}:{left.Seconds:00}"
            : $"{left.Hours:00}:{left.Minutes:00}:{left.Seconds:00}";
}
