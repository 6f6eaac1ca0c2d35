/*
 * Translates SDK text terms through the network localization table, falling back to the term
 * itself when the table has no entry. It fills {n} placeholders only when the text still contains
 * them. It also turns escaped "\n" sequences into real newlines after translation. An extension
 * method exposes the same translation on plain strings.
 */
using System.Text.RegularExpressions;

namespace BraroNia.Common.Utils
{
    /// <summary>
    /// 文案词条：词条名按 SDK 网络文案表翻译，缺失时保留原文
    /// </summary>
    public partial class LocalizeManager
    {
        public static string PassTerm(string term)
        {
            // A null or empty term is returned unchanged, without any table lookup.
            if (string.IsNullOrEmpty(term)) return term;
            return BraroNia.Services.Accounts.Localize.Localization.Instance.GetNetLocalization(term, term);
        }

        /// <summary>
        /// 文案中仍留有 {0} 这类参数位时，填入参数
        /// </summary>
        public static string RebuildArgs(string text, params object[] args)
        {
            // Texts without a {n} slot skip string.Format, so literal braces such as "{a}" are not
            // parsed and the args are ignored.
            if (string.IsNullOrEmpty(text) || !Regex.IsMatch(text, @"\{\d+\}")) return text;
            return string.Format(text, args);
        }

        /// <summary>
        /// 把文案中的转义换行 "\n" 换成真正的换行
        /// </summary>
        public static string PassLn(string text)
        {
            return PassTerm(text)?.Replace("\\n", "\n");
        }
    }

    public static class LocalizeTermExtensions
    {
        public static string PassTerm(this string term) => LocalizeManager.PassTerm(term);
    }
}
