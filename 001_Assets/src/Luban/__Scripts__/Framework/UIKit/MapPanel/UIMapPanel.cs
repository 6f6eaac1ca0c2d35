/*
 * Shows or hides the mission timer text depending on how far the player has gone in earlier
 * levels. The timer stays visible only while every available mission with a lower Lv than the
 * current one has selectedEliteWave at least equal to its TotalWaveCount. Start subscribes two
 * checks: one runs when the game starts and sets the timer directly, and one runs at each new wave
 * and animates any change. OnDestroy removes both. The timer reference is looked up lazily in
 * OnActivate, so activation has to happen before either event fires.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// 主界面
/// </summary>
public class UIMapPanel : UIPanel
{
    //navPanel
    TimerText timerTxt;

    protected override void Start()
    {
        base.Start();
        
        SceneManagerTowerDefense scene = GameManager.Instance.SceneManager_TD;
        scene.OnGameStart += CheckTimerActivate;

        WaveManager.Instance.OnBeginNextWave += CheckTimerOnBeginNextWave;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        SceneManagerTowerDefense scene = GameManager.Instance.SceneManager_TD;
        scene.OnGameStart -= CheckTimerActivate;
        WaveManager.Instance.OnBeginNextWave -= CheckTimerOnBeginNextWave;
    }

    private void CheckTimerActivate()
    {
        // At level 1 or below this handler leaves the timer as it is, while the wave handler
        // treats the same case as visible.
        if(GameManager.Instance.SceneManager_TD.currentMission.Lv>1)
        {
            bool TimerTextState = true;

            // Example: current Lv 3, and a Lv 1 mission has selectedEliteWave 2 of 3 total waves;
            // that one mission is enough to hide the timer.
            foreach (var item in MissionManager.Instance.AvailMissionList)
            {
                if (item.Lv< GameManager.Instance.SceneManager_TD.currentMission.Lv)
                {
                    if (item.selectedEliteWave < item.TotalWaveCount)
                    {
                        TimerTextState=false;
                    }
                }
            }

            if (TimerTextState)
            {
                timerTxt.gameObject.SetActive(true);
            }
            else
            {
                timerTxt.gameObject.SetActive(false);
            }
        }
    }

    public void UpdateTimerTxt()
    {
        timerTxt.UpdateMissionTime();
    }

    private void CheckTimerOnBeginNextWave()
    {
        bool TimerTextState = true;

        if (GameManager.Instance.SceneManager_TD.currentMission.Lv > 1)
        {
            foreach (var item in MissionManager.Instance.AvailMissionList)
            {
                if (item.Lv < GameManager.Instance.SceneManager_TD.currentMission.Lv && item.selectedEliteWave < item.TotalWaveCount)
                {
                    TimerTextState = false;
                }
            }
        }

        // Only a change of state is animated: a hidden timer pops in from zero scale with OutBack
        // over 0.25 seconds.
        if (TimerTextState && !timerTxt.gameObject.activeSelf)
        {
            timerTxt.gameObject.SetActive(true);
            timerTxt.transform.localScale = Vector2.zero;;
            timerTxt.transform.DOScale(1f, 0.25f).SetEase(Ease.OutBack);
        }
        else if(!TimerTextState && timerTxt.gameObject.activeSelf)
        {
            // Deactivation waits for the shrink to finish. The handler then unsubscribes, so later
            // waves no longer re-check; only the game-start check can bring the timer back.
            timerTxt.transform.DOScale(0f, 0.25f).SetEase(Ease.InBack).OnComplete(() =>timerTxt.gameObject.SetActive(false));
            WaveManager.Instance.OnBeginNextWave -= CheckTimerOnBeginNextWave;
        }
    }
    
    public override void OnActivate(params object[] objs)
    {
        // Cached after the first lookup, so the deep search by name happens only once per panel
        // instance.
        if (!timerTxt)
        {
            timerTxt = transform.FindDeepChild("TimeText").GetComponent<TimerText>();
        }

        base.OnActivate(objs);
    }
}
