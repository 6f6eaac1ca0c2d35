/*
 * Small UI helpers: alpha and gray setters for graphics, vector component setters, a scroll reset,
 * date and expiry text, and the treasure set fully equipped in a slot configuration. The vector
 * setters return new values and leave the original unchanged. The gray helpers write to the
 * rendering material only when the graphic's material has the _Saturate property.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static BuffManager;

namespace Extensions
{
    /// UI 控件的透明度、滚动、坐标分量等小工具
    public static class UIExtensions
    {
        public static void SetAlpha(this Graphic graphic, float alpha)
        {
            // Color is a struct, so it is copied, changed and assigned back; assigning
            // graphic.color.a directly does not compile.
            var color = graphic.color;
            color.a = alpha;
            graphic.color = color;
        }

        public static void SetAlpha(this CanvasGroup canvasGroup, float alpha)
        {
            canvasGroup.alpha = alpha;
        }

        /// 有 CanvasGroup 时设其 alpha，否则设所有子 Graphic 的 alpha
        public static void SetAlpha(this Transform transform, float alpha)
        {
            // A CanvasGroup takes priority and the children's own alpha is left alone. Without
            // one, every child Graphic, inactive ones included, gets the same alpha.
            if (transform.TryGetComponent<CanvasGroup>(out var canvasGroup))
            {
                canvasGroup.alpha = alpha;
                return;
            }
            foreach (var graphic in transform.GetComponentsInChildren<Graphic>(true))
                graphic.SetAlpha(alpha);
        }

        public static void ScrollToTop(this ScrollRect scrollRect)
        {
            // In Unity, 1 is the top of the content and 0 is the bottom.
            scrollRect.verticalNormalizedPosition = 1f;
        }

        /// <summary>
        /// Returns a copy that the caller must assign, e.g. transform.position =
        /// transform.position.SetX(0).
        /// </summary>
        public static Vector3 SetX(this Vector3 v, float x) => new Vector3(x, v.y, v.z);

        public static Vector2 SetX(this Vector2 v, float x) => new Vector2(x, v.y);

        public static Vector3 SetY(this Vector3 v, float y) => new Vector3(v.x, y, v.z);

        /// 邮件发送时间，本地时区
        public static string ToDateTimeString(this DateTimeOffset time) =>
            time.ToLocalTime().ToString("yyyy-MM-dd HH:mm");

        /// 距过期的剩余时间：天 / 小时 / 分钟
        public static string ToExpiredString(this DateTimeOffset expiredAt)
        {
            // E.g. 30 hours left gives "1d" and 90 minutes gives "1h". Anything under a minute
            // shows as "1m", and a time already past shows as "0m".
            var left = expiredAt - new DateTimeOffset(NtpEx.UtcNow, TimeSpan.Zero);
            if (left <= TimeSpan.Zero) return "0m";
            if (left.TotalDays >= 1) return $"{(int)left.TotalDays}d";
            if (left.TotalHours >= 1) return $"{(int)left.TotalHours}h";
            return $"{Math.Max(1, (int)left.TotalMinutes)}m";
        }

        public static int GetUnixStamp(this DateTime time) => DateTimeUtil.GetUnixStamp(time);

        public static ServerItem ToServerItem(this string id) => ServerBridge.ToServerItem(id);

        /// 当前装备的宝物凑齐的套装（套装所需宝物都在槽位里），没有则 null
        public static TreasureSet GetSet(this TreasureSlotConfig config)
        {
            if (config?.slots == null) return null;
            var equipped = config.slots.Where(s => s.buffId != EBuffId.none).Select(s => s.buffId).ToList();
            // Returns the first set in TreasureSets whose non-empty contains list is fully
            // equipped; e.g. equipped buffs A, B and C match a set of A and B. When sets overlap,
            // list order decides which one is returned.
            return Instance.TreasureSets.FirstOrDefault(set =>
                set.contains.Count > 0 && set.contains.All(equipped.Contains));
        }
    }

    /// 置灰：材质 _Saturate 为 1 彩色、0 灰色（同 TransformAnimationExtend.Gray）；或直接改颜色
    public static class ImageExtensions
    {
        public static readonly int Saturate = Shader.PropertyToID("_Saturate");

        public static bool CheckMaterial(this Graphic graphic) =>
            graphic && graphic.material && graphic.material.HasProperty(Saturate);

        public static void SetGray(this Graphic graphic, bool gray) => graphic.SetGrayValue(gray ? 0f : 1f);

        public static void SetGrayValue(this Graphic graphic, float saturate)
        {
            // The check is made on material, but the value is written to materialForRendering, the
            // material actually drawn, which can be a modified copy such as one made for masking.
            if (graphic.CheckMaterial() && graphic.materialForRendering)
                graphic.materialForRendering.SetFloat(Saturate, saturate);
        }

        /// <summary>
        /// Not gray resets the color to white, replacing any earlier tint.
        /// </summary>
        public static void SetGrayColor(this Graphic graphic, bool gray, Color grayColor) =>
            graphic.color = gray ? grayColor : Color.white;

        /// 颜色明度（rgb 同值），保留 alpha
        public static void SetColorWhiteValue(this Graphic graphic, float value) =>
            graphic.color = new Color(value, value, value, graphic.color.a);
    }
}

