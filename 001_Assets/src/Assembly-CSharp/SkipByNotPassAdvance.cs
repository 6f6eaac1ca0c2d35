/*
 * This timeline clip skips itself while the stored maximum advance level for the chosen mission
 * type is at or below adv. It uses no pause and no coroutine. On every processed frame, it
 * compares AdvanceManager's level with adv and jumps the director to the clip's end.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Serialization;

public class SkipByNotPassAdvance : PlayableAsset
{
    /// <summary>
    /// Lets assets saved with the field named advanceRank load into adv.
    /// </summary>
    [FormerlySerializedAs("advanceRank")]
    public int adv;

    public EMissionType missionType = EMissionType.encounter;
    
    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
    {
        var playable = ScriptPlayable<SkipByNotPassAdvanceBehaviour>.Create(graph);
        var behaviour = playable.GetBehaviour();
        behaviour.adv = this.adv;
        behaviour.missionType = missionType;
        return playable;
    }
}

public class SkipByNotPassAdvanceBehaviour : PlayableBehaviour
{
    public int adv;
    public EMissionType missionType;
    private PlayableDirector director;

    public override void OnPlayableCreate(Playable playable)
    {
        base.OnPlayableCreate(playable);
        director = playable.GetGraph().GetResolver() as PlayableDirector;
    }

    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
        double duration = playable.GetDuration();
        double time = playable.GetTime();

        // For encounter missions only the x component of the level is compared. The time /
        // duration < 1 test stops further jumps once the clip has reached its end; for example, 2
        // of 2 seconds gives 1 and fails.
        if (((missionType == EMissionType.encounter && AdvanceManager.maxEncounterAdvanceLv.Value.x <= adv) &&
             time / duration < 1))
        {
            director.time += duration - time;
        }
        else if (missionType == EMissionType.infinity && AdvanceManager.maxInfinityAdvanceLv.Value <= adv &&
                 time / duration < 1)
        {
            director.time += duration - time;
        }
        
        base.ProcessFrame(playable, info, playerData);
    }
}
