/*
 * Builds a TextMeshPro text whose hyperlinks list is parsed from the raw text with a regex on
 * every read. On click, the link index that TMP reports is mapped to the entry at the same
 * position, which assumes both list links in order of appearance. The id and the URL are both the
 * tag's attribute value.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace BraroNia.Utils.TMPExtension
{
    /// 带超链接的 TMP 文本：文本里的 &lt;link="url"&gt;文字&lt;/link&gt; 被点击时回调监听者
    public class HyperLinkTMP : TextMeshProUGUI, IPointerClickHandler
    {
        public class HyperlinkInfoTMP
        {
            public string linkId;
            public string linkText;
            public string linkUrl;
        }

        /// <summary>
        /// Group 1 is the attribute value with optional quotes and group 2 is the inner text. The
        /// match is lazy and also spans newlines.
        /// </summary>
        private static readonly Regex LinkRegex = new Regex("<link=\"?([^\">]*)\"?>(.*?)</link>", RegexOptions.Singleline);

        private Action<HyperlinkInfoTMP> _onClick;
        private Camera _eventCamera;

        /// 文本中的链接，按出现顺序（与 TMP 的 linkInfo 下标一致）
        public List<HyperlinkInfoTMP> hyperlinks
        {
            get
            {
                var list = new List<HyperlinkInfoTMP>();
                // A new list is built on each access; for example, see <link="a">A</link> yields
                // one entry with id and URL "a" and text "A".
                foreach (Match match in LinkRegex.Matches(text ?? string.Empty))
                {
                    list.Add(new HyperlinkInfoTMP
                    {
                        linkId = match.Groups[1].Value,
                        linkUrl = match.Groups[1].Value,
                        linkText = match.Groups[2].Value,
                    });
                }
                return list;
            }
        }

        /// 同一个回调只登记一次；camera 是画布的事件相机（Overlay 画布传 null）
        public void AddHyperLinkClickListener(Action<HyperlinkInfoTMP> onClick, Camera eventCamera = null)
        {
            // Removing before adding means the same delegate is registered only once. The camera
            // from the latest call applies to every listener.
            _onClick -= onClick;
            _onClick += onClick;
            _eventCamera = eventCamera;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            var index = TMP_TextUtilities.FindIntersectingLink(this, eventData.position, _eventCamera);
            var links = hyperlinks;
            // FindIntersectingLink returns -1 when no link is hit, and an index without a matching
            // regex entry is also ignored.
            if (index < 0 || index >= links.Count) return;
            _onClick?.Invoke(links[index]);
        }
    }
}
