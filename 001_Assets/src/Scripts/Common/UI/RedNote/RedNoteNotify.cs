/// 红点类型；名字即红点 key（RedNoteMgr.InitData），父子关系见 RedNoteMgr.InitRedNoteConfig
public enum RedNoteNotify
{
    BackpackMain,
    BackpackSub,
    BackpackBox,
    BackpackTeam,
    BackpackMaterial,
    BackpackSkin,
    BuffMain,
    SceneMain,
    MarketMain,
    MarketChest,
    MarketToken,
    NoticeMain,
    MissionMain,
    SignInMain,
    TaskMain,
    TaskMainDevelopment,
    TaskDaily,
    TaskAchieve,
}

/// 红点状态的持久化/计算方：RedNoteMgr 在某个 key 状态改变时通知它
public interface IRedNoteHandle
{
    /// <summary>
    /// Receives each key whose state changes. The handles shown treat false as seen or read and
    /// true as lit again, or ignore the call.
    /// </summary>
    void SetRedNoteState(string key, bool value);
}
