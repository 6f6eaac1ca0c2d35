/*
 * Timeline clip asset that creates a HideByGroupBBehaviour playable for the clip.
 */
using UnityEngine;
using UnityEngine.Playables;

public class HideByGroupB : PlayableAsset
{
    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
    {
        return ScriptPlayable<HideByGroupBBehaviour>.Create(graph);
    }
}
