/*
 * A UI Text whose click handler works out which a-tag link was clicked and raises onHrefClick with
 * that link's url, name and display range. Links are parsed again from the text on every click.
 * The clicked character is estimated from the horizontal click position, not from real glyph
 * layout.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// 带 &lt;a href="url"&gt;名字&lt;/a&gt; 超链接的 Text：点击到链接文字时触发 onHrefClick
public class BraroNiaHyperlinkText : Text, IPointerClickHandler
{
    public class HyperlinkInfo
    {
        public string linkUrl;
        public string linkName;
        /// 在去掉标签后的显示文字中的起止下标
        public int startIndex;
        public int endIndex;
    }

    [Serializable]
    public class HrefClickEvent : UnityEvent<HyperlinkInfo> { }

    private static readonly Regex HrefRegex = new Regex("<a href=\"?([^\">]*)\"?>(.*?)</a>", RegexOptions.Singleline);

    public HrefClickEvent onHrefClick = new HrefClickEvent();

    /// 解析文本中的链接，下标按显示文字（去掉 a 标签）计算
    private List<HyperlinkInfo> Parse(out int displayLength)
    {
        var links = new List<HyperlinkInfo>();
        var source = text ?? string.Empty;
        var removed = 0;
        foreach (Match match in HrefRegex.Matches(source))
        {
            // Subtracting the tag characters removed so far turns the raw index into a display
            // index. In ab<a href=x>cd</a> the link starts at 2 and ends at 4.
            var start = match.Index - removed;
            var name = match.Groups[2].Value;
            links.Add(new HyperlinkInfo { linkUrl = match.Groups[1].Value, linkName = name, startIndex = start, endIndex = start + name.Length });
            removed += match.Length - name.Length;
        }
        displayLength = source.Length - removed;
        return links;
    }

    /// 没有字形排版时按点击位置在文字宽度中的比例估算点到的字符
    public void OnPointerClick(PointerEventData eventData)
    {
        var links = Parse(out var length);
        if (links.Count == 0 || length == 0) return;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, eventData.position, eventData.pressEventCamera, out var localPoint);
        var rect = rectTransform.rect;
        var fraction = rect.width > 0 ? Mathf.Clamp01((localPoint.x - rect.xMin) / rect.width) : 0f;
        // Min keeps a click on the far right edge (fraction 1) on the last character instead of
        // one past it.
        var index = Mathf.Min(length - 1, (int)(fraction * length));
        foreach (var link in links)
        {
            if (index < link.startIndex || index >= link.endIndex) continue;
            onHrefClick.Invoke(link);
            return;
        }
    }
}
