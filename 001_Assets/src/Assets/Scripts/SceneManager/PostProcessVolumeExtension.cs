/*
 * Copies a source volume's global flag and priority onto a target, and copies its weight only when
 * asked.
 */
using UnityEngine.Rendering.PostProcessing;

public static class PostProcessVolumeExtension
{
    /// <summary>
    /// 把另一个后处理体积（关卡配置的画面效果）的混合设置抄到自己身上
    /// </summary>
    public static void TransferValuesFrom(this PostProcessVolume target, PostProcessVolume source, bool includeWeight)
    {
        // A null source leaves the target untouched.
        if (!source) return;
        target.isGlobal = source.isGlobal;
        target.priority = source.priority;
        if (includeWeight)
            target.weight = source.weight;
    }
}
