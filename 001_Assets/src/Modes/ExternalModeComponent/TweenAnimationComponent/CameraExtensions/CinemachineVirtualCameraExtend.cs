/*
 * Adds a DOTween tween of a Cinemachine virtual camera's orthographic lens size.
 */
using Cinemachine;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

public static class CinemachineVirtualCameraExtend
{
    public static TweenerCore<float, float, FloatOptions> DoOrthographicSize(this CinemachineVirtualCamera target, float endValue, float duration, bool snapping = false)
    {
        // SetTarget lets the tween be killed through the camera, and snapping rounds each tweened
        // value to whole numbers.
        var tweener = DOTween.To(() => target.m_Lens.OrthographicSize, (t) => target.m_Lens.OrthographicSize = t, endValue, duration);
        tweener.SetOptions(snapping).SetTarget(target);
        return tweener;
    }
}
