/*
 * Extension methods that compute a RectTransform's axis-aligned world-space rectangle and the area
 * it shares with another world rectangle. CalculateAreaOfIntersection builds its first rectangle
 * with WorldRect, so both rest on the same model: rect size times lossy scale, centred on the
 * world position of the rect centre, with rotation not taken into account.
 */
using UnityEngine;

namespace UIKit.Helper
{
    public static class RectTransformExtensions
    {
        /// <summary>
        /// 获取世界坐标中的矩形区域（Rect）。
        /// </summary>
        /// <param name="rectTransform">待转换的RectTransform对象。</param>
        /// <returns>返回世界坐标中的矩形区域，以Rect类型表示。</returns>
        public static Rect WorldRect(this RectTransform rectTransform)
        {
            //获取本体尺寸和缩放
            var size = rectTransform.rect.size;
            var lossyScale = rectTransform.lossyScale;
            
            // 计算缩放后的宽度和高度
            var scaledWidth = size.x * lossyScale.x;
            var scaledHeight = size.y * lossyScale.y;
            
            // 将元素某个参考点（锚点）从RectTransform的局部坐标系转换到全局坐标系。
            // 主要是为了计算出缩放后矩阵的坐标位置
            var pos = rectTransform.TransformPoint(rectTransform.rect.center);
            
            // 根据锚点位置计算矩形左下角的坐标
            var x = pos.x - scaledWidth * 0.5f;
            // Example: a 100×50 rect at scale 2 centred at (300, 200) gives x = 300 − 100 = 200, y
            // = 200 − 50 = 150, width 200, height 100.
            var y = pos.y - scaledHeight * 0.5f;
            
            // 创建并返回一个Rect对象
            return new Rect(x, y, scaledWidth, scaledHeight);
        }

        /// <summary>
        /// 计算两个矩形（一个为RectTransform，另一个为世界坐标系下的Rect）的交集面积
        /// </summary>
        /// <param name="rectTransform">当前矩形的RectTransform</param>
        /// <param name="otherWorldRect">另一个矩形在世界坐标系下的表示</param>
        /// <returns>两个矩形的交集面积，如果没有交集，则返回float.MinValue</returns>
        public static float CalculateAreaOfIntersection(this RectTransform rectTransform, Rect otherWorldRect)
        {
            // 将当前RectTransform转换为世界坐标系下的矩形
            var rect1 = WorldRect(rectTransform);
            
            // 检查两个矩形是否有交集
            if (!rect1.Overlaps(otherWorldRect))
            {
                // float.MinValue is the most negative float, so when areas are compared a pair
                // that does not overlap ranks below any real intersection, even one of zero area.
                return float.MinValue; // 如果没有交集，返回最小浮点数表示无法比较
            }

            // 计算两个矩形的边界
            var right = Mathf.Min(rect1.xMax, otherWorldRect.xMax);
            var left = Mathf.Max(rect1.xMin, otherWorldRect.xMin);
            var top = Mathf.Min(rect1.yMax, otherWorldRect.yMax);
            // Example: spans x 0–10 and x 5–20 give left 5 and right 10; spans y 0–4 and y 2–8
            // give bottom 2 and top 4, so the area is 5 × 2 = 10.
            var bottom = Mathf.Max(rect1.yMin, otherWorldRect.yMin);


            // 计算交集矩形的宽度和高度
            var width = Mathf.Max(0, right - left);
            var height = Mathf.Max(0, top - bottom);

            // 返回交集面积
            return width * height;
        }
    }
}
