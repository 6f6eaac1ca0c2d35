/*
 * Converts a RectTransform's local rect into a world-space Rect or a screen-normalized Rect.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Extensions
{
    public static class RectTransformExtensions
    {
        public static Rect GetWorldSpaceRect(this RectTransform rt)
        {
            Rect rt_rect = rt.rect;
            // Only the min and max corners are transformed, so a rotated element gives the box
            // between those two points, not its true bounds.
            Vector2 worldMin = rt.TransformPoint(rt_rect.min);
            Vector2 worldMax = rt.TransformPoint(rt_rect.max);

            return new Rect(worldMin, worldMax - worldMin);
        }

        public static Rect GetScreenSpaceNormalizedRect(this RectTransform rt, Camera camera)
        {
            Vector2 min = RectTransformUtility.WorldToScreenPoint(camera, rt.TransformPoint(rt.rect.min));
            Vector2 max = RectTransformUtility.WorldToScreenPoint(camera, rt.TransformPoint(rt.rect.max));

            // Dividing by screen size maps pixels to 0..1, where (1,1) is the top-right corner of
            // the screen.
            min.x /= Screen.width;
            max.x /= Screen.width;
            min.y /= Screen.height;
            max.y /= Screen.height;

            return new Rect(min, max - min);
        }
    }
}
