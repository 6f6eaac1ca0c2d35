/// <summary>
/// Each DayN equals N, so day 3 casts to Day3; 8 follows them.
/// </summary>
public enum EDailyCheckIn
{
    // 每日签到奖励
    Day1 = 1,
    Day2 = 2,
    Day3 = 3,
    Day4 = 4,
    Day5 = 5,
    Day6 = 6,
    Day7 = 7,

    // 月度签到奖励
    MonthlyCard30Days = 8, // 月卡30天
}
