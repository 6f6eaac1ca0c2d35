/*
 * Plays a timeline cutscene shortly after an enemy with the configured id is spawned. Both
 * OnSpawnEnemy handlers filter on enemyId: one schedules the start of detection after
 * detectingDelay, the other schedules its end after detectingDelay plus detectingDuration, so with
 * the defaults 1 and 2 the window runs from 1 s to 3 s after the spawn. The progression looks up
 * cutsceneId, spawns the cutscene prefab at its own position, plays it, waits for the director's
 * stopped event and then resumes the game-over coroutine.
 */
using MEC;
using Sirenix.OdinInspector;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;

// 0: ...?
// 1: none
public class SpawnEnemyTimelineEvent : InteractEvent
{
    [Tooltip("0 or minus means detecting in whole time")]
    public float detectingDelay = 1f;
    public float detectingDuration = 2f;
    public EPropId enemyId;
    public CutsceneId cutsceneId;

    private bool timelineStopped;
    public override void AssignEventTrigger()
    {
        if (WaveManager.Instance != null)
        {
            WaveManager.Instance.OnSpawnEnemy += DelayBeginDetecting;
            WaveManager.Instance.OnSpawnEnemy += DelayEndDetecting;
        }
    }

    public override void UnassignEventTrigger()
    {
        if (WaveManager.Instance != null)
        {
            WaveManager.Instance.OnSpawnEnemy -= DelayBeginDetecting;
            WaveManager.Instance.OnSpawnEnemy -= DelayEndDetecting;
        }
    }

    private void DelayBeginDetecting(Transform enemyTrans)
    {
        // TryGetComponent passes over spawned objects without an Enemy component, so only matching
        // enemies schedule anything.
        if (enemyTrans.TryGetComponent<Enemy>(out var enemy)
            && enemy.id == enemyId)
        {
            UpdateEx.DelayRun(detectingDelay, this.TryBeginDetecting);
        }
    }
    private void DelayEndDetecting(Transform enemyTrans)
    {
        if (enemyTrans.TryGetComponent<Enemy>(out var enemy)
           && enemy.id == enemyId)
        {
            UpdateEx.DelayRun(detectingDuration + detectingDelay, this.EndDetecting);
        }
    }

    /// <summary>
    /// interact事件的執行流程，事件的內容。
    /// return 'float.NegativeInfinity' to stop
    /// </summary>
    /// <returns></returns>
    public override IEnumerator<float> EventProgression()
    {
        // A missing key, a null asset or a spawned object without DirectorController each end the
        // progression quietly, before anything plays and without resuming the game-over coroutine.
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

        // The flag is reset before subscribing so a stop from an earlier run cannot end this wait.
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
