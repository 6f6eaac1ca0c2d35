/*
 * Selects a panel animation style, where Scale is 0 and Face is 1.
 */
namespace Extensions
{
    /// 面板开关动画：缩放弹出，或渐显渐隐（RectTransformAnimationExtend.AnimationAsync）
    public enum AnimationMode
    {
        Scale,
        Face,
    }
}
