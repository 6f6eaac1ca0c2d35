/*
 * Timeline clip asset for one dialog line. Each CreatePlayable call copies the inspector values
 * dialogContent and dialogImgIndex into a new DialogBehaviour, so every clip carries its own
 * values.
 */
using UnityEngine;
using UnityEngine.Playables;

public class DialogAsset : PlayableAsset
{
    public string dialogContent;

    public int dialogImgIndex = 0;
    //指定调用的逻辑脚本
    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
    {
        var playableAsset = ScriptPlayable<DialogBehaviour>.Create(graph);
        var behaviour = playableAsset.GetBehaviour();
        behaviour.dialogContent = dialogContent;
        behaviour.dialogImgIndex = dialogImgIndex;
        return playableAsset;
    }
}
