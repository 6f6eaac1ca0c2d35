/*
 * Plays a timeline cutscene at a chosen moment of a tower defense level: on game clear, on the
 * start or clear of one wave, or otherwise on entering the TD scene. AssignEventTrigger picks one
 * trigger, checking OnGameClear, then OnWaveClear, then OnWaveBegin, and also how detection ends:
 * after detectingDelay plus detectingDuration when the duration is positive, or at a later event
 * when it is zero or less. With pause and OnGameClear set, the Post hooks pause the game-over
 * coroutine when detection starts and resume it afterwards.
 */
using MEC;
using Sirenix.OdinInspector;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;

// 0: ...?
// 1: none
public class TdTimelineEvent : InteractEvent
{
    [Tooltip("prevent execute order issue")]
    public float detectingDelay = 1f;
    [Tooltip("0 or minus means detecting in whole time")]
    public float detectingDuration = 2f;
    public CutsceneId cutsceneId;
    public bool OnWaveBegin;
    public bool OnWaveClear;
    /// <summary>
    /// Compared with the wave number passed by OnEnterNight or OnClearEnemyOfWave; the number
    /// waveId + 1 ends detection when detectingDuration is zero or less.
    /// </summary>
    public int waveId;
    public bool OnGameClear;
    /// <summary>
    /// Takes effect only together with OnGameClear, in the Post hooks and in DelayBeginDetecting.
    /// </summary>
    public bool pause;

    private bool timelineStopped;
    public override void AssignEventTrigger()
    {
        var sceneManager_TD = GameManager.Instance.SceneManager_TD;
        if (sceneManager_TD == null) {
            return;
        }
            

        // OnGameClear wins over the other flags; the early return means OnWaveClear and
        // OnWaveBegin are ignored when it is set.
        if (OnGameClear)
        {
            sceneManager_TD.OnGameClear += DelayBeginDetecting;
            if (detectingDuration <= 0)
            {
                sceneManager_TD.OnExitTd += EndDetecting;
            }
            else
            {
                sceneManager_TD.OnGameClear += DelayEndDetecting;
            }
            return;
        }

        if (OnWaveClear) 
        {
            WaveManager.Instance.OnClearEnemyOfWave += DetectOnCertainWave; 
            return;
        }

        if (OnWaveBegin)
        {
            WaveManager.Instance.OnEnterNight += DetectOnCertainWave;
            if (detectingDuration <= 0)
            {
                sceneManager_TD.OnExitTd += EndDetecting;
            }
        }
        else
        {
            // With none of the three flags set, detection starts on entering the TD scene and, for
            // a non-positive duration, ends when the first wave begins.
            sceneManager_TD.OnEnterTd += DelayBeginDetecting;
            if (detectingDuration <= 0)
            {
                WaveManager.Instance.OnBeginFirstWave += EndDetecting;
            }
            else
            {
                sceneManager_TD.OnEnterTd += DelayEndDetecting;
            }
        }

    }

    /// <summary>
    /// Must take the same branch as AssignEventTrigger to remove the handlers it added, so the
    /// flags and detectingDuration must not change while the event is assigned.
    /// </summary>
    public override void UnassignEventTrigger()
    {
        var sceneManager_TD = GameManager.Instance.SceneManager_TD;
        if (sceneManager_TD == null) {
            return;
        }

        if (OnGameClear)
        {
            sceneManager_TD.OnGameClear -= DelayBeginDetecting;
            if (detectingDuration <= 0)
            {
                sceneManager_TD.OnExitTd -= EndDetecting;
            }
            else
            {
                sceneManager_TD.OnGameClear -= DelayEndDetecting;
            }
            return;
        }

        if (OnWaveClear)
        {
            WaveManager.Instance.OnClearEnemyOfWave -= DetectOnCertainWave; 
            return;
        }

        if (OnWaveBegin)
        {
            WaveManager.Instance.OnEnterNight -= DetectOnCertainWave;
            if (detectingDuration <= 0)
            {
                sceneManager_TD.OnExitTd -= EndDetecting;
            }
        }
        else
        {
            sceneManager_TD.OnEnterTd -= DelayBeginDetecting;
            if (detectingDuration <= 0)
            {
                WaveManager.Instance.OnBeginFirstWave -= EndDetecting;
            }
            else
            {
                sceneManager_TD.OnEnterTd -= DelayEndDetecting;
            }
        }

    }

    protected override void PostFirstDetecting()
    {
        // Pairs with PostTryBeginDetecting below: the game-over coroutine paused there is resumed
        // here when no progression is running.
        if (eventProgressionCoroutineHandle.IsRunning == false 
            && pause && OnGameClear)
        {
            GameManager.Instance.SceneManager_TD.ResumeGameOverCoroutine(); // 此事件的開始偵測的位置太晚，所以才在顯示預設結束後再來顯示
        }
    }

    protected override void PostTryBeginDetecting(bool beginDetecting)
    {
        if (beginDetecting && pause && OnGameClear) {
            GameManager.Instance.SceneManager_TD.PauseGameOverCoroutine(); // 太晚執行會導致勝利teo提前結束
        }
    }

    /// <summary>
    /// For pause with OnGameClear the delay is skipped, so detection starts, and the pause hook
    /// runs, inside the same game-clear callback.
    /// </summary>
    private void DelayBeginDetecting()
    {
        if (pause && OnGameClear)
        {
            this.TryBeginDetecting();
        }
        else {
            UpdateEx.DelayRun(detectingDelay, this.TryBeginDetecting);
        }

    }
    private void DelayEndDetecting()
    {
        UpdateEx.DelayRun(detectingDuration + detectingDelay, this.EndDetecting);
    }

    /// <summary>
    /// Example with waveId 3 and detectingDuration 2: wave 3 starts detection after detectingDelay
    /// and ends it 3 s after the event with the default delay; with duration 0, detection lasts
    /// until wave 4 is reported. Other wave numbers do nothing.
    /// </summary>
    private void DetectOnCertainWave(int waveId)
    {
        if (waveId == this.waveId)
        {
            DelayBeginDetecting();
            if (detectingDuration > 0)
            {
                DelayEndDetecting();
            }
        }
        else if (waveId == this.waveId + 1 && detectingDuration <= 0)
        {
            EndDetecting();
        }
    }

    /// <summary>
    /// interact事件的執行流程，事件的內容。
    /// return 'float.NegativeInfinity' to stop
    /// </summary>
    /// <returns></returns>
    public override IEnumerator<float> EventProgression()
    {
        // Each failed lookup or spawn logs an error and ends the progression without resuming the
        // game-over coroutine.
        if (!CutsceneManager.Instance.CutsceneDict.ContainsKey(cutsceneId))
        {
            Debug.LogError("Invalid cutsceneId");
            yield break;
        }

        var cutsceneAsset = CutsceneManager.Instance.CutsceneDict[cutsceneId];
        if (cutsceneAsset == null)
        {
            Debug.LogError("Value of cutsceneId is null");
            yield break;
        }
        var spawnedDirectorCtrl = GameManager.Instance.Spawn(cutsceneAsset.gameObject, cutsceneAsset.transform.position).GetComponent<DirectorController>();
        if (spawnedDirectorCtrl == null)
        {
            Debug.LogError("Cannot spawn DirectorController");
            yield break;
        }

        spawnedDirectorCtrl.SetupAndPlay();

        timelineStopped = false;
        spawnedDirectorCtrl.Director.stopped += Director_stopped;
        yield return Timing.WaitUntilTrue(() => timelineStopped);
        spawnedDirectorCtrl.Director.stopped -= Director_stopped;

        GameManager.Instance.SceneManager_TD.ResumeGameOverCoroutine();
    }

    private void Director_stopped(PlayableDirector playableDirector)
    {
        timelineStopped = true;
    }
}
