using UnityEngine.UI;

/// <summary>
/// 中文排版用的文本：换行时避免标点出现在行首（只影响排版显示）
/// </summary>
public class AvoidPunctuationText : Text
{
}
