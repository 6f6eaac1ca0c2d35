/*
 * Lists mail actions and postman animations; the extension plays an action once on track 0, then
 * loops idle.
 */
using Spine.Unity;

/// 对本地邮件状态的操作（UIMailPanel.RefreshRefMailModel）
public enum MailRequestType
{
    Read,
    Accept,
    Delete,
    Claimed,
}

/// 邮件面板里邮差的动作
public enum PostmanAnimation
{
    NewMail,
    ReadMail,
}

public static class PostmanAnimationExtensions
{
    /// 播放对应动作（动画名与枚举名相同），播完回到 idle
    public static void SetAnimation(this SkeletonGraphic ske, PostmanAnimation animation)
    {
        if (!ske) return;
        ske.AnimationState.SetAnimation(0, animation.ToString(), false);
        // Queued with delay 0, idle starts as soon as the one-shot clip finishes.
        ske.AnimationState.AddAnimation(0, "idle", true, 0f);
    }
}
