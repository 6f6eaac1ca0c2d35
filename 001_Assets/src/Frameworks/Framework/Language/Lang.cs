/*
 * Looks up I2 Localization translations with fallbacks, and adds two formatting helpers that apply
 * arguments to the resolved text.
 */
using System.Collections.Generic;
using I2.Loc;

namespace Framework.Language
{
    /// <summary>
    /// 多语言文本: 按 I2 术语取当前语言的翻译, 没有翻译时用给出的默认文本 (没有默认文本时返回术语本身).
    /// </summary>
    public static class Lang
    {
        /// <summary>翻译 term (也可写作 "term".T())</summary>
        public static string T(this string term, string defaultText = null)
        {
            // A null or empty term skips the lookup entirely.
            var text = string.IsNullOrEmpty(term) ? null : LocalizationManager.GetTranslation(term);
            // When no translation is found, defaultText is used, then the term itself; for
            // example, "ui_ok".T() with no translation returns "ui_ok".
            return string.IsNullOrEmpty(text) ? defaultText ?? term : text;
        }

        /// <summary>翻译后按 string.Format 填入参数</summary>
        public static string TF(this string term, string defaultText, params object[] args)
        {
            // string.Format throws a FormatException when the resolved text refers to more
            // arguments than args supplies.
            return string.Format(T(term, defaultText), args);
        }

        /// <summary>翻译后把 {key} 替换为字典里的值</summary>
        public static string TD(string term, string defaultText, Dictionary<string, string> values)
        {
            var text = T(term, defaultText);
            if (values == null) return text;
            foreach (var pair in values)
                text = text.Replace("{" + pair.Key + "}", pair.Value);
            return text;
        }
    }
}
