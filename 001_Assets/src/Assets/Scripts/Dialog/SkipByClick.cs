/*
 * Timeline clip asset that creates a SkipByClickBehaviour playable for each clip.
 */
using UnityEngine.Playables;

public class SkipByClick : PlayableAsset
{
    public override Playable CreatePlayable(PlayableGraph graph, UnityEngine.GameObject owner)
    {
        return ScriptPlayable<SkipByClickBehaviour>.Create(graph);
    }
}
