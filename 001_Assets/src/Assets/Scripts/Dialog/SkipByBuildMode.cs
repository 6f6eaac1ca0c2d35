/*
 * Timeline clip asset that passes its inspector flag active to each SkipByBuildModeBehaviour it
 * creates.
 */
using UnityEngine;
using UnityEngine.Playables;

public class SkipByBuildMode : PlayableAsset
{
    public bool active;

    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
    {
        var playable = ScriptPlayable<SkipByBuildModeBehaviour>.Create(graph);
        playable.GetBehaviour().active = active;
        
        return playable;
    }
}
