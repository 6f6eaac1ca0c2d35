public enum EPlayerUpgrade
{
    none = -1,
    unuse_homebaseHp = 0,                 // 家园血量
    homebaseHeart = 1,                    // 家园爱心
    unuse_homebaseExplodeDmg = 2,         // 家园爆炸半径伤害
    unuse_homebaseShieldCount = 3,        // 家园护盾容量
    unuse_homebaseRepairInterval = 4,     // 家园修复时间
    extraDrawCount = 5,                   // 抽卡次数
    extraInitRefreshCount = 6,            // 每战刷新卡次数
    initCoinOffset = 7,                   // 初始金币
    treasureSlotOffset = 8,               // 奇兵槽位
    unuse_homebaseShieldRcvPerWave = 9,   // 每次护盾恢复量
    unuse_installationPssbltMod = 10,      // 偏移概率（单个比例，暂定
    removeBdReturnCoinPctg = 11,          // 放弃建筑返还金币（格式万分比
    unuse_cardRarityMod = 12,             // 稀有卡权重
    homebaseRevive = 13,                  // 家园复活
    homebaseHeartRcvPerWave = 14,         // 家园爱心回复概率（万分比）
    enemyRewardSelectStat = 15,           // XX选一属性加成
    extraInitCard = 16,                   // 开局额外添加一张X稀有度卡片
    shopRefresh = 17,                     // 神秘商店刷新

    curseWaveOffset = 18,                 // 地图基准波次诅咒

    installationPssbltyOffset = 19,        // 设施可能性

    all = 20,                             // 所有
}
