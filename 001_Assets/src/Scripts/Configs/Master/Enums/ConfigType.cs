public enum ConfigType
{
    /// <summary>
    /// 触发器
    /// </summary>
    Trigger = 0,

    /// <summary>
    /// 条件
    /// </summary>
    Condition = 1,

    /// <summary>
    /// 奖励
    /// </summary>
    Reward = 2,

    /// <summary>
    /// 条件-奖励
    /// </summary>
    ConditionThenReward = 3,

    /// <summary>
    /// 消耗
    /// </summary>
    Consume = 4,

    /// <summary>
    /// 随机
    /// </summary>
    Random = 5,
    
    RandomReplace = 6,
    
    /// <summary>
    /// 保底条件
    /// </summary>
    GuaranteeCondition = 7,
    
    /// <summary>
    /// 保底奖励
    /// </summary>
    GuaranteeReward = 8,
    
    /// <summary>
    /// 奖励保底
    /// </summary>
    GuaranteeConditionThenReset = 9,

    /// <summary>
    /// 自定义
    /// </summary>
    Custom = 10
}

public enum CutsceneFlagId { 
    none=-1,
    lv2EndCutscene,
}
public enum DetailInfoStyle
{
    Detail=0, TrainDetail=1, CardDetail=2
}
public static class CronConst
{
    public const string kPreMonthCron = "0 0 0 1 * *";

    public const string kPreWeekCron = "0 0 0 * * 1";

    public const string kPreDayCron = "0 0 0 * * *";
}
public enum DialogType
{
    Popup,
    Dialog
}
