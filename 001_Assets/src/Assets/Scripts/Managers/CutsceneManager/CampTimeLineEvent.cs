/*
 * Plays the cutscene registered under cutsceneId when the player enters camp, within a detection
 * window tied to camp events. Entering camp schedules TryBeginDetecting after detectingDelay. The
 * window closes on leaving camp when detectingDuration is zero or below; otherwise it closes
 * detectingDuration plus detectingDelay after entry. EventProgression spawns a copy of the stored
 * DirectorController at its position, plays it and waits until its PlayableDirector reports
 * stopped.
 */
using System.Collections.Generic;
using static Events;
using MEC;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class CampTimeLineEvent : InteractEvent
{
    public CutsceneId cutsceneId;
    [Tooltip("0 or minus means detecting in whole time")] 
    public float detectingDuration;
    [Tooltip("prevent execute order issue")]
    public float detectingDelay = 1f;
    
    public override void AssignEventTrigger()
    {
        SceneManagerCamp camp = GameManager.Instance.SceneManager_CMP;
        if (camp != null)
        {
            camp.OnEnterCamp += DelayBeginDetecting;
            
            // This branch must match the one in UnassignEventTrigger, so detectingDuration should
            // not change while subscribed, or the wrong handler is removed.
            if (detectingDuration <= 0f)
            {
                camp.OnExitCamp += EndDetecting;
            }
            else
            {
                camp.OnEnterCamp += DelayEndDetecting;
            }
        }
    }

    public override void UnassignEventTrigger()
    {
        SceneManagerCamp camp = GameManager.Instance.SceneManager_CMP;
        if (camp != null)
        {
            camp.OnEnterCamp -= DelayBeginDetecting;
            
            if (detectingDuration <= 0f)
            {
                camp.OnExitCamp -= EndDetecting;
            }
            else
            {
                camp.OnEnterCamp -= DelayEndDetecting;
            }
        }
    }

    private void DelayBeginDetecting()
    {
        UpdateEx.DelayRun(detectingDelay, TryBeginDetecting);
    }
    
    private void DelayEndDetecting()
    {
        // Counted from camp entry, so the window itself lasts detectingDuration: with the default
        // delay of 1 and a duration of 5, detection begins at 1 and ends at 6.
        UpdateEx.DelayRun(detectingDuration + detectingDelay, EndDetecting);
    }

    private bool timelineStopped;
    
    public override IEnumerator<float> EventProgression()
    {
        if (!CutsceneManager.Instance.CutsceneDict.ContainsKey(cutsceneId))
            yield break;
        
        DirectorController d = CutsceneManager.Instance.CutsceneDict[cutsceneId];
        if (d == null)
        {
            yield break;
        }

        var spawnedDirector = GameManager.Instance.Spawn(d.gameObject, d.transform.position);
        DirectorController spawnedDirectorCtrl = spawnedDirector.GetComponent<DirectorController>();
        if (spawnedDirectorCtrl == null)
        {
            yield break;
        }
        
        spawnedDirectorCtrl.SetupAndPlay();
        timelineStopped = false;
        spawnedDirectorCtrl.Director.stopped += Director_stopped;
        yield return Timing.WaitUntilTrue(()=> timelineStopped);
        spawnedDirectorCtrl.Director.stopped -= Director_stopped;
    }

    private void Director_stopped(PlayableDirector playableDirector)
    {
        timelineStopped = true;
    }
}
