/*
 * Groups the game's message types as nested classes of an abstract container. Most are empty and
 * derive from EventMessage; three derive from AsyncResultMessage with a bool result.
 * PlayerPropertyChanged carries data: its Send writes the payload onto a static instance and then
 * sends.
 */
using Builtin.Common.Framework;

public abstract class Events
{

    public class ProloguePassed : EventMessage<ProloguePassed>
    {
    }
    /// <summary>
    /// 领取成就奖励
    /// </summary>
    public class AchievementRewardClaimed : EventMessage<AchievementRewardClaimed>
    {
    }
    /// <summary>
    /// 收到邮件通知
    /// </summary>
    public class GetMails : EventMessage<GetMails>
    {
    }
    /// <summary>
    /// 关闭Mail通讯中心面板
    /// </summary>
    public class CloseUIMailPanel : EventMessage<CloseUIMailPanel>
    {
	}
	public class KVSaveFetched : EventMessage<KVSaveFetched>
	{
    }

	/// <summary>
	/// These three derive from AsyncResultMessage with a bool result instead of EventMessage.
	/// </summary>
	public class BeforeLogout : AsyncResultMessage<BeforeLogout, bool>
	{
    }
    public class BeforeLogoff : AsyncResultMessage<BeforeLogoff, bool>
    {
    }
    public class BeforeReturnTitle : AsyncResultMessage<BeforeReturnTitle, bool>
    {
    }
    /// <summary>
    /// 关闭通用道具弹框
    /// </summary>
    public class ItemDisplayPanelHide : EventMessage<ItemDisplayPanelHide>
    {
    }

    /// <summary>
    /// 显示通用道具弹框
    /// </summary>
    public class ItemDisplayPanelShow : EventMessage<ItemDisplayPanelShow>
    {
    }
    /// <summary>
    /// 语言切换
    /// </summary>
    public class LanguageChange : EventMessage<LanguageChange>  
        {}

    /// <summary>
    /// 同步玩家信息
    /// </summary>
    public class SyncPlayer : EventMessage<SyncPlayer>{}
    public class SyncPlayerDone : EventMessage<SyncPlayerDone> { }

    /// <summary>
    /// 玩家属性改变
    /// </summary>
    public class PlayerPropertyChanged<T> : EventMessage<PlayerPropertyChanged<T>>
    {
        /// <summary>
        /// Generic key type T for the changed property's id.
        /// </summary>
        public T id;
        public int value;
        public int oldValue;

        /// <summary>
        /// The payload is stored on the one static instance, so it must be written before the
        /// parameterless Send. Each call replaces the previous call's id, value and oldValue.
        /// </summary>
        public static void Send(T id, int value, int oldValue)
        {
            instance.id = id;
            instance.value = value;
            instance.oldValue = oldValue;
            Send();
        }
    }


}
