/// <summary>
/// Assigns each buff, debuff and related effect a fixed integer, laid out as separate numeric
/// ranges so that a value's group can be told by comparison alone. The first block counts up from 0
/// and ends in count. Each later block opens with a Begin sentinel at 9999, 19999, 29999, 39999,
/// 49999, 59999 or 69999, and its first member takes that sentinel plus one. Four blocks also close
/// with an End sentinel one past their last member. Declaration order is not numeric order: the
/// block at 69999 is written before the one at 59999, and num is derived from the last image
/// member.
/// </summary>
public enum EBuffId {
    /// <summary>
    /// Sits at -1, below every other value, so it can mark the absence of an effect without
    /// colliding with a real one. default(EBuffId), and any zero-initialised field of this type, is
    /// 0, which is dbf_slow50 rather than none, so code that needs an empty value has to assign
    /// none explicitly.
    /// </summary>
    none = -1,
    /// <summary>
    /// Takes 0 because an implicit value is the previous member plus one. Each member of this block
    /// without an explicit value is numbered by position, so inserting or removing a line here
    /// renumbers everything after it up to count; any integer stored elsewhere for these effects
    /// would then name a different entry.
    /// </summary>
    dbf_slow50,
    dbf_burn,
    bf_bloodsuck,
    bf_invincible,

    /// <summary>
    /// Continues the implicit count at 4; blank lines and trailing comments do not interrupt
    /// numbering.
    /// </summary>
    dbf_blowAway, //  debuff
    dbf_brainwash3,
    dbf_paralysis01,// 麻痹buff
    dbf_poison, // 中毒
    dbf_imprison,
    bf_protection,
    dbf_dizzy, //眩晕
    bf_incDmgMDmgMaxHP,
    bf_manic,
    dbf_taunt,// 嘲讽
    dbf_moveHit,// 移动hit
    bf_pastor,//无上牧师
    dbf_blind, // 致盲
    bf_incDmg, // 增加伤害
    bf_incAtkItvMaxHP,// 增加伤害间隔按照hp百分比
    bf_armorOffset, // 护甲
    bf_invisible,
    dbf_thiefPoison, // 中毒
    bf_trapMaster,
    bf_quartermasterDiscount, // 军需官 折扣
    dbf_bribe, // 贿赂
    dbf_chaotic, // 混乱
    dbf_bountyDrop, // 悬赏
    dbf_backward, // 后退 逆行
    bf_incDmgByDist, // 增伤--根据距离 
    bf_incDeadCountDown,
    dbf_rewind,
    dbf_beFrog, //青蛙
    dbf_fear, //恐惧
    dbf_freeze, //冰冻
    dpct_dbf_explode, // 爆炸
    bf_commander, // 指挥官
    bf_reviveMultiplier, // 复活倍率
    bf_modDmg, // 伤害修正
    bf_modAtkSpdByShield,
    bf_atkSpdOffset, // 攻击速度
    bf_bloodSuckModByHP, // 吸血根据HP
    bf_fullEnergyPower,
    dpct_bf_incDmgExistAfterDie,
    /// <summary>
    /// Pinned to 44 while the member before it is 42, so the integer 43 has no name in this enum;
    /// casting 43 to EBuffId still compiles and yields an unnamed value whose ToString is the
    /// number. Members after this line continue from 45. Adding one member above fills 43, but
    /// adding two would give the second the value 44 as well, a duplicate the compiler accepts.
    /// </summary>
    dbf_maxHpPctgDmg = 44,
    bf_dmgReturn, //反伤
    dbf_push,
    dbf_randomBlowAway, // 吹飞 随机除了移动debuff） 
    dbf_instantKill, // 即死 除了boss
    dbf_iceBurn, // 冰冻+燃烧
    bf_reviveTimeOvrd, // 覆盖复活时间
    dbf_tauntEnrage, // 施加debuff
    bf_immuneDebuff, // 免疫debuff
    dbf_assasinSlow, // 和暗杀者 卡牌有关
    bf_thiefBountyMark, // thief
    bf_dmgTransfer, // 伤害转化
    dbf_tentacleSlowAtkSpd, // 触手 negative effect
    dbf_slowByDivide,
    bf_reviveOffset, // 增加
    bf_modAtkDmgByShield,
    dbf_explodeInsideMagicCircle,
    bf_decReviveTime,
    bf_addShield,
    bf_walrusRage, // 海象狂怒
    dbf_probabilityParalysic,
    dbf_maxHpPctgDmgIgnoreBuilding,
    dbf_rescueModeParalysis,
    dbf_rescueModeFreeze,
    bf_decRevivePtcgTotalTime, //复活执行
    dbf_homebaseRevive,
    bf_addSpAtkDmgPctg, // 增加特殊攻击 (伤害)
    bf_decSpAtkDmgPctg,
    bf_invincibleAndUntargetable,
    /// <summary>
    /// Equals 73, one past bf_invincibleAndUntargetable at 72. Because 43 is unused, the block
    /// holds 72 named effects, so count works as an exclusive upper bound on this block's values
    /// rather than as a tally. It is itself a member, so Enum.GetValues and Enum.IsDefined treat
    /// it, like every Begin, End and num sentinel, as a defined value.
    /// </summary>
    count,

    #region boss_state

    /// <summary>
    /// Opens the block at 9999; the sentinel itself is not an effect. Together with bdgbfEnd it
    /// gives the test bdgbfBegin &lt; id &lt; bdgbfEnd, which covers exactly the members written
    /// between them as long as new entries go before bdgbfEnd.
    /// </summary>
    bdgbfBegin = 9999,
    /// <summary>
    /// Written as bdgbfBegin + 1 = 10000, the same value the implicit rule would give; each
    /// following member adds one, so bdgbf_atkDmg, the seventh member, is 10006.
    /// </summary>
    bdgbf_maxHP = bdgbfBegin + 1, //最大生命值
    bdgdbf_vulnerable,
    bdgdbf_decDmg,
    bdgdbf_decMovSpd,
    bdgbf_atkRange, //攻击距离
    bdgbf_addAtkProp,

    bdgbf_atkDmg, // 攻击伤害
    bdgbf_hpRcv, //生命值回复
    bdgbf_atkSpd, // 攻击速度
    bdgbf_mDmg, // 魔法伤害
    bdgbf_crtD, // 暴击伤害
    bdgbf_addSv,
    bdgbf_incMovSpd,
    ecbf_svCircleAtk,
    ecbf_svDieExplode,
    dpct_ecbf_incCrtR,
    dpct_ecbf_incAtkBuffDrtn,
    dpct_ecbf_dmgToMDmg,
    bdgbf_returnCoin,
    bdgbf_onePunch,
    bdgbf_revive,
    dpct_bdgbf_rmvHpIncAtkSpd,
    bdgbf_addDuplication,
    bdgbf_incArmor,
    bdgdbf_decArmor,
    bdgdbf_burnAndDecDmg,
    bdgdbf_poisonAndDecDmg,
    bdgbf_heavyBlow,
    bdgbf_tempNormalAtkPctgOffset,
    bdgbf_tempSpecialAtkPctgOffset,
    bdgbf_variableSpeed,
    bdgbf_enthusiastic,
    bdgbf_fixedInjury,
    bdgbf_attachThunder,
    bdgbf_atkDmgByRemainHPPctgOffset,
    /// <summary>
    /// Lands on 10035, one past bdgbf_atkDmgByRemainHPPctgOffset at 10034. The block uses 35 of the
    /// values from 10000 up to 19998 before skbfBegin, so it has room to grow, but new entries
    /// belong above this line or the range test stops including them.
    /// </summary>
    bdgbfEnd,
    #endregion
    #region skill_buff

    /// <summary>
    /// Starts the next block at 19999, ten thousand above bdgbfBegin, with the same Begin, members,
    /// End layout.
    /// </summary>
    skbfBegin = 19999,
    /// <summary>
    /// Is 20000, the first value of this block.
    /// </summary>
    skbf_atkSpd,
    skdbf_freeze,
    skbf_incomUp,
    skbf_energyRcvSpdMod,
    skbf_suicideDecSkillCd,
    skbf_suicideModMaxAndInitHp,
    skbf_foggyCoverMark,
    skbf_warMasterFullEnergy,
    skbf_roadBlockAutoRcv,
    skbf_ivsbByFog, //审判难度专用
    skbf_duplicate,
    /// <summary>
    /// Is 20011, one past skbf_duplicate at 20010. skbf_roadBlockAutoRcv here is 20008, while
    /// tcbf_roadBlockAutoRcv further down lies above 30000, so the two are distinct values despite
    /// the shared suffix.
    /// </summary>
    skbfEnd,
    #endregion

    #region tdgbuff
    /// <summary>
    /// Opens the block at 29999; members rise from 30000.
    /// </summary>
    tcbfBegin = 29999,
    /// <summary>
    /// Is 30000, and dpct_tcbf_incInitCardLv after it is 30001.
    /// </summary>
    dpct_tcbf_incInitCoin,
    dpct_tcbf_incInitCardLv,
    /// <summary>
    /// Pinned to 30003 although the member before it is 30001, so 30002 is an unnamed value inside
    /// this range; a test tcbfBegin &lt; id &lt; tcbfEnd still accepts 30002 because it only
    /// compares bounds.
    /// </summary>
    tcbf_decCD = 30003,
    /// <summary>
    /// Resumes counting at 30004 from the explicit 30003 above, so every later member of this block
    /// keeps its value even if a member is added before tcbf_decCD.
    /// </summary>
    dpct_tcbf_randFreeCard,
    dpct_tcbf_dbQuickStart,
    dpct_tcbf_rwdFinishCardPocket,
    dpct_tcbf_towerDecHandPrc,
    dpct_tcbf_asmblyFreeLndMn,
    tcbf_rmvBdStickyBomb,
    dpct_tcbf_cheapDiscount,
    dpct_tcbf_publicPrcDiscount,
    tcbf_rcvHeart,
    dpct_tcbf_towerDecRfshTime,
    dpct_tcbf_legendIncMaxNum,
    dpct_tcbf_epicIncMaxNum,
    dpct_tcbf_rareIncMaxNum,
    tcbf_quickStartDecCD,
    tcbf_quickStartGetCoin,
    tcbf_lastWaveGetCoin,
    dpct_tcbf_initRandCopy,
    dpct_tcbf_towerFullRtrn,
    dpct_tcbf_noCardRandRfsh,
    dpct_tcbf_coinRefresh,
    tcbf_multicast, //多重投射
    dpct_tcbf_birdfoodCan, //小鸡罐头
    tcbf_baseGuard,
    //"临时补丁" 免费抽卡 可投入的方块数+1 减速 伤害补在之前的不用修改 缺口补全长度1
    tcbf_freePatch,
    dpct_tcbf_baseBrokeRcvHPAndDecRevive,
    dpct_tcbf_addBaseShield, // 添加据点护盾
    tcbf_getSkillUg,
    tcbf_skillShopItrctNumInc,
    tcbf_treasureShopChoiceNumInc,
    tcbf_strongerHeart,
    tcbf_cheaperNpcAndMercenary,
    dpct_tcbf_extraBirdfoodOnDestroyEnmBf,
    dpct_tcbf_harderBegining,
    dpct_tcbf_birdfoodInterest,
    dpct_tcbf_fullEnergyPower, // 别用它 用md
    tcbf_energyRefill, // 别用它 用md
    dpct_permanentAtkSpd,
    dpct_tcbf_suicideClip,
    dpct_tcbf_suicideAsmblSlow,
    dpct_tcbf_suicideUndie,
    dpct_tcbf_leftUpIncDmg,
    dpct_tcbf_rightDownIncRange,
    tcbf_roadBlockAutoRcv,
    tcbf_powerfulLandMine, // !特殊卡牌，会影响其他卡牌的效果
    tcbf_enemyStickyBomb,
    dpct_tcbf_landMineGenBirdfood,
    dpct_tcbf_rfshFrLndMn,
    dpct_tcbf_incSkillDmg,
    dpct_tcbf_skillRwdCoin,

    dpct_tcbf_incShieldRangeDmg,
    dpct_tcbf_repairShieldEachWave,
    dpct_tcbf_shieldBackfire,
    dpct_tcbf_quickStartIncTowerDmg,
    tcbf_incTowerMaxNum,
    dpct_tcbf_incTowerRange,
    tcbf_incEnemyCoin,
    dpct_tcbf_incAsmblyAtkSpdDmg,
    dpct_tcbf_asmblyResistDie,
    dpct_tcbf_meleeKillExplode,
    dpct_tcbf_rangeKillSpawnCoin,

    tcbf_asmblyAddSv,
    dpct_tcbf_roadblockMatrix,
    tcbf_allRotatable,
    dpct_tcbf_treasureDecRfshIntvl,
    tcbf_homeShield,
    tcbf_burnLandmine,
    tcbf_slowLandmine,
    tcbf_leakEnemyReturnHeart,

    tcbf_getRandTreasure,
    tcbf_easyTreasureSet,
    tcbf_getTreasureRwdCoin,
    tcbf_getTreasureIncAtkDmg,

    tcbf_reviveAsmblySlow,
    tcbf_reviveAsmblyPoison,
    tcbf_asmblyReviveInvincible,
    tcbf_asmblyDecHpIncAtk,
    tcbf_asmblyReviveMod,
    tcbf_towerIncAtkSpd,
    tcbf_cardToSpaceOne,
    tcbf_spaceOneIncAtk,
    tcbf_spaceOneIncAtkSpd,
    tcbf_spaceOneIncAtkRng,
    tcbf_spaceOneIncHp,

    tcbf_rmvBdFreeRotatable,
    tcbf_allTowerAtkSlow,
    tcbf_farTowerIncAtk,
    tcbf_closeTowerIncAtkRng,
    tcbf_allShopCoinRefresh,
    tcbf_towerPrcDiscount,
    tcbf_asmblyPrcDiscount,
    tcbf_homebaseDecHeartIncAtk,
    tcbf_homebaseHeartLowIncAtk,

    tcbf_asmblyIncAtkSpd,
    tcbf_incPoisonDmg,
    tcbf_poisonSlow,
    tcbf_poisonDropCoin,
    tcbf_poisonDieSpread,
    tcbf_damagePssblePoison,

    tcbf_incBurnDmg,
    tcbf_burnChaotic,
    tcbf_burnDropCoin,
    tcbf_burnDieExplode,
    tcbf_damagePssbleBurn,

    tcbf_towerIncAtkRotatable,
    tcbf_drawDecPrcRotatable,
    tcbf_drawPssbleOneSpace,

    /// <summary>
    /// One past tcbf_drawPssbleOneSpace, the last member of this block; it must stay below
    /// cardbfBegin at 39999 for the two ranges to stay apart.
    /// </summary>
    tcbfEnd,
    #endregion

    #region  cardbuff

    /// <summary>
    /// Opens the block at 39999, so cardbf_priceOffset on the next line is 40000.
    /// </summary>
    cardbfBegin = 39999,
    cardbf_priceOffset,
    cardbf_atkSpdOffset,
    cardbf_maxHPOffset,
    cardbf_crtDOffset,
    cardbf_atkOrSearchRangeOffset,
    cardbf_MaxNumOffset,
    cardbf_addSvAndDecMaxNum,
    cardbf_energyDecSpdMod,
    dpct_cardbf_GreatCannonballDmgOffset,
    dpct_cardbf_GreatCannonballDurationMod,
    cardbf_dynamicArmor,
    cardbf_armorIncOffset,
    cardbf_armorDurationOffset,
    cardbf_stunProbabilityOffset,
    cardbf_stunDurationOffset,
    cardbf_decMaxNumAndAtkSpdOffset,
    cardbf_atkRcvEnergyOffset,
    cardbf_spcAtkDbfDurationOffset,
    cardbf_spcAtkDbfValOffset,
    cardbf_burnDbfValOffset,
    cardbf_slowDbfValOffset,
    cardbf_enmDieEnergyRcvOffset,
    cardbf_autoEnergyRcvOffset, // 不需要处理 calc在enrgCom内部完成
    cardbf_machinegunMaxAtkSpdOffset,
    cardbf_machinegunAtkRcvEnergyOffset,
    cardbf_dmgOffsetAndDecMaxNum,
    cardbf_dmgRcvEnergyOffset,
    cardbf_armorOffset,
    cardbf_reviveModHalo,
    dpct_cardbf_atkDmgOffsetOnAlliesDie,
    cardbf_addBulletAndAtkDmgOffset,
    cardbf_atkDmgOffsetByHp,
    cardbf_atkSpdOffsetByHp,
    cardbf_armorOffsetByHp,
    dpct_cardbf_crtROffsetByHp,
    dpct_cardbf_crtDOffsetByHp,
    dpct_cardbf_reviveIncDmgOffset,
    dpct_cardbf_reviveMaxHPOffset,
    cardbf_brainWashDurationOffset,
    cardbf_brainWashCDMod,
    cardbf_bossBrainWash,

    dpct_cardbf_revivingGainAtkOffset,
    cardbf_atkOffsetByReviveAllies,
    dpct_cardbf_bloodSuckPctgOffset,
    cardbf_reviveAtkSpdIncOffset,
    cardbf_resistDie,
    dpct_cardbf_gladiatorBuffValOffset,
    dpct_cardbf_gladiatorBuffDurationOffset,
    cardbf_atkOffsetByFillGrid,
    cardbf_hpRcvOffsetByFillGrid,
    cardbf_armorOffsetByFillGrid,
    cardbf_tauntCDMod,

    cardbf_atkRangeOffsetByFillGrid,
    dpct_cardbf_bulletHitNumOffsetByFillGrid,

    dpct_cardbf_bulletHitNumOffset,
    cardbf_atkSpdOffsetByFillGrid,
    dpct_cardbf_windDurationOffset,
    cardbf_harmfulWind,

    dpct_cardbf_vulnerable,
    cardbf_solidWind,
    cardbf_solidWindShieldOffset,
    cardbf_maxHPOffsetByFillGrid,

    cardbf_decoyMaxHPOffset,
    cardbf_decoyCDMod,
    cardbf_addSvByFillGrid,
    cardbf_bdIntensifyLaser,

    cardbf_bdIntensify,
    cardbf_bdOverloadLaser,
    cardbf_bdOverload,
    cardbf_mDmgOffsetBySplit,

    cardbf_pssbltHealCannon,
    cardbf_decHpIncAtk,
    cardbf_decHpIncAtkSpd,
    dpct_cardbf_ivsbDuraOffset,
    cardbf_decIvsbDuraIncMaxHp,
    cardbf_decIvsbDuraIncArmor,
    cardbf_atkOffsetByIvsb,
    cardbf_atkSpdOffsetByIvsb,
    dpct_cardbf_atkRangeOffsetByIvsb,
    dpct_cardbf_slowAtkByIvsb,
    dpct_cardbf_crtROffsetByIvsb,
    dpct_cardbf_addSvDecIvsbDura,
    cardbf_soloIntensify,
    cardbf_extraTearDownCoin,
    dpct_cardbf_atkOffsetBySurroundingIvsb,
    dpct_cardbf_crtROffsetBySurroundingIvsb,
    dpct_cardbf_iprsDurationOffset,
    dpct_cardbf_stolenCoinOffset,
    dpct_cardbf_poisonDurationOffset,
    dpct_cardbf_atkRangeOffsetByLoadUnit,
    dpct_cardbf_loadUnitIntensifyPctgOffset,
    dpct_cardbf_loadSpaceOffset,
    dpct_cardbf_unloadAddIvsb,
    dpct_cardbf_extraCrtDByTearDown,
    dpct_cardbf_ivsbGainAtkSpdOffset,
    cardbf_addCostAndAtkOffset,
    cardbf_addCostAndAtkSpdOffset,
    cardbf_addCostAndAtkRangeOffset,
    cardbf_atkDmgOffset,
    dpct_cardbf_atkMDmgOffset,
    cardbf_addSvAndIncCost,
    cardbf_atkCostEnergyOffset,
    dpct_cardbf_atkPropScaleOffsetByEnergy,
    dpct_cardbf_atkOffsetByEnterIvsb,
    dpct_cardbf_slayTerror,
    dpct_cardbf_slayEnergyRcv,
    dpct_cardbf_atkSpdDecByIvsbOffset,
    dpct_cardbf_stealCoinOffset,
    dpct_cardbf_atkSpdOffsetByExitIvsb,
    cardbf_atkPropBounceNumOffset,
    cardbf_initPctgEnergy,
    cardbf_addSv,
    dpct_cardbf_crtROffset,
    cardbf_reviveMod,
    cardbf_bladeStromIntervalOffset,
    cardbf_arrowRainScaleOffset,
    dpct_cardbf_killExplode,
    cardbf_killSpawnCoin,
    dpct_cardbf_addSvPssblt,
    cardbf_quickReloadAddEnergy,
    cardbf_bladeStormAbsorb,
    cardbf_bladeStormShock,
    dpct_cardbf_bladeStormScaleOffset,
    cardbf_arrowRainPssbltStun,
    cardbf_arrowRainExtraSpawn,
    cardbf_machineGunAddBulletByEnergy,
    cardbf_machineGunAddForce,
    cardbf_machineGunAddRangeByEnergy,
    cardbf_artilleryBigStoneRcvEnergy,
    cardbf_artilleryBigStoneBlow,
    dpct_cardbf_artilleryBigStoneSplit,
    cardbf_artilleryBigStoneChip,
    cardbf_artilleryPssbltAllDirBigStone,
    cardbf_hammerEnergyRcvOffset,
    cardbf_hammerSpecialAtkDelaySpawn,
    cardbf_hammerShockWave,
    cardbf_hammerPssbltKill,
    cardbf_armorMasterTaunt,
    cardbf_armorMasterDmgReturn,
    cardbf_armorMasterPssbltAddArmor,
    cardbf_stoneArtiFireStoneScaleOffset,
    cardbf_stoneArtiIceStone,
    cardbf_stoneArtiFireStoneMove,
    cardbf_stoneArtiAtkPssbltFireStone,
    cardbf_flameTowerSlow,
    cardbf_flameTowerEnlargeArc,
    cardbf_flameTowerEnemyDieRcvEnergyByMaxHp,
    cardbf_flameTowerForce,
    cardbf_stoneArtiExtraFireStone,
    cardbf_swordsManShieldHitRange, // 多重盾牌
    dpct_cardbf_reviveIncDmg,
    cardbf_atkRcvEnergy,
    dpct_cardbf_swordsManIncBlowDist,
    cardbf_incManicDuration,
    cardbf_incManicAtkSpd,
    cardbf_extraManicTarget,
    dpct_cardbf_reviveIncBloodSuck,
    cardbf_incDuplicationDuration,
    cardbf_atkPssbltDuplicate, // 交织战刀有概率复制
    cardbf_extraDuplication,
    dpct_cardbf_suicideDecSkillCd,
    cardbf_soulTowerDelayDie, // 咕咕鸟 壹：复仇之魂
    cardbf_soulTowerMaxReviveCount, // 咕咕鸟 贰：雪耻之魂
    cardbf_soulTowerReflect, // 咕咕鸟 叁：亡魂陨落
    cardbf_soulTowerRangeDmg, // 咕咕鸟 壹：复仇之魂
    cardbf_soulTowerAncestor, // 咕咕鸟 叁：亡魂陨落
    cardbf_rainSwallowAtkPssbltRain, // 雨燕 贰：暴风雨
    cardbf_rainSwallowThunderRain, // 雨燕 壹：电光雨
    cardbf_rainSwallowIncRainDuration, // 雨燕 叁：席卷
    dpct_cardbf_reviveIncMaxHp,
    cardbf_gladiatorAbilityDuration,
    dpct_cardbf_gladiatorJusticeSpear,
    cardbf_gladiatorHpRcvOffset,
    cardbf_warlockConverMania, // 魔术师 壹：荼毒
    cardbf_warlockEvangelist, // 魔术师 贰：信徒
    cardbf_warlockControlDurationOffset, // 魔术师 叁：护盾

    cardbf_necroTowerCdMod,
    cardbf_necroTowerMaxSoul,
    cardbf_necroTowerSoulReturn,
    cardbf_necroTowerAtkPssbltReleaseSoul,
    cardbf_soulTowerReviveIncAtkSpd,
    cardbf_gladiatorExtraTauntNum,
    cardbf_rainSwallowPctgRcvHp,
    cardbf_xbowTowerSplitByBarrier,
    cardbf_xbowTowerLengthenByBarrier,
    cardbf_xbowTowerParallelByPssblt,

    cardbf_xbowTowerParallelByFillGrid,
    cardbf_tauntEnmRage,
    cardbf_believerPsbltFightBack,
    cardbf_reviveScaleByFillGrid,
    cardbf_sRobotEnergyRcvOffset,
    cardbf_sRobotRmvBdAtkSpdOffset,
    cardbf_sRobotRmvBdFist, // 机器手 机器人卡组件效果
    cardbf_colossusAtkForce, // 巨像 壹：愤怒
    cardbf_colossusBarrierReflect, // 巨像 贰：以牙还牙
    cardbf_colossusBurn, // 巨像 叁：烈焰
    cardbf_windTowerSplitByBarrier, // 飓风 壹：旋风
    cardbf_windTowerLengthenByBarrier, // 飓风 贰：龙卷风
    cardbf_windTowerParallelByPssblt, // 飓风 叁：飓风
    cardbf_windTowerParallelByFillGrid,
    cardbf_cannonSlow, // 大炮 壹：减速
    cardbf_cannonJumpByFillGrid, // 大炮 贰：弹跳
    cardbf_cannonJumpByPssblt, // 大炮 叁：地裂
    cardbf_bishopDecoyBlind, // 主教 壹：光环
    cardbf_bishopDecoyReturnEnergy, // 主教 贰：审判
    cardbf_bishopDecoyExplode, // 主教 叁：天使
    cardbf_holyFlameRefract, // 圣火 壹：折射
    cardbf_foggyCoverAddEnergy, // 雾障 壹：约束  遭雾工程师
    dpct_cardbf_invisibleStackDmg, // 暗杀 壹: 蓄力 免费
    cardbf_assasinPsbltShockWave, // 暗杀 贰: 虚无  免费
    cardbf_atkCostEnergyScale,
    cardbf_invisibleRcvEnergyOffset,
    cardbf_assasinAtkSlow, // 暗杀 叁：狩猎  免费
    cardbf_grenadeScaleOffset, // 手雷 壹：爆炸 免费
    cardbf_grenadePsbltStun, // 手雷 贰：震荡 免费
    cardbf_grenadePsbltJump, // 手雷 叁：清理 免费
    cardbf_killerPsbltFear, // 杀手 壹：谍影 免费
    cardbf_killerShockWave, // 杀手 贰: 震波 免费
    cardbf_killerPsbltExtraTgt, // 杀手 叁: 盗名 免费
    cardbf_hawkSphereAttract, // 鹰之球 壹：吸引 免费
    cardbf_hawkSpherePsbltSplit, // 鹰之球 贰：分裂 免费
    cardbf_hawkSphereSizeOffset, // 鹰之球 叁：延长
    cardbf_trapTowerEnergyRcvOffset, // 陷阱塔
    cardbf_trapTowerAtkPsbltTrap, // 陷阱塔 壹：连锁 免费
    cardbf_trapTowerDurationOffset, // 陷阱塔 贰：强化 免费
    cardbf_trapTowerSizeOffset, // 陷阱塔 叁：巨化 免费
    cardbf_trapTowerArmorOffset, // 陷阱塔 叁：巨化 免费
    cardbf_trapTowerJump, // 陷阱塔 叁：巨化 免费
    cardbf_thiefBountyPsbltOffset, // 小偷
    cardbf_thiefPoisonDurationOffset, // 小偷
    cardbf_thiefPsbltPoisonDiffusion, // 小偷
    cardbf_thiefPsbltIvsbExtraTgt, // 小偷
    cardbf_fortAtkOffsetByLoad, // 箭楼 攻击
    cardbf_fortAtkSpdOffsetByLoad, // 箭楼 攻速
    cardbf_fortMaxHpOffsetByLoad, // 箭楼 hp
    cardbf_fortRangeOffsetByLoad, // 箭楼 攻击距离
    cardbf_fortTauntNumOffsetByLoad, // 箭楼 嘲讽数量
    cardbf_fortReviveIntervalScale, // 箭楼 复活

    cardbf_fortCapacityOffset, // 箭楼 容量
    cardbf_fortUnloadAddEnergy, // 箭楼 卸货回蓝
    cardbf_ninjaPsbltReturnHand, // 忍者 壹: 忍术
    cardbf_ninjaBouncyNumOffset,
    cardbf_ninjaRcvEnergyByPlay, // 忍者 叁：螳螂
    cardbf_ninjaRcvSurrondingEnergyByPlay, // 忍者 叁：螳螂
    cardbf_ninjaExtraAtkByPlay,
    cardbf_swordsManIncMaxHp, // 剑士
    cardbf_swordsManIncMaxEnergy, // 剑士
    cardbf_soulTowerDamageOffset,
    cardbf_xBowerExtraArrow,
    cardbf_energyRcvByDist,
    cardbf_flakCannonExtraBullet,
    cardbf_pushForceByDist,
    cardbf_slingshootMultiTarget,
    cardbf_slingshootIncPossibility,
    cardbf_sentryIncHelpAtkRng,
    cardbf_sentryIncHelpAtkSpd,
    cardbf_soulTowerAtkGainSoul,

    cardbf_bouncyTowerExtraDrone,
    cardbf_bouncyTowerDroneMaxHpOffset,
    cardbf_sniperIncFearPssblt,
    cardbf_sniperDecAimTime,

    cardbf_sniperIncFearDuration,
    cardbf_rocketDecCD,
    cardbf_rocketBombRange,
    cardbf_addShield,
    cardbf_atkFearPossibilityOffset,
    cardbf_armorMasterBlastShield,
    cardbf_shieldOffsetByFillGrid,
    cardbf_moveSpdOffset,
    cardbf_airForceDecEnergyCost,
    cardbf_swordsManExtraShield,

    cardbf_swordsManExtraTgtCount,
    cardbf_swordsManExtraAtkDmg,
    /// <summary>
    /// Despite the different prefix, this and the other cafdbf members lie between cardbfBegin and
    /// cardbfEnd, so a range comparison places them in this block; membership comes from position,
    /// not from the name.
    /// </summary>
    cafdbf_phoenixSurviveTime, //不死鸟 壹：光耀
    cafdbf_freezeCircleDuration, //冰封之土 壹：冰环

    cardbf_artilleryMaxPushNum,
    cardbf_incBurnVal,
    cardbf_incBurnDuration,
    cardbf_incBurnTileDuration,
    cardbf_modBurnTileInterval,
    cardbf_incFrogBuffDuration,
    cardbf_incExplodePossibility,
    cardbf_incTargetNum,
    cardbf_incMeteorolitePossibility,
    cardbf_incSpdRngDuration,
    cardbf_incSpdRngVal,
    cardbf_incRewindDuration,
    cardbf_incRewindPossibility,
    cardbf_decReviveTime,
    cafdbf_incfreezeDuration, // 可怜的小鸟
    cardbf_mimicSkillSizeOffset,
    cardbf_mimicSkillNum,
    cardbf_fortShieldOffsetByLoad,

    cardbf_atkSlow, // 卡牌通用的攻击减速效果
    cardbf_atkStun, // 卡牌通用的攻击眩晕效果
    cardbf_atkPropBounceByPsblt, // 卡牌通用的攻击偏移
    cardbf_lifeSteal, // 卡牌通用的生命偷取效果
    cardbf_aoePctgOffset, // 卡牌通用的aoe伤害比率偏移
    cardbf_postmanRevivePsbltOffset,
    cardbf_postmanReviveTempAtkOffset,
    cardbf_nestPigeonAtkSlow,
    cardbf_nestPigeonAtkStun,
    cardbf_nestPigeonCountOffset,
    cardbf_nestPigeonDmgStack,
    cardbf_nestPigeonDmgOffset,
    cardbf_pigeonFanCountOffset,
    cardbf_pigeonFanLifetimeOffset,
    cardbf_pigeonFanInheritOffset,
    cardbf_pigeonFanHeal,
    cardbf_darterCountOffset,
    cardbf_darterPalsy,
    cardbf_unitedStatueStackOffset,
    cardbf_unitedStatueRangeDmg,
    cardbf_unitedStatueShieldHalo,
    cardbf_pigeonMasterSummonCountOffset,
    cardbf_pigeonMasterSummonLifeOffset,
    cardbf_pigeonMasterSummonPsbltFear,

    // 卡牌通用攻击属性
    cardbf_addNormalAtkPropNum,
    cardbf_addSpAtkPropNum,
    cardbf_addNormalAtkDmgPctg,
    /// <summary>
    /// Shares its suffix with bf_addSpAtkDmgPctg, which is 70 in the first block, but is a separate
    /// value above 40000, so the two never compare equal.
    /// </summary>
    cardbf_addSpAtkDmgPctg,
    cardbf_addOpenFireDur,
    cardbf_openFireExplode,
    cardbf_normalAtkPsbltOpenFire,
    cardbf_dmgReturn,
    cardbf_addResist,
    cardbf_concentrateSelfArmor,
    cardbf_modAtkSpdByShield,
    cardbf_extraParallelBullet,
    cardbf_artillerySpecialAtkUpgrade,
    cardbf_extraSpecialBullet,
    cardbf_aoeAttenuOffset,
    cardbf_hammerSkillAtkPctgOffset,
    cardbf_hammerDizzyOffset,

    cardbf_extraHeavyHammerPssblt,
    cardbf_extraHeavyHammer,
    cardbf_flameTowerSkillAtkPctgOffset,
    cardbf_flameTowerSkillTimeOffset,
    cardbf_flameTowerPssbltTimeOffset,
    cardbf_useSkillPssblt,
    cardbf_flameTowerAtkPssbltUseSkill,
    cardbf_hpPctgRcvOffset,
    cardbf_addAtkPropBounce,
    cardbf_pigeonAtkExtraBlade,
    cardbf_mailBoxSkillExtraBlade,
    cardbf_mailBoxSkillBladeDmgUp,
    cardbf_mailBoxSkillBladeSlow,
    cardbf_mailBoxSkillBurnPctg,
    cardbf_armorAddSkillArmor,
    cardbf_pigeonFanCallPctg,
    cardbf_pigeonNestCallPctg,
    cardbf_pigeonMasterCallPctg,
    cardbf_pigeonMasterSkillRewind,
    cardbf_postmanSkillBuffUp,
    cardbf_postmanSkillBuffExtend,
    cardbf_darterSkillDmgOffsetPctg,
    cardbf_darterAtkPssbltUseSkill,
    cardbf_unitedStatueMaxStackOffset,
    cardbf_unitedStatueDmgOffsetPctg,
    cardbf_unitedStatueAddSpAtkPropNum,
    cardbf_unitedStatueAtkPssbltUseSkill,

    /// <summary>
    /// One past cardbf_unitedStatueAtkPssbltUseSkill, the last card member. The block must stay
    /// below basebfBegin at 49999: C# accepts two members with the same value without error, so a
    /// card value reaching 49999 would silently equal basebfBegin.
    /// </summary>
    cardbfEnd,

    #endregion cardbuff

    #region  基础类buff

    /// <summary>
    /// Unlike the four blocks above, this one has no End member; its values run from 50000 to
    /// 50052.
    /// </summary>
    basebfBegin = 49999,
    /// <summary>
    /// Is 50000, the first value of this block.
    /// </summary>
    basebf_moveSpdMod, //小兵属性调整
    basebf_hpRcvOffset, //小兵属性调整
    basebf_atkOffset, // 小兵属性调整
    basebf_armorOffset, // 小兵属性调整
    basebf_mDefOffset,
    basebf_massOffset,
    basebf_atkRangeOffset, // 小兵属性调整
    basebf_atkSpdOffset,
    basebf_atkPropScaleOffset, // 小兵属性调整
    basebf_modAtkPropBounceNumOffset,
    basebf_atkSpdMod, // 小兵属性调整
    basebf_energyRcvMod,
    basebf_energyRcvOffset,

    basebf_maxHpOffset, // 小兵属性调整
    basebf_passTimeIntervalOffset,
    basebf_atkMod, // 小兵属性调整
    basebf_cdMod,
    basebf_modAtkPropExtraBullet,
    basebf_delayDie, //延迟死亡 比较特殊 独立出来
    basebf_duplication,
    basebf_bleeding, // 流血
    basebf_energyOffset,
    basebf_hawkSoloMark,
    basebf_dieAfterDuration,
    basebf_atkOffsetPermanent,
    basebf_maxHpScale,
    basebf_atkSpdOffsetPermanent,
    basebf_maxHpOffsetPermanent,
    basebf_energyCostScale,
    basebf_rcvEnergy,
    basebf_decEnergy,
    basebf_rcvPctgEnergy,
    basebf_decPctgEnergy,
    basebf_maxEnergyOffsetPermanent,
    basebf_directlyRevive,
    basebf_focusHomebase,
    basebf_bossAtkMark,
    basebf_baseAtkPctgOffset,
    basebf_addShield, // 增加防御 韧性系统 可叠加
    basebf_hpPctgRcvOffset,
    basebf_baseAtkSpdPctgOffset,
    basebf_maxHpPctgOffset,
    basebf_atkPctgOffset,
    basebf_atkSpdPctgOffset, // fix atkspd

    basebf_atkModOffset,
    basebf_nestPigeonDmgStack, // 鸽笼血量叠加

    basebf_freeze, //建筑冰冻效果（叠加器测试用）

    // 特殊建筑buff
    basebf_imnTorchModeDbf, //  火炬模式下的特殊效果
    basebf_sandStorm, //  沙尘暴的特殊效果
    basebf_ctrlDebuffResist, // 冰冲相关的resit

    // 谜题相关效果
    basebf_moveSpdOffset, // 借鸽子特殊效果 用bm也可以
    basebf_displacementDebuffResist,

    /// <summary>
    /// Is 50052: 53 members follow basebfBegin, counting the ones written under the comment lines,
    /// which are numbered like any other.
    /// </summary>
    basebf_addResist,

    #endregion

    #region  image or icon for buff

    /// <summary>
    /// Begins at 69999 although it is declared before the block at 59999; declaration order has no
    /// effect on values, which come only from the explicit anchor and the count of members after
    /// it.
    /// </summary>
    imnbfBegin = 69999,
    /// <summary>
    /// Is 70000, the first value of this block.
    /// </summary>
    imnbf_Debuff,
    imnbf_Slow,
    imnbf_Displacement,
    imnbf_Control,
    /// <summary>
    /// Is 70004, the highest value anywhere in the enum, which num depends on.
    /// </summary>
    imnbf_Boss,

    #endregion image

    #region 攻击属性不能单独存在

    /// <summary>
    /// Is 59999, placing this block between the basebf values, which end at 50052, and the image
    /// values from 70000.
    /// </summary>
    atkprpbfBegin = 59999,
    /// <summary>
    /// Is 60000, the first value of this block.
    /// </summary>
    atkprpbf_laserWidthOffset,
    atkprpbf_laserReflectCountOffset,
    atkprpbf_attenuOffset,
    atkprpbf_lengthenRangeByBarrier,
    atkprpbf_splitByBarrier,
    atkprpbf_reflectByBarrier,
    /// <summary>
    /// Is 60006, the highest value of this block, still below every image value.
    /// </summary>
    atkprpbf_mDmgOffsetBySplit,

    #endregion 攻击属性不能单独存在

    /// <summary>
    /// Evaluates to 70005, one past imnbf_Boss and so past every value declared, including the
    /// block written after the image block, which tops out at 60006. It stays above all values only
    /// while imnbf_Boss is the highest; a member added after imnbf_Boss, or a block anchored above
    /// 70004, leaves num no longer past the maximum.
    /// </summary>
    num = imnbf_Boss + 1
}
