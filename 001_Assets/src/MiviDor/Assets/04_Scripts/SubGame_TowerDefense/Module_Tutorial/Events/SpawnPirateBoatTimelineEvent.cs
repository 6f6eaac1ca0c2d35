/*
 * Plays a timeline cutscene when a pirate boat spawns, through the static
 * PirateBoat.OnPirateBoatSpawn event, which is subscribed without any scene check. The detection
 * window opens detectingDelay seconds after the spawn and closes detectingDelay plus
 * detectingDuration seconds after it, e.g. at 1 s and 3 s with the defaults. The progression
 * spawns and plays the cutscene for cutsceneId, waits for its director to stop and then resumes
 * the game-over coroutine.
 */
using MEC;
using Sirenix.OdinInspector;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;

// 0: ...?
// 1: none
public class SpawnPirateBoatTimelineEvent : InteractEvent
{
    [Tooltip("prevent execute order issue")]
    public float detectingDelay = 1;
    [Tooltip("0 or minus means detecting in whole time")]
    public float detectingDuration = 2;
    public CutsceneId cutsceneId;

    private bool timelineStopped;
    public override void AssignEventTrigger()
    {
        PirateBoat.OnPirateBoatSpawn += DelayBeginDetecting;
        PirateBoat.OnPirateBoatSpawn += DelayEndDetecting;
    }

    public override void UnassignEventTrigger()
    {
        PirateBoat.OnPirateBoatSpawn -= DelayBeginDetecting;
        PirateBoat.OnPirateBoatSpawn -= DelayEndDetecting; ;
    }
    private void DelayBeginDetecting()
    {
        UpdateEx.DelayRun(detectingDelay, this.TryBeginDetecting);
    }
    private void DelayEndDetecting()
    {
        UpdateEx.DelayRun(detectingDuration + detectingDelay, this.EndDetecting);
    }

    /// <summary>
    /// interact事件的執行流程，事件的內容。
    /// return 'float.NegativeInfinity' to stop
    /// </summary>
    /// <returns></returns>
    public override IEnumerator<float> EventProgression()
    {
        // Each failed lookup or spawn ends the progression with no log and without resuming the
        // game-over coroutine.
        if (!CutsceneManager.Instance.CutsceneDict.ContainsKey(cutsceneId))
        {
            yield break;
        }

        var cutsceneAsset = CutsceneManager.Instance.CutsceneDict[cutsceneId];
        if (cutsceneAsset == null)
        {
            yield break;
        }
        var spawnedDirectorCtrl = GameManager.Instance.Spawn(cutsceneAsset.gameObject, cutsceneAsset.transform.position).GetComponent<DirectorController>();
        if (spawnedDirectorCtrl == null)
        {
            yield break;
        }

        spawnedDirectorCtrl.SetupAndPlay();

        timelineStopped = false;
        spawnedDirectorCtrl.Director.stopped += Director_stopped;
        // Only Director_stopped sets timelineStopped; the handler is removed once the wait ends,
        // so the spawned director no longer calls into this event.
        yield return Timing.WaitUntilTrue(() => timelineStopped);
        spawnedDirectorCtrl.Director.stopped -= Director_stopped;

        GameManager.Instance.SceneManager_TD.ResumeGameOverCoroutine();
    }

    private void Director_stopped(PlayableDirector playableDirector)
    {
        timelineStopped = true;
    }
}
