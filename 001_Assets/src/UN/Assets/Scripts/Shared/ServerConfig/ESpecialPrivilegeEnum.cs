/// 特权（天数与刷新见 ESpecialPrivilegeConfig）
public enum ESpecialPrivilege
{
    MonthlyCard = 0,
}
