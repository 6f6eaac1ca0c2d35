/*
 * Makes a Spine SkeletonAnimation advance only every count+1 frames. The extension adds or reuses
 * a SkeletonFrameSkipper, which turns off the animation's own updating and updates it with the
 * time gathered in between. Count 0 restores normal per-frame updating.
 */
using Spine.Unity;
using UnityEngine;

public static class SkeletonAnimationExtension
{
    /// <summary>
    /// 跳帧更新动画：每 count+1 帧推进一次（累计的时间一起推进），0 为每帧更新
    /// </summary>
    public static void SetFrameSkipCount(this SkeletonAnimation anim, int count)
    {
        if (!anim.TryGetComponent<SkeletonFrameSkipper>(out var skipper))
            skipper = anim.gameObject.AddComponent<SkeletonFrameSkipper>();
        skipper.Setup(anim, count);
    }
}

public class SkeletonFrameSkipper : MonoBehaviour
{
    private SkeletonAnimation _anim;
    private int _count;
    private int _frame;
    private float _accumulated;

    public void Setup(SkeletonAnimation anim, int count)
    {
        _anim = anim;
        _count = Mathf.Max(0, count);
        _anim.enabled = _count == 0;
        enabled = _count > 0;
        _frame = 0;
        _accumulated = 0;
    }

    private void Update()
    {
        if (!_anim) return;
        _accumulated += _anim.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
        // With count 2, frames 1 and 2 only collect time, and frame 3 updates with the sum of all
        // three deltas.
        if (++_frame <= _count) return;
        _frame = 0;
        _anim.Update(_accumulated);
        _accumulated = 0;
    }
}
