/*
 * Lets a camp event run a cutscene after a team change: while the player is in camp it listens for
 * PlayerPropertyChanged events, and one whose id is an ETeamId calls TryBeginDetecting and, a
 * frame later, EndDetecting. EventProgression then spawns a copy of the DirectorController stored
 * under cutsceneId at that director's position. It holds until the item display panel and any
 * interactive panels are closed, then plays the copy and waits for its PlayableDirector to stop.
 */
using System.Collections.Generic;
using System.Linq;
using static Events;
using Framework.UIKit;
using MEC;
using UnityEngine;
using UnityEngine.Playables;
using EventGroup = Builtin.Common.Framework.EventGroup;

/// Use instead of the resident CampTimeLineEvent
public class CampGetItemTimelineEvent : InteractEvent
{
    public CutsceneId cutsceneId;
    
    public override void AssignEventTrigger()
    {
        // Subscriptions are made only when a camp scene manager exists, and UnassignEventTrigger
        // must see the same manager to remove them.
        SceneManagerCamp camp = GameManager.Instance.SceneManager_CMP;
        if (camp != null)
        {
            camp.OnEnterCamp += AssignEvent;
            camp.OnExitCamp += UnassignEvent;
        }
    }

    public override void UnassignEventTrigger()
    {
        SceneManagerCamp camp = GameManager.Instance.SceneManager_CMP;
        if (camp != null)
        {
            camp.OnEnterCamp -= AssignEvent;
            camp.OnExitCamp -= UnassignEvent;
        }
    }

    private void AssignEvent()
    {
        // A fresh EventGroup is made on each camp entry and UnassignEvent disposes it on exit, so
        // the team listener lives only while inside camp.
        _eventGroup = new EventGroup();
        _eventGroup.AddListener<PlayerPropertyChanged<System.Enum>>(OnTeamChange);
    }
    
    private void UnassignEvent()
    {
        _eventGroup?.Dispose();
    }

    private void OnTeamChange(PlayerPropertyChanged<System.Enum> PlayerPropertyChanged)
    {
        var value = PlayerPropertyChanged.id;
        if (value is ETeamId)
        {
            TryBeginDetecting();
            UpdateEx.NextFrameRun(()=>
            {
                EndDetecting();
            });
        }
    }

    private bool timelineStopped;

    private Builtin.Common.Framework.EventGroup _eventGroup;

    public override IEnumerator<float> EventProgression()
    {
        if (!CutsceneManager.Instance.CutsceneDict.ContainsKey(cutsceneId))
            yield break;
        
        DirectorController d = CutsceneManager.Instance.CutsceneDict[cutsceneId];
        if (d == null)
        {
            yield break;
        }
        
        Vector3 position = d.transform.position;
        GameObject prefab = d.gameObject;
        var spawnedDirector = GameManager.Instance.Spawn(prefab, position);
        DirectorController spawnedDirectorCtrl = spawnedDirector.GetComponent<DirectorController>();
        if (spawnedDirectorCtrl == null)
        {
            yield break;
        }
        
        UIManager um = UIManager.Instance;
        // Checked again every frame; a null UIManager skips the wait entirely.
        while (um != null && (um.UIItemDisplayPanel.bActive || um.ActiveUIPanelList.Any(u => u is UIInteractivePanel || u is UIInteractable)))
        {
            yield return Mathf.NegativeInfinity;
        }

        spawnedDirectorCtrl.SetupAndPlay();
        // Reset before subscribing, since the field is still true from the previous run and would
        // otherwise end this wait at once.
        timelineStopped = false;
        spawnedDirectorCtrl.Director.stopped += Director_stopped;
        yield return  Timing.WaitUntilTrue(() => timelineStopped);
        spawnedDirectorCtrl.Director.stopped -= Director_stopped;
    }

    private void Director_stopped(PlayableDirector playableDirector)
    {
        timelineStopped = true;
    }
}
