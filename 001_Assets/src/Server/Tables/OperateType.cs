/// 服务器物品操作类型（按名字与配表 operateString 对应，见 OperateTypeConverter）
public enum OperateType
{
    /// <summary>
    /// Values are implicit, counted from zero in declaration order, so inserting or reordering
    /// members changes the numbers of the members after it.
    /// </summary>
    Add,
    Remove,
    Set,
    Rollback,
    CheckLimit,
    Claim,
    Complete,
    CompleteDouble,
    OpenChest,
    Upgrade,
    Train,
    Buy,
    Charge,
    Exchange,
    TreasureRoll,
    CronRefresh,
    TimeRefresh,
    Refund,
    ChallengeReward,
    PassedReward,
}
