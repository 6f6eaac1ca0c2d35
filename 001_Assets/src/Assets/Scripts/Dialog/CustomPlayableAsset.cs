/*
 * Timeline clip asset whose only job is to create a CustomPlayableBehaviour playable in the given
 * graph.
 */
using UnityEngine;
using UnityEngine.Playables;

public class CustomPlayableAsset : PlayableAsset
{
    //指定调用的逻辑脚本
    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
    {
        return ScriptPlayable<CustomPlayableBehaviour>.Create(graph);
    }
}
