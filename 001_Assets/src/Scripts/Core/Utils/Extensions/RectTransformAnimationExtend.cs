/*
 * Plays a panel open or close animation on a RectTransform and awaits its end. Any tween already
 * on the panel is finished first, and the matching open or close sound effect is played.
 */
using System.Threading.Tasks;
using DG.Tweening;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace Extensions
{
    public static class RectTransformAnimationExtend
    {
        public static async Task AnimationAsync(this RectTransform target, AnimationMode mode, bool active, float duration = 0.3f, bool ignoreTimeScale = true)
        {
            // Tweens below use SetId(target), so this kill, with completion, finishes any earlier
            // open or close animation before a new one starts.
            DOTween.Kill(target, true);

           //播放音效
           var audio = active?AudioManager.AudioType.PanelOpen:AudioManager.AudioType.PanelClose;
          AudioManager.Instance?.PlaySFX(audio);
            switch (mode)
            {
                case AnimationMode.Scale:
                    // Opening grows the scale from 0 to 1 with an overshoot, and closing shrinks
                    // it from 1 to 0. SetUpdate(ignoreTimeScale) lets the animation run even while
                    // Time.timeScale is 0.
                    target.localScale = active?Vector3.zero:Vector3.one;
                    await target.DOScale(active?1:0, duration)
                        .SetEase(active?Ease.OutBack:Ease.InBack)
                        .SetUpdate(ignoreTimeScale)
                        .SetId(target)
                        .AsyncWaitForCompletion();

                    break;
                case AnimationMode.Face:
                    
                    SkeletonGraphic[] skeletonGraphics = target.GetComponentsInChildren<SkeletonGraphic>();

                    var srcColor = active ? Color.clear : Color.white;
                    var dstColor = active ? Color.white : Color.clear;
                    // Spine graphics fade over 80% of the duration but are not awaited. The
                    // CanvasGroup fade below sets when the method returns.
                    foreach (var s in skeletonGraphics)
                    {
                        s.color = srcColor;  
                        //渐变
                        s.DOColor(dstColor, duration * 0.8f)
                            .SetUpdate(ignoreTimeScale)
                            .SetId(target);
                    }

                    // This mode needs a CanvasGroup on the target itself.
                    var canvasGroup = target.GetComponent<CanvasGroup>();
                    var srcValue = active?0:1;
                    var dstValue = active?1:0;
                    canvasGroup.SetAlpha(srcValue);
                    await canvasGroup.DOFade((float)dstValue, duration)
                        .SetUpdate(ignoreTimeScale)
                        .SetId(target)
                        .AsyncWaitForCompletion();
                    break;
            }
        }
    }
}
