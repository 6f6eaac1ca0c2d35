/*
 * Builds rich-text color markup and holds hex color constants; for example RichColor("Sword",
 * "#00FF00") gives "<color=#00FF00>Sword</color>".
 */
namespace Extensions
{
    public static class RichStringExtend
    {
        
        /// <summary>
        /// 富文本转彩色文本
        /// </summary>
        /// <param name="target"></param>
        /// <param name="color"></param>
        /// <returns></returns>
        public static string RichColor(this string target, string color)
        {
            return  "<color=" + color + ">" + target + "</color>";
        }

        //颜色常量
        public const string kCommonHex ="#FFFFFF";
        public const string kRareHex = "#00FF00";
        public const string kLegendHex = "#FFA500";
        
        public static string  Strikethrough(this string target)
        {
            return target;
        }
    }
}
