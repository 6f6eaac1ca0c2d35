/*
 * Text that can scroll its parent ScrollRect back to the top, where a vertical position of 1 means
 * top.
 */
using UnityEngine.UI;

/// <summary>
/// 放在 ScrollRect 里的长文本：换内容时滚回顶部
/// </summary>
public class ScrollableText : Text
{
    public void ScrollToTop()
    {
        var scrollRect = GetComponentInParent<ScrollRect>();
        if (scrollRect)
            scrollRect.verticalNormalizedPosition = 1f;
    }
}
