/*
 * Plays a cutscene when a particular prop's interaction ends. Each ended interactable is filtered
 * to Props whose id matches interactableId. A match opens a detection window from detectingDelay
 * to detectingDelay plus detectingDuration seconds later. When the trigger fires, the cutscene
 * registered under cutsceneId is spawned and played. The progression then waits for its director
 * to stop before resuming the game-over coroutine.
 */
using Builtin.Common.Framework;
using MEC;
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 當場景上某物件消失，隨之觸發timeline
/// </summary>
public class EndInteractableTimelineEvent : InteractEvent
{
    [TooltipAttribute("prevent execute order issue")]
    public float detectingDelay = 1;
    [TooltipAttribute("0 or minus means detecting in whole time")]
    public float detectingDuration = 2;
    public EPropId interactableId;
    public CutsceneId cutsceneId;
    private bool timelineStopped;

    public override void AssignEventTrigger()
    {
        Interactable.OnInteractableEnd += DelayBeginDetecting;
        Interactable.OnInteractableEnd += DelayEndDetecting;
    }

    public override void UnassignEventTrigger()
    {
        Interactable.OnInteractableEnd -= DelayBeginDetecting;
        Interactable.OnInteractableEnd -= DelayEndDetecting;
    }

    private void DelayBeginDetecting(GameObject interactable)
    {
        if (!interactable.TryGetComponent(out Prop prop) || prop.id != interactableId) return;

        UpdateEx.DelayRun(detectingDelay, TryBeginDetecting);
    }

    private void DelayEndDetecting(GameObject interactable)
    {
        if (!interactable.TryGetComponent(out Prop prop) || prop.id != interactableId) return;

        UpdateEx.DelayRun(detectingDuration + detectingDelay, EndDetecting);
    }

    public override IEnumerator<float> EventProgression()
    {
        // Any lookup or spawn failure ends the progression early, and in that case the game-over
        // coroutine is not resumed.
        if (!CutsceneManager.Instance.CutsceneDict.ContainsKey(cutsceneId)) yield break;
        DirectorController cutscene = CutsceneManager.Instance.CutsceneDict[cutsceneId];
        if (cutscene == null) yield break;

        DirectorController spawnedDirectorCtrl = GameManager.Instance.Spawn(cutscene.gameObject, cutscene.transform.position)
            .GetComponent<DirectorController>();
        if (spawnedDirectorCtrl == null) yield break;
        spawnedDirectorCtrl.SetupAndPlay();

        // The flag is cleared before subscribing so that a stop from an earlier run cannot end
        // this wait at once.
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
