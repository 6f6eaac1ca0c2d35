/*
 * Gives UI components DOTween-based feedback animations: a press punch, a small vertical nudge
 * through the pivot, graying by tweening a material's saturation value, and fading in or out
 * through a CanvasGroup. The Easy* variants wrap the raw tweens with completion actions, such as
 * snapping the final gray state or deactivating the object after it fades out.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI; 

namespace Extensions
{
    public static class TransformAnimationExtend
    {
        private const float kDuration = 0.2f;
        /// <summary>
        /// 按钮点击Punch动画
        /// </summary>
        /// <param name="target"></param>
        /// <param name="duration"></param>
        /// <returns></returns>
        public static Tweener EasyPunch(this Transform target, float duration = kDuration, int vibrato = 10)
        {
            // Restarts from scale 1 and punches by 0.2 on every axis.
            return target.EasyPunchScale(1.0f, 0.2f, duration, vibrato);
        }
        
        /// <summary>
        /// 按钮点击弹性动画
        /// </summary>
        /// <param name="target"></param>
        /// <param name="duration"></param>
        /// <param name="startValue"></param>
        /// <param name="targetValue"></param>
        /// <returns></returns>
        private static Tweener EasyPunchScale(this Transform target, float startValue, float targetValue, float duration = kDuration, int vibrato = 10)
        {
            // Setting the scale first means a punch that interrupts an earlier one starts from
            // startValue instead of a mid-animation scale.
            target.localScale = Vector3.one * startValue;
            return target.DOPunchScale(Vector3.one * targetValue, duration, vibrato);
        }
        
        private static Tweener EasyUpDown(this Transform target, bool isDown, bool resume = false,float duration = kDuration)
        {
           // isDown gives pivot Y 0.52, and otherwise 0.48. Raising the pivot while the position
           // stays fixed shifts the rect down by 2% of its height. resume returns the pivot to
           // 0.5.
           var value = 0.5f + 0.02f * (isDown?1:-1);
           value = resume ? 0.5f : value;
            return target.rectTransform().DOPivotY(value, duration);

        }
        
        public static Tweener EasyUp(this Transform target, float duration = kDuration)
        {
            return target.EasyUpDown(false,false, duration);
        }

        public static Tweener EasyDown(this Transform target, float duration = kDuration)
        {
            return target.EasyUpDown(true, false, duration);
        }
        
        /// <summary>
        /// Joins the gray tween of every Graphic under target into one sequence. When the sequence
        /// ends, each graphic is snapped to its final gray state through SetGray before the
        /// callback runs.
        /// </summary>
        public static void EasyGrayAll(this Component target, bool bGray, float duration = kDuration, System.Action callback=null)
        {
            var sequence = DOTween.Sequence();
            var graphics = target.GetComponentsInChildren<Graphic>();
            foreach (var g in graphics)
            {
                sequence.Join(g.Gray(bGray, duration));
            }

            sequence.OnComplete(() =>
            {
                foreach (var g in graphics)
                {
                    g.SetGray(bGray);
                }

                callback?.Invoke();
            });
        }
        public static void EasyGray(this Graphic target,bool bGray, float duration = kDuration, System.Action callback=null)
        {
            var tweener = target.Gray(bGray, duration);
            // Gray returns null when there is no usable material; in that case neither SetGray nor
            // the callback runs.
            tweener?.OnComplete(() =>
            {
                target.SetGray(bGray);
                callback?.Invoke();
            });
        }
        
        public static Tweener Gray(this  Graphic target,bool bGray, float duration = kDuration)
        {
            // The tween runs only if CheckMaterial passes and a render material exists. It moves
            // the saturation value from its current level to 0 to gray out, or to 1 to restore.
            if (target.CheckMaterial() && target.materialForRendering)
            {
                var gray = target.materialForRendering.GetFloat(ImageExtensions.Saturate);
                var tweener = DOTween.To(() => gray, x =>
                {
                    gray = x;
                    // The material is checked on each step because the graphic can lose it while
                    // the tween is still running.
                    if (target.materialForRendering)
                    {
                        target.materialForRendering.SetFloat(ImageExtensions.Saturate, gray);
                    }
                }, bGray?0:1, duration).SetTarget(target);
                return tweener;
            }

            return null;
        }
        
        
        
        
        /// <summary>
        /// 设置可见性
        /// </summary>
        /// <param name="target"></param>
        /// <param name="visible"></param>
        /// <param name="duration"></param>
        public static void EasyVisible(this Component target, bool visible, float duration = kDuration, System.Action callback=null)
        {
            // After fading out the object is also deactivated; fading in only runs the callback.
            var tweener = target.Visible(visible, duration);
            if (!visible)
            {
                tweener.OnComplete(() =>
                {
                    target.gameObject.SetActive(false);
                    callback?.Invoke();
                });
            }
            else
            {
                tweener.OnComplete(() => callback?.Invoke());
            }
        }
        
        /// <summary>
        /// 控制可见性
        /// </summary>
        /// <param name="target"></param>
        /// <param name="visible"></param>
        /// <param name="duration"></param>
        public static Tweener Visible(this Component target, bool visible, float duration = kDuration, bool ignoreActiveSelf = false)
        {
            // TryCreateComponent supplies the CanvasGroup. The fade starts from the group's
            // current alpha, which is not reset.
            var canvasGroup = target.TryCreateComponent<CanvasGroup>();
            var value = visible ? 1 : 0;
            // An inactive object is turned on before a fade-in so the fade can be seen, unless
            // ignoreActiveSelf is set.
            if (visible && !target.gameObject.activeSelf && !ignoreActiveSelf)
            {
                target.gameObject.SetActive(true);
            }
            return canvasGroup.DOFade(value, duration);
        }
    }
}
