/*
 * This timeline clip jumps the director to the clip's end on every frame it plays while campBd is
 * in SceneManagerCamp.CampBuildingList. As a result, the clip only plays through while that
 * building is absent from the list.
 */
using UnityEngine;
using UnityEngine.Playables;

public class SkipByUnlockCampBd : PlayableAsset
{
    public EPropId campBd;
    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
    {
        var playable = ScriptPlayable<SkipByUnlockCampBdBehaviour>.Create(graph);
        playable.GetBehaviour().campBd = campBd;
        return playable;
    }
}

public class SkipByUnlockCampBdBehaviour : PlayableBehaviour
{
    public EPropId campBd;
    private PlayableDirector director;

    public override void OnPlayableCreate(Playable playable)
    {
        base.OnPlayableCreate(playable);
        director = playable.GetGraph().GetResolver() as PlayableDirector;
    }

    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
        if (SceneManagerCamp.CampBuildingList.Contains(campBd) && director != null)
        {
           // The offset is the clip's remaining time. For example, a duration of 1.5 at a clip
           // time of 0.25 adds 1.25.
           director.time += playable.GetDuration() - playable.GetTime();
        }
        
        base.ProcessFrame(playable, info, playerData);
    }
}
