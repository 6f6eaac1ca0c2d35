/*
 * A target that measures the largest number of waves started within one time window, and records
 * it as progress when a game is won.
 */
using UnityEngine;
using UnityEngine.Events;

//一段时间内达成连续开启波数
public class TargetMultiWaveCountInCertainTime : TaskTarget
{
    /// <summary>
    /// The window length in seconds, measured from the time the window opened.
    /// </summary>
    public float targetTime;//静止一定时间计数中断

    private int currentMultiWaveCount;
    private int maxMultiWaveCount;
    /// <summary>
    /// Holds when the current window opened; 0 means none has opened yet.
    /// </summary>
    private float waveBeginTimestamp;//上一波开始时间

    public override void AddDelegate()
    {
        if (WaveManager.Instance != null)
        {
            WaveManager.Instance.OnClickNextWaveBtn += OnBeginWave;
        }


        if (GameManager.Instance.SceneManager_TD != null)
        {
            var sceneM = GameManager.Instance.SceneManager_TD;
            sceneM.OnGameOver += OnGameOver;
        }
    }
    public override void RemoveDelegate()
    {
        if (WaveManager.Instance != null)
        {
            WaveManager.Instance.OnClickNextWaveBtn -= OnBeginWave;
        }

        if (GameManager.Instance.SceneManager_TD != null)
        {
            var sceneM = GameManager.Instance.SceneManager_TD;
            sceneM.OnGameOver -= OnGameOver;
        }
    }

    private void OnBeginWave()
    {
        // Opens a new window on the first click or once more than targetTime has passed. With
        // targetTime 10, clicks at 1, 4 and 9 count 3; a click at 12 is 11 seconds after 1, so a
        // new window opens with a count of 1.
        if (waveBeginTimestamp == 0 || Time.time - waveBeginTimestamp > targetTime)
        {
            waveBeginTimestamp = Time.time;
            currentMultiWaveCount = 0;
        }

        if (Time.time - waveBeginTimestamp <= targetTime)
        {
            currentMultiWaveCount++;
            maxMultiWaveCount = Mathf.Max(maxMultiWaveCount, currentMultiWaveCount);
        }
    }

    private void OnGameOver(bool gameClear)
    {
        if (gameClear)
        {
            // Records the best burst seen by this target since its creation, not only in the game
            // just won.
            TargetProgress = maxMultiWaveCount;
        }
    }
}
