/*
 * Plays a cutscene when an enemy with enemyId switches to actionId. A matching spawn subscribes to
 * that enemy AI's action changes. The first change into actionId unsubscribes and calls
 * TryBeginDetecting, and the enemy's death ends detection and drops the reference. The progression
 * spawns the cutscene under cutsceneId, waits for its director to stop, and then resumes the
 * game-over coroutine.
 */
using MEC;
using System.Collections.Generic;
using UnityEngine;

public class EnemyActionTimelineEvent : InteractEvent
{
    public EPropId enemyId;
    public int actionId;
    public CutsceneId cutsceneId;
    [TooltipAttribute("0 or minus means detecting in whole time")]
    private bool timelineStopped;
    private AIController enemyAi;

    public override void AssignEventTrigger()
    {
        if (WaveManager.Instance != null)
        {
            WaveManager.Instance.OnSpawnEnemy += OnSpawnEnemy;
            WaveManager.Instance.OnEnemyDie += OnEnemyDie;
        }
    }

    public override void UnassignEventTrigger()
    {
        if (WaveManager.Instance != null)
        {
            WaveManager.Instance.OnSpawnEnemy -= OnSpawnEnemy;
            WaveManager.Instance.OnEnemyDie -= OnEnemyDie;
        }
    }

    private void OnSpawnEnemy(Transform enemyTrans)
    {
        if (enemyTrans.TryGetComponent(out Enemy enemy) && enemy.id == enemyId)
        {
            // Only one AI is tracked. A later matching spawn replaces enemyAi, while the earlier
            // AI keeps its subscription.
            enemyAi = enemy.GetComponent<AIController>();
            enemyAi.OnChangeAction += OnChangeAction;
        }
    }

    private void OnEnemyDie(Transform enemyTrans)
    {
        if (enemyTrans.TryGetComponent(out Enemy enemy) && enemy.id == enemyId)
        {
            EndDetecting();
            enemyAi = null;
        }
    }

    private void OnChangeAction()
    {
        // The Unity object check also treats a destroyed AI as missing.
        if (!enemyAi || enemyAi.currentAction == null ||
                enemyAi.currentAction.actionId != actionId) return;

        // Unsubscribing here means one spawn can start detection only once.
        enemyAi.OnChangeAction -= OnChangeAction;
        TryBeginDetecting();
    }

    public override IEnumerator<float> EventProgression()
    {
        if (!CutsceneManager.Instance.CutsceneDict.ContainsKey(cutsceneId)) yield break;
        DirectorController cutscene = CutsceneManager.Instance.CutsceneDict[cutsceneId];
        if (cutscene == null) yield break;

        DirectorController spawnedDirectorCtrl = GameManager.Instance.Spawn(cutscene.gameObject, cutscene.transform.position)
            .GetComponent<DirectorController>();
        if (spawnedDirectorCtrl == null) yield break;
        spawnedDirectorCtrl.SetupAndPlay();

        // The flag is cleared before subscribing so that a stop from an earlier run cannot end
        // this wait immediately.
        timelineStopped = false;
        spawnedDirectorCtrl.Director.stopped += Director_stopped;
        yield return Timing.WaitUntilTrue(() => timelineStopped);
        spawnedDirectorCtrl.Director.stopped -= Director_stopped;
        GameManager.Instance.SceneManager_TD.ResumeGameOverCoroutine();
    }

    private void Director_stopped(UnityEngine.Playables.PlayableDirector playableDirector)
    {
        timelineStopped = true;
    }
}
