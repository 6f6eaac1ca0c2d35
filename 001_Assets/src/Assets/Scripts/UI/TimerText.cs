/*
 * Shows elapsed mission time as a clock. The time is the sum of gameTime over AvailMissionList,
 * captured by UpdateMissionTime, plus the current scene's GameTime, and it is redrawn every frame.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using TEngine;
using System;

public class TimerText : MonoBehaviour
{
    Text text;

    float previousMissionTime;

    void Start()
    {
        UpdateMissionTime();
    }

    public void UpdateMissionTime()
    {
        // Reset before summing, so repeated calls recompute the total instead of adding to it.
        previousMissionTime = 0;
        if (MissionManager.Instance)
        {
            foreach (var mission in MissionManager.Instance.AvailMissionList)
            {
                previousMissionTime += mission.gameTime;
            }
        }
    }

    void Update()
    {
        if (!text)
        {
            text = GetComponentInChildren<Text>(true);
        }
        if (GameManager.Instance.SceneManager_TD)
        {
            TimeSpan ts = TimeSpan.FromSeconds(previousMissionTime + GameManager.Instance.SceneManager_TD.GameTime);
            // Hours appear only once an hour has passed: 3725 seconds shows 01:02:05, while 125
            // seconds shows 02:05.
            if (ts.Hours > 0)
            {
                text.text = ts.ToString(@"hh\:mm\:ss");
            }
            else
            {
                text.text = ts.ToString(@"mm\:ss");
            }
            text.color = Color.white;
        }
    }
}
