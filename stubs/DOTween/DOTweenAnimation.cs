// Stand-in for DOTween Pro's DOTweenAnimation component (with the studio's extra AnimationType values
// DOAnchorPos, DOScale, SkeletonGraphic) and the DOTweenSequence component the UI calls. Their settings
// come from the inspector, so a component made in code tweens its own transform with the field values.
using UnityEngine;

namespace DG.Tweening
{
    public class DOTweenAnimation : MonoBehaviour
    {
        public enum AnimationType
        {
            None, Move, LocalMove, Rotate, LocalRotate, Scale, Color, Fade, Text, PunchPosition, PunchRotation,
            PunchScale, ShakePosition, ShakeRotation, ShakeScale, CameraAspect, CameraBackgroundColor,
            CameraFieldOfView, CameraOrthoSize, CameraPixelRect, CameraRect, UIWidthHeight, FillAmount,
            DOAnchorPos, DOScale, SkeletonGraphic
        }

        public AnimationType animationType = AnimationType.None;
        public float duration = 1f;
        public float delay;
        public Ease easeType = Ease.OutQuad;
        public int loops = 1;
        public LoopType loopType = LoopType.Restart;
        public bool isIndependentUpdate;
        public string id = "";
        public float endValueFloat;
        public Vector3 endValueV3;

        [System.NonSerialized] public Tween tween;

        /// <summary>Builds the tween from the settings (and plays it when asked).</summary>
        public void CreateTween(bool regenerateIfExists = false, bool andPlay = true)
        {
            if (tween != null && tween.active)
            {
                if (!regenerateIfExists) return;
                tween.Kill();
            }
            var t = transform;
            switch (animationType)
            {
                case AnimationType.Move: tween = t.DOMove(endValueV3, duration); break;
                case AnimationType.LocalMove: tween = t.DOLocalMove(endValueV3, duration); break;
                case AnimationType.Scale:
                case AnimationType.DOScale: tween = t.DOScale(endValueV3, duration); break;
                case AnimationType.PunchScale: tween = t.DOPunchScale(endValueV3, duration); break;
                case AnimationType.DOAnchorPos:
                    if (t is RectTransform rt) tween = rt.DOAnchorPos(endValueV3, duration);
                    break;
                case AnimationType.Fade:
                    var cg = GetComponent<CanvasGroup>();
                    if (cg != null) tween = cg.DOFade(endValueFloat, duration);
                    else { var sr = GetComponent<SpriteRenderer>(); if (sr != null) tween = sr.DOFade(endValueFloat, duration); }
                    break;
            }
            if (tween == null) tween = DOTween.Sequence().AppendInterval(duration);
            tween.SetDelay(delay).SetEase(easeType).SetLoops(loops, loopType).SetUpdate(isIndependentUpdate).SetTarget(gameObject);
            if (!string.IsNullOrEmpty(id)) tween.SetId(id);
            if (!andPlay) tween.Pause();
        }

        public void DOPlay()
        {
            if (tween == null || !tween.active) CreateTween(true, true);
            else tween.Play();
        }
    }

    /// <summary>A component that plays a sequence of steps set in the inspector; made in code it has none.</summary>
    public class DOTweenSequence : MonoBehaviour
    {
        public float duration;
        public bool isIndependentUpdate = true;

        public Tween DOPlay() => DOTween.Sequence().AppendInterval(duration).SetUpdate(isIndependentUpdate).SetTarget(gameObject);
        public Tween DORewind() => DOTween.Sequence().AppendInterval(duration).SetUpdate(isIndependentUpdate).SetTarget(gameObject);
    }
}
