/// 拳手收集数：Enhanced（3 张）为满，商店不再出售
public enum ETeamStatus
{
    None = 0,
    Enhanced = 3,
}
