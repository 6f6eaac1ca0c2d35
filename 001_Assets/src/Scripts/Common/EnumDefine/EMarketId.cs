/// <summary>
/// Market entry IDs, grouped by leading thousand: misc_birdfood alone at 1; 1000–1023 are diamond
/// entries, chests paired as _1 and _10, then scrolls, gear wheels, medals, a ticket and one per
/// team whose suffix matches an ECardTag member such as warMaster; 2000–2009 trade ads, tokens and
/// month cards; 3000–3003 are the rmb2token_gp tiers; 4000–4009 spend birdfood; 5000–5006 turn
/// scrolls, gear wheels and medals back into birdfood. Values within each group run without gaps.
/// </summary>
public enum EMarketId
{
    // 宝箱
    misc_birdfood = 1,
    diamond2chest_s_1 = 1000,
    diamond2chest_s_10 = 1001,
    diamond2chest_m_1 = 1002,
    diamond2chest_m_10 = 1003,
    diamond2chest_l_1 = 1004,
    diamond2chest_l_10 = 1005,
    diamond2birdfood = 1006,

    // 随机成就
    diamond2scroll_s = 1007,
    diamond2scroll_m = 1008,
    diamond2scroll_l = 1009,
    diamond2gearWheel_s = 1010,
    diamond2gearWheel_m = 1011,
    diamond2medal_s = 1012,
    diamond2medal_m = 1013,

    // 以下为指定成就
    // 钻石
    diamond2ticket = 1014,
    // 精英
    diamond2warMaster = 1015,
    diamond2deathSquad = 1016,
    diamond2strangeTeam = 1017,
    // 稀有
    diamond2mistShadow = 1018,
    diamond2eagleEyes = 1019,
    // 高峰
    diamond2magician = 1020,
    diamond2trickMaster = 1021,
    diamond2lightArmy = 1022,
    // 传奇
    diamond2doveTeam = 1023,




    // 货币兑换
    ad2diamond = 2000,

    token2diamond_1 = 2001,
    token2diamond_2 = 2002,
    token2diamond_3 = 2003,
    token2diamond_4 = 2004,
    token2diamond_5 = 2005,
    token2diamond_6 = 2006,

    token2monthCard = 2007,
    token2halfMonthCard = 2008,
    monthCard2diamond = 2009,

    rmb2token_gp_0 = 3000,
    rmb2token_gp_1 = 3001,
    rmb2token_gp_2 = 3002,
    rmb2token_gp_3 = 3003,



    // 悬赏
    birdfood2chest_s = 4000,
    birdfood2chest_m = 4001,
    birdfood2chest_l = 4002,
    birdfood2scroll_s = 4003,
    birdfood2scroll_m = 4004,
    birdfood2scroll_l = 4005,
    birdfood2gearWheel_s = 4006,
    birdfood2gearWheel_m = 4007,
    birdfood2medal_s = 4008,
    birdfood2medal_m = 4009,

    scroll_s2birdfood = 5000,
    scroll_m2birdfood = 5001,
    scroll_l2birdfood = 5002,
    gearWheel_s2birdfood = 5003,
    gearWheel_m2birdfood = 5004,
    medal_s2birdfood = 5005,
    medal_m2birdfood = 5006,
}
