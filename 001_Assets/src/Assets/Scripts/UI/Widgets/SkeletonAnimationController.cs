/*
 * Wraps the SkeletonGraphic on the same object so it can list the animations, loop one of them
 * alone, or clear all tracks.
 */
using System.Collections.Generic;
using Spine;
using Spine.Unity;
using UnityEngine;

/// <summary>
/// UI 上的 Spine 动画：列出动画、单独循环播放一个动画、清空
/// </summary>
[RequireComponent(typeof(SkeletonGraphic))]
public class SkeletonAnimationController : MonoBehaviour
{
    private SkeletonGraphic _graphic;
    private SkeletonGraphic graphic => _graphic ? _graphic : _graphic = GetComponent<SkeletonGraphic>();

    public IEnumerable<Spine.Animation> animations =>
        graphic.SkeletonData != null ? graphic.SkeletonData.Animations.Items : new Spine.Animation[0];

    public void SetSingleLoopAnimation(string animName)
    {
        // A disabled component or an unknown name leaves the current tracks playing.
        if (!enabled || graphic.SkeletonData?.FindAnimation(animName) == null) return;
        graphic.AnimationState.ClearTracks();
        graphic.AnimationState.SetAnimation(0, animName, true);
    }

    public void Clear()
    {
        graphic.AnimationState?.ClearTracks();
    }
}
