// Stand-in for DOTween's shortcut extensions (core ShortcutExtensions and the UI, Sprite, Audio and
// Physics2D modules): each builds a tweener on the component's property, with the component as target.
using System;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    internal static class Shortcuts
    {
        internal static TweenerCore<Vector2, Vector2, VectorOptions> V2(DOGetter<Vector2> g, DOSetter<Vector2> s, Vector2 end, float d)
            => new TweenerCore<Vector2, Vector2, VectorOptions>(g, s, end, d, v => v,
                (cur, a, b, p) => new Vector2(a.x + (b.x - a.x) * p, a.y + (b.y - a.y) * p), (a, b) => a + b, (a, b) => a - b);

        internal static TweenerCore<Vector3, Vector3, VectorOptions> V3(DOGetter<Vector3> g, DOSetter<Vector3> s, Vector3 end, float d)
            => new TweenerCore<Vector3, Vector3, VectorOptions>(g, s, end, d, v => v,
                (cur, a, b, p) => new Vector3(a.x + (b.x - a.x) * p, a.y + (b.y - a.y) * p, a.z + (b.z - a.z) * p), (a, b) => a + b, (a, b) => a - b);

        internal static TweenerCore<Color, Color, ColorOptions> Col(DOGetter<Color> g, DOSetter<Color> s, Color end, float d)
            => new TweenerCore<Color, Color, ColorOptions>(g, s, end, d, v => v,
                (cur, a, b, p) => new Color(a.r + (b.r - a.r) * p, a.g + (b.g - a.g) * p, a.b + (b.b - a.b) * p, a.a + (b.a - a.a) * p),
                (a, b) => new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a), (a, b) => new Color(a.r - b.r, a.g - b.g, a.b - b.b, a.a - b.a));

        /// <summary>Tweens one axis (0 x, 1 y, 2 z) of a vector property.</summary>
        internal static TweenerCore<Vector3, Vector3, VectorOptions> Axis(DOGetter<Vector3> g, DOSetter<Vector3> s, int axis, float end, float d)
        {
            var t = new TweenerCore<Vector3, Vector3, VectorOptions>(g, s, Vector3.zero, d, v => v,
                (cur, a, b, p) => { var r = cur; r[axis] = a[axis] + (b[axis] - a[axis]) * p; return r; },
                (a, b) => a + b, (a, b) => a - b);
            t.endAxis = end; t.axis = axis;
            return t;
        }

        internal static Tweener Fade(DOGetter<float> g, DOSetter<float> s, float end, float d, object target)
            => DOTween.To(g, s, end, d).SetTarget(target);

        /// <summary>Damped oscillation around the start value: 0 at both ends; elasticity scales the back swing.</summary>
        internal static float PunchCurve(float t, int vibrato, float elasticity)
        {
            if (t <= 0f || t >= 1f) return 0f;
            float v = (float)Math.Sin(Math.PI * Math.Max(1, vibrato) * t) * (1f - t);
            return v < 0f ? v * Mathf.Clamp01(elasticity) : v;
        }

        internal static Tweener Punch(DOGetter<Vector3> g, DOSetter<Vector3> s, Vector3 punch, float d, int vibrato, float elasticity, object target)
        {
            Vector3 start = Vector3.zero;
            return new FuncTweener(d, () => start = g(), p => s(start + punch * PunchCurve(p, vibrato, elasticity))).SetTarget(target);
        }

        internal static Tweener Shake(DOGetter<Vector3> g, DOSetter<Vector3> s, Vector3 strength, float d, bool fadeOut, object target)
        {
            Vector3 start = Vector3.zero;
            return new FuncTweener(d, () => start = g(), p =>
            {
                if (p >= 1f) { s(start); return; }
                float k = fadeOut ? 1f - p : 1f;
                s(start + new Vector3(strength.x * UnityEngine.Random.Range(-1f, 1f), strength.y * UnityEngine.Random.Range(-1f, 1f),
                    strength.z * UnityEngine.Random.Range(-1f, 1f)) * k);
            }).SetTarget(target);
        }

        internal static TweenerCore<Vector3, Vector3, VectorOptions> Rotate(DOGetter<Vector3> g, DOSetter<Vector3> s, Vector3 end, float d, RotateMode mode)
        {
            var t = V3(g, s, end, d);
            if (mode == RotateMode.Fast)
                t.fixEnd = (a, b) => new Vector3(a.x + Mathf.DeltaAngle(a.x, b.x), a.y + Mathf.DeltaAngle(a.y, b.y), a.z + Mathf.DeltaAngle(a.z, b.z));
            return t;
        }
    }

    public static class ShortcutExtensions
    {
        /// <summary>
        /// The snapping argument is ignored by every shortcut here that takes it, unlike DOTween,
        /// where true rounds the tweened values to whole numbers.
        /// </summary>
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => Shortcuts.V3(() => target.position, x => target.position = x, endValue, duration).SetTarget(target);
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveX(this Transform target, float endValue, float duration, bool snapping = false)
            => Shortcuts.Axis(() => target.position, x => target.position = x, 0, endValue, duration).SetTarget(target);
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
            => Shortcuts.Axis(() => target.position, x => target.position = x, 1, endValue, duration).SetTarget(target);
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveZ(this Transform target, float endValue, float duration, bool snapping = false)
            => Shortcuts.Axis(() => target.position, x => target.position = x, 2, endValue, duration).SetTarget(target);
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => Shortcuts.V3(() => target.localPosition, x => target.localPosition = x, endValue, duration).SetTarget(target);
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
            => Shortcuts.Axis(() => target.localPosition, x => target.localPosition = x, 0, endValue, duration).SetTarget(target);
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
            => Shortcuts.Axis(() => target.localPosition, x => target.localPosition = x, 1, endValue, duration).SetTarget(target);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration)
            => Shortcuts.V3(() => target.localScale, x => target.localScale = x, endValue, duration).SetTarget(target);
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, float endValue, float duration)
            => DOScale(target, new Vector3(endValue, endValue, endValue), duration);
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScaleX(this Transform target, float endValue, float duration)
            => Shortcuts.Axis(() => target.localScale, x => target.localScale = x, 0, endValue, duration).SetTarget(target);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScaleY(this Transform target, float endValue, float duration)
            => Shortcuts.Axis(() => target.localScale, x => target.localScale = x, 1, endValue, duration).SetTarget(target);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
            => Shortcuts.Rotate(() => target.eulerAngles, x => target.eulerAngles = x, endValue, duration, mode).SetTarget(target);
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
            => Shortcuts.Rotate(() => target.localEulerAngles, x => target.localEulerAngles = x, endValue, duration, mode).SetTarget(target);

        /// <summary>
        /// vibrato and elasticity only shape a damped sine here (PunchCurve gives
        /// sin(π·vibrato·t)·(1−t), with back swings scaled by elasticity clamped to 0..1). DOTween
        /// builds its punch differently, so the motion matches it only roughly.
        /// </summary>
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
            => Shortcuts.Punch(() => target.localScale, x => target.localScale = x, punch, duration, vibrato, elasticity, target);
        public static Tweener DOPunchPosition(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f, bool snapping = false)
            => Shortcuts.Punch(() => target.localPosition, x => target.localPosition = x, punch, duration, vibrato, elasticity, target);
        public static Tweener DOPunchRotation(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
            => Shortcuts.Punch(() => target.localEulerAngles, x => target.localEulerAngles = x, punch, duration, vibrato, elasticity, target);
        /// <summary>
        /// vibrato and randomness are ignored in this stub, unlike DOTween, where vibrato sets how
        /// many shakes happen and randomness how far each shake's direction may stray. Here every
        /// update writes a fresh uniform random offset within ±strength on each axis, scaled by 1 −
        /// progress when fadeOut. The last update puts the start value back.
        /// </summary>
        public static Tweener DOShakeRotation(this Transform target, float duration, float strength = 90f, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
            => Shortcuts.Shake(() => target.localEulerAngles, x => target.localEulerAngles = x, new Vector3(strength, strength, strength), duration, fadeOut, target);
        public static Tweener DOShakeScale(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
            => Shortcuts.Shake(() => target.localScale, x => target.localScale = x, new Vector3(strength, strength, strength), duration, fadeOut, target);

        public static TweenerCore<float, float, FloatOptions> DOOrthoSize(this Camera target, float endValue, float duration)
            => DOTween.To(() => target.orthographicSize, x => target.orthographicSize = x, endValue, duration).SetTarget(target);

        /// <summary>Kills the tweens whose target or id is this component.</summary>
        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);
    }

    public static class DOTweenModuleUI
    {
        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Graphic target, Color endValue, float duration)
            => Shortcuts.Col(() => target.color, x => target.color = x, endValue, duration).SetTarget(target);
        public static Tweener DOFade(this Graphic target, float endValue, float duration)
            => Shortcuts.Fade(() => target.color.a, x => { var c = target.color; c.a = x; target.color = c; }, endValue, duration, target);
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
            => Shortcuts.Fade(() => target.alpha, x => target.alpha = x, endValue, duration, target);

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
            => Shortcuts.V2(() => target.anchoredPosition, x => target.anchoredPosition = x, endValue, duration).SetTarget(target);
        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false)
            => Shortcuts.V2(() => target.anchoredPosition, x => target.anchoredPosition = new Vector2(x.x, target.anchoredPosition.y),
                new Vector2(endValue, 0f), duration).SetTarget(target);
        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
            => Shortcuts.V2(() => target.anchoredPosition, x => target.anchoredPosition = new Vector2(target.anchoredPosition.x, x.y),
                new Vector2(0f, endValue), duration).SetTarget(target);
        public static TweenerCore<Vector2, Vector2, VectorOptions> DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
            => Shortcuts.V2(() => target.sizeDelta, x => target.sizeDelta = x, endValue, duration).SetTarget(target);
        public static Tweener DOPivotY(this RectTransform target, float endValue, float duration)
            => DOTween.To(() => target.pivot.y, y => target.pivot = new Vector2(target.pivot.x, y), endValue, duration).SetTarget(target);

        /// <summary>Types the new text over the old one, left to right.</summary>
        public static Tweener DOText(this Text target, string endValue, float duration, bool richTextEnabled = true, ScrambleMode scrambleMode = ScrambleMode.None, string scrambleChars = null)
        {
            // richTextEnabled, scrambleMode and scrambleChars are ignored in this stub, unlike
            // DOTween, which can skip rich-text tags while revealing and can show scrambled
            // characters in place of those not yet revealed. Here the first n characters of the
            // old text are replaced by those of the new text, with n = round(length × eased
            // progress). For example, a 10-character text at eased progress 0.5 shows its first 5
            // characters followed by the old text from index 5.
            string start = "";
            endValue ??= "";
            FuncTweener t = null;
            t = new FuncTweener(duration, () => start = target.text ?? "", p =>
            {
                int n = Mathf.RoundToInt(endValue.Length * t.Eased(p));
                n = Math.Max(0, Math.Min(endValue.Length, n));
                target.text = endValue.Substring(0, n) + (start.Length > n ? start.Substring(n) : "");
            });
            return t.SetTarget(target);
        }
    }

    public static class DOTweenModuleSprite
    {
        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
            => Shortcuts.Fade(() => target.color.a, x => { var c = target.color; c.a = x; target.color = c; }, endValue, duration, target);
        public static TweenerCore<Color, Color, ColorOptions> DOColor(this SpriteRenderer target, Color endValue, float duration)
            => Shortcuts.Col(() => target.color, x => target.color = x, endValue, duration).SetTarget(target);
    }

    public static class DOTweenModuleAudio
    {
        public static Tweener DOFade(this AudioSource target, float endValue, float duration)
            => Shortcuts.Fade(() => target.volume, x => target.volume = x, Mathf.Clamp01(endValue), duration, target);
    }

    public static class DOTweenModulePhysics2D
    {
        public static TweenerCore<Vector2, Vector2, VectorOptions> DOMove(this Rigidbody2D target, Vector2 endValue, float duration, bool snapping = false)
            => Shortcuts.V2(() => target.position, x => target.MovePosition(x), endValue, duration).SetTarget(target);
    }
}
