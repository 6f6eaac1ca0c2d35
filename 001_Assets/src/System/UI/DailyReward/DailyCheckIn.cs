/// 七日签到：名字即服务器配表模块名（ServerDataTable.GetConfigs(nameof(DailyCheckIn))）
public static class DailyCheckIn
{
}
