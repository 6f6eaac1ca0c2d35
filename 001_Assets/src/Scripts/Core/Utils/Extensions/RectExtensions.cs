/*
 * Splits a Rect into side-by-side or stacked parts. Non-negative entries are fixed sizes, and
 * negative entries are weights that share whatever size is left. Example: width 300 split by {100,
 * -1, -2} leaves 200 for the weights, giving widths 100, 66.67 and 133.33 at x offsets 0, 100 and
 * 166.67 from rect.x.
 */
using UnityEngine;

namespace Extensions
{
    public static class RectExtensions
    {
        public static Rect[] SplitHorizontal(this Rect rect, params float[] widths)
        {
            Rect[] rects = new Rect[widths.Length];
            
            // 先遍历一遍
            float allWidth = 0;
            float allPercentWidth = 0;

            // First pass: sums fixed sizes and, separately, the negative weights. A zero counts as
            // a fixed size of zero.
            for (int i = 0; i < widths.Length; i++)
            {
                if (widths[i] < 0)
                {
                    allPercentWidth += widths[i];
                }
                else
                {
                    allWidth += widths[i];
                }
            }
            
            // 剩余宽度
            float remainWidth =  rect.width - allWidth;
            float offsetX = rect.x;
            
            // 赋值Rect
            for (int i = 0; i < widths.Length; i++)
            {
                float width = widths[i];
                if (width < 0)
                {
                    // Both the weight and its sum are negative, so the ratio is positive, and the
                    // weights together use exactly the remaining width.
                    width = remainWidth * width / allPercentWidth;
                }
                
                // Each part copies the source rect, so the vertical position and height are kept,
                // and only x and width change.
                rects[i] = rect;
                rects[i].x = offsetX;
                rects[i].width = width;
                
                offsetX += width;
            }

            return rects;
        }
        
        // 垂直分割Rect
        public static Rect[] SplitVertical(this Rect rect, params float[] heights)
        {
            Rect[] rects = new Rect[heights.Length];
            
            // 先遍历一遍
            float allHeight = 0;
            float allPercentHeight = 0;

            for (int i = 0; i < heights.Length; i++)
            {
                if (heights[i] < 0)
                {
                    allPercentHeight += heights[i];
                }
                else
                {
                    allHeight += heights[i];
                }
            }
            
            // 剩余高度
            float remainHeight =  rect.height - allHeight;
            float offsetY = rect.y;
            
            // 赋值Rect
            for (int i = 0; i < heights.Length; i++)
            {
                float height = heights[i];
                if (height < 0)
                {
                    height = remainHeight * height / allPercentHeight;
                }
                
                rects[i] = rect;
                rects[i].y = offsetY;
                rects[i].height = height;
                
                offsetY += height;
            }

            return rects;
        }
        
        // 水平等分
        public static Rect[] SplitHorizontal(this Rect rect, int numEntries)
        {
            // Giving each entry a weight of -1 splits the width evenly; 90 split 3 ways gives 30
            // each, and 0 entries gives an empty array.
            float[] percents = new float[numEntries];
            for (int i = 0; i < numEntries; i++)
            {
                percents[i] = -1;
            }

            return rect.SplitHorizontal(percents);
        }
        
        // 垂直等分
        public static Rect[] SplitVertical(this Rect rect, int numEntries)
        {
            float[] percents = new float[numEntries];
            for (int i = 0; i < numEntries; i++)
            {
                percents[i] = -1;
            }
            
            return rect.SplitVertical(percents);
        }
        
        // 返回矩形面积
        public static float GetArea(this Rect rect)
        {
            return rect.width * rect.height;
        }
    }
}
