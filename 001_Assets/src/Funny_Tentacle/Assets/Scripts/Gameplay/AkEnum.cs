// Auto Generated Code. Do not modify manually.

using Sirenix.OdinInspector;

/// <summary>
/// Achievement identifiers with explicit numbers from 0 to 70. Each member has an Odin Inspector
/// LabelText, which the inspector shows instead of the identifier; the label has no effect on the
/// numeric value. Because every value is written out, reordering members changes nothing. Changing
/// a number changes what any integer already held for that achievement converts back to.
/// </summary>
public enum EAchievement
{
	/// <summary>
	/// None is 0, which is also default(EAchievement). An unassigned field or a fresh array element
	/// of this type therefore reads as None rather than as a real achievement.
	/// </summary>
	[LabelText("无 0")]
	None = 0,

	/// <summary>
	/// Values 1 to 15 are single achievements with no per-team grouping. Each label is a
	/// description followed by an uppercase code, separated by spaces.
	/// </summary>
	[LabelText("通过保底  SAVEHIMSELF01")]
	LowHeartPassed = 1,

	[LabelText("时间过关  TIMEADVANCE01")]
	PerfectAdvance = 2,

	/// <summary>
	/// The labels of DefeatBossTimes, DefeatPirateTimes, DefeatDesertGodTimes and InfinityBattle
	/// contain a literal "[n]" token. Here it is only label text; no count is attached to the enum
	/// value itself.
	/// </summary>
	[LabelText("击败船长[n]次  KILLKINGTIMES01")]
	DefeatBossTimes = 3,

	[LabelText("击败海盗[n]次  KILLPIRATETIMES01")]
	DefeatPirateTimes = 4,

	[LabelText("击败神殿[n]次  KILLGODORGTIMES01")]
	DefeatDesertGodTimes = 5,

	[LabelText("全塔防最高等级  FULLTOWER01")]
	InstallationFullLevel = 6,

	[LabelText("搜寻全部宝箱  PIECESEARCH01")]
	TreasureUnlock = 7,

	[LabelText("无尽海域存活[n]波  SURVIVE01")]
	InfinityBattle = 8,

	[LabelText("二次世界访问  AGAINSPORTS01")]
	CampScene = 9,

	[LabelText("全部迷宫NPC访问  FIMDALLNPC01")]
	NpcUnlock = 10,

	[LabelText("队伍获得过全部时装  TEAMUNQIUE01")]
	TeamSkin = 11,

	/// <summary>
	/// SeaEnemyUnlock through SwampEnemyUnlock (12 to 15) follow the same Sea, Desert, Snowfield,
	/// Swamp order that the Infinity slots use in the team blocks below.
	/// </summary>
	[LabelText("大海种族全部解锁  CODEXSEANPC01")]
	SeaEnemyUnlock = 12,

	[LabelText("沙漠种族全部解锁  CODEXDESERTNPC01")]
	DesertEnemyUnlock = 13,

	[LabelText("雪原种族全部解锁  CODEXSNOWNPC01")]
	SnowfieldEnemyUnlock = 14,

	[LabelText("森林种族全部解锁  CODEXFORESTNPC01")]
	SwampEnemyUnlock = 15,

	/// <summary>
	/// From 16 through 69 the members come in nine blocks of six, one block per team prefix. Each
	/// block uses the same order: TeamLevel, Advance, Sea_Infinity, Desert_Infinity,
	/// Snowfield_Infinity, Swamp_Infinity. A member's value is 16 + 6 × block + slot, with block 0
	/// for WarMaster and slot 0 for TeamLevel. For example, Magician is block 5, so
	/// Magician_TeamLevel = 16 + 30 = 46 and Magician_Swamp_Infinity = 46 + 5 = 51.
	/// </summary>
	[LabelText("军士队员满级  MASTERFULLLVL01")]
	WarMaster_TeamLevel = 16,

	[LabelText("军士血量增幅达到80%  MASTERFULLADVANCE01")]
	WarMaster_Advance = 17,

	/// <summary>
	/// The wave counts written in the Infinity labels differ from team to team. They are not part
	/// of the numeric value, which only records the block and slot.
	/// </summary>
	[LabelText("军士在无尽大海活过100波  MASTERINFINITYSEA01")]
	WarMaster_Sea_Infinity = 18,

	[LabelText("军士在无尽沙漠活过50波  MASTERINFINITYDESERT01")]
	WarMaster_Desert_Infinity = 19,

	[LabelText("军士在无尽雪原活过30波  MASTERINFINITYSNOW01")]
	WarMaster_Snowfield_Infinity = 20,

	[LabelText("军士在无尽森林活过25波  MASTERINFINITYFOREST01")]
	WarMaster_Swamp_Infinity = 21,

	[LabelText("僵尸队员满级  ZOMBIEFULLLVL01")]
	DeathSquad_TeamLevel = 22,

	[LabelText("僵尸暴击伤害达到80%   ZOMBIEFULLADVANCE01")]
	DeathSquad_Advance = 23,

	[LabelText("僵尸在无尽大海活过100波    ZOMBIEINFINITYSEA01")]
	DeathSquad_Sea_Infinity = 24,

	[LabelText("僵尸在无尽沙漠活过75波    ZOMBIEINFINITYDESERT01")]
	DeathSquad_Desert_Infinity = 25,

	[LabelText("僵尸在无尽雪原活过50波    ZOMBIEINFINITYSNOW01")]
	DeathSquad_Snowfield_Infinity = 26,

	[LabelText("僵尸在无尽森林活过30波    ZOMBIEINFINITYFOREST01")]
	DeathSquad_Swamp_Infinity = 27,

	[LabelText("神灵队员满级   GODFULLLVL01")]
	StrangeTeam_TeamLevel = 28,

	[LabelText("神灵攻击增幅到80%   GODFULLADVANCE01")]
	StrangeTeam_Advance = 29,

	[LabelText("神灵在无尽大海活过125波   GODINFINITYSEA01")]
	StrangeTeam_Sea_Infinity = 30,

	[LabelText("神灵在无尽沙漠活过80波   GODINFINITYDESERT01")]
	StrangeTeam_Desert_Infinity = 31,

	[LabelText("神灵在无尽雪原活过50波   GODINFINITYSNOW01")]
	StrangeTeam_Snowfield_Infinity = 32,

	[LabelText("神灵在无尽森林活过30波   GODINFINITYFOREST01")]
	StrangeTeam_Swamp_Infinity = 33,

	/// <summary>
	/// MistShadow is block 3, so its values start at 16 + 6 × 3 = 34 and its Advance slot is 34 + 1
	/// = 35.
	/// </summary>
	[LabelText("魅影队员满级   UCMFULLLVL01")]
	MistShadow_TeamLevel = 34,

	[LabelText("魅影闪避增幅达到60%   UCMFULLADVANCE01")]
	MistShadow_Advance = 35,

	[LabelText("魅影在无尽大海活过150波    UCMINFINITYSEA01")]
	MistShadow_Sea_Infinity = 36,

	[LabelText("魅影在无尽沙漠活过100波    UCMINFINITYDESERT01")]
	MistShadow_Desert_Infinity = 37,

	[LabelText("魅影在无尽雪原活过60波    UCMINFINITYSNOW01")]
	MistShadow_Snowfield_Infinity = 38,

	[LabelText("魅影在无尽森林活过50波    UCMINFINITYFOREST01")]
	MistShadow_Swamp_Infinity = 39,

	[LabelText("鹰眼队员满级    RANGERFULLLVL01")]
	EagleEyes_TeamLevel = 40,

	[LabelText("鹰眼防御增幅达到80%   RANGERFULLADVANCE01")]
	EagleEyes_Advance = 41,

	[LabelText("鹰眼在无尽大海活过100波   RANGERINFINITYSEA01")]
	EagleEyes_Sea_Infinity = 42,

	[LabelText("鹰眼在无尽沙漠活过80波   RANGERINFINITYDESERT01")]
	EagleEyes_Desert_Infinity = 43,

	[LabelText("鹰眼在无尽雪原活过50波   RANGERINFINITYSNOW01")]
	EagleEyes_Snowfield_Infinity = 44,

	[LabelText("鹰眼在无尽森林活过30波   RANGERINFINITYFOREST01")]
	EagleEyes_Swamp_Infinity = 45,

	[LabelText("法师队员满级  SCLMFULLLVL01")]
	Magician_TeamLevel = 46,

	[LabelText("法师冷却缩减达到80%  SCLMFULLADVANCE01")]
	Magician_Advance = 47,

	[LabelText("法师在无尽大海活过100波  SCLMINFINITYSEA01")]
	Magician_Sea_Infinity = 48,

	[LabelText("法师在无尽沙漠活过80波  SCLMINFINITYDESERT01")]
	Magician_Desert_Infinity = 49,

	[LabelText("法师在无尽雪原活过50波  SCLMINFINITYSNOW01")]
	Magician_Snowfield_Infinity = 50,

	[LabelText("法师在无尽森林活过30波  SCLMINFINITYFOREST01")]
	Magician_Swamp_Infinity = 51,

	[LabelText("千面队员满级  DARKSNUTLLVL01")]
	TrickMaster_TeamLevel = 52,

	[LabelText("千面技能伤害增幅达到80%  DARKSNUTFULLADVANCE01")]
	TrickMaster_Advance = 53,

	[LabelText("千面在无尽大海活过100波  DARKSNUTINFINITYSEA01")]
	TrickMaster_Sea_Infinity = 54,

	[LabelText("千面在无尽沙漠活过80波  DARKSNUTINFINITYDESERT01")]
	TrickMaster_Desert_Infinity = 55,

	[LabelText("千面在无尽雪原活过50波  DARKSNUTINFINITYSNOW01")]
	TrickMaster_Snowfield_Infinity = 56,

	[LabelText("千面在无尽森林活过30波  DARKSNUTINFINITYFOREST01")]
	TrickMaster_Swamp_Infinity = 57,

	[LabelText("圣灵队员满级  LIGHTSPIRITLLVL01")]
	LightArmy_TeamLevel = 58,

	[LabelText("圣灵被动技能增幅达到80%  LIGHTSPIRITFULLADVANCE01")]
	LightArmy_Advance = 59,

	[LabelText("圣灵在无尽大海活过75波  LIGHTSPIRITINFINITYSEA01")]
	LightArmy_Sea_Infinity = 60,

	[LabelText("圣灵在无尽沙漠活过50波  LIGHTSPIRITINFINITYDESERT01")]
	LightArmy_Desert_Infinity = 61,

	[LabelText("圣灵在无尽雪原活过30波  LIGHTSPIRITINFINITYSNOW01")]
	LightArmy_Snowfield_Infinity = 62,

	[LabelText("圣灵在无尽森林活过25波  LIGHTSPIRITINFINITYFOREST01")]
	LightArmy_Swamp_Infinity = 63,

	/// <summary>
	/// DoveTeam is the last block, index 8: 16 + 48 = 64 for TeamLevel through 64 + 5 = 69 for
	/// Swamp_Infinity, so the blocks end directly before ReductionBirdfood.
	/// </summary>
	[LabelText("神灵队员满级  ERSNRLLVL01")]
	DoveTeam_TeamLevel = 64,

	[LabelText("鸽鸽队伍大招伤害增幅达到80%  ERSNRFULLADVANCE01")]
	DoveTeam_Advance = 65,

	[LabelText("鸽鸽队伍在无尽大海活过100波 ERSNRINFINITYSEA01")]
	DoveTeam_Sea_Infinity = 66,

	[LabelText("鸽鸽队伍在无尽沙漠活过75波  ERSNRINFINITYDESERT01")]
	DoveTeam_Desert_Infinity = 67,

	[LabelText("鸽鸽队伍在无尽雪原活过50波  ERSNRINFINITYSNOW01")]
	DoveTeam_Snowfield_Infinity = 68,

	[LabelText("鸽鸽队伍在无尽森林活过30波  ERSNRINFINITYFOREST01")]
	DoveTeam_Swamp_Infinity = 69,

	/// <summary>
	/// At 70, ReductionBirdfood is the highest value in the enum. An array indexed directly by the
	/// value needs 71 slots to cover every member, including None at 0.
	/// </summary>
	[LabelText("减少喂鸽钱消费  FirstAchievement01")]
	ReductionBirdfood = 70,

}
/// <summary>
/// Reward levels where each member's value equals the number in its name and label, from 0 through
/// 50 with no gaps. So (int)EAdvPassedReward.Lv12 is 12, and casting any int from 0 to 50 yields
/// the matching member. C# still allows casting 51 or -1; the result is a value with no name, which
/// Enum.IsDefined reports as undefined.
/// </summary>
public enum EAdvPassedReward
{
	/// <summary>
	/// Lv0 is the zero value and therefore the default for fields of this type.
	/// </summary>
	[LabelText("Lv.0")]
	Lv0 = 0,

	[LabelText("Lv.1")]
	Lv1 = 1,

	[LabelText("Lv.2")]
	Lv2 = 2,

	[LabelText("Lv.3")]
	Lv3 = 3,

	[LabelText("Lv.4")]
	Lv4 = 4,

	[LabelText("Lv.5")]
	Lv5 = 5,

	[LabelText("Lv.6")]
	Lv6 = 6,

	[LabelText("Lv.7")]
	Lv7 = 7,

	[LabelText("Lv.8")]
	Lv8 = 8,

	[LabelText("Lv.9")]
	Lv9 = 9,

	/// <summary>
	/// The pattern holds for two-digit levels too: Lv10 is 10, so a level number converts with a
	/// plain cast in both directions.
	/// </summary>
	[LabelText("Lv.10")]
	Lv10 = 10,

	[LabelText("Lv.11")]
	Lv11 = 11,

	[LabelText("Lv.12")]
	Lv12 = 12,

	[LabelText("Lv.13")]
	Lv13 = 13,

	[LabelText("Lv.14")]
	Lv14 = 14,

	[LabelText("Lv.15")]
	Lv15 = 15,

	[LabelText("Lv.16")]
	Lv16 = 16,

	[LabelText("Lv.17")]
	Lv17 = 17,

	[LabelText("Lv.18")]
	Lv18 = 18,

	[LabelText("Lv.19")]
	Lv19 = 19,

	[LabelText("Lv.20")]
	Lv20 = 20,

	[LabelText("Lv.21")]
	Lv21 = 21,

	[LabelText("Lv.22")]
	Lv22 = 22,

	[LabelText("Lv.23")]
	Lv23 = 23,

	[LabelText("Lv.24")]
	Lv24 = 24,

	[LabelText("Lv.25")]
	Lv25 = 25,

	[LabelText("Lv.26")]
	Lv26 = 26,

	[LabelText("Lv.27")]
	Lv27 = 27,

	[LabelText("Lv.28")]
	Lv28 = 28,

	[LabelText("Lv.29")]
	Lv29 = 29,

	[LabelText("Lv.30")]
	Lv30 = 30,

	[LabelText("Lv.31")]
	Lv31 = 31,

	[LabelText("Lv.32")]
	Lv32 = 32,

	[LabelText("Lv.33")]
	Lv33 = 33,

	[LabelText("Lv.34")]
	Lv34 = 34,

	[LabelText("Lv.35")]
	Lv35 = 35,

	[LabelText("Lv.36")]
	Lv36 = 36,

	[LabelText("Lv.37")]
	Lv37 = 37,

	[LabelText("Lv.38")]
	Lv38 = 38,

	[LabelText("Lv.39")]
	Lv39 = 39,

	[LabelText("Lv.40")]
	Lv40 = 40,

	[LabelText("Lv.41")]
	Lv41 = 41,

	[LabelText("Lv.42")]
	Lv42 = 42,

	[LabelText("Lv.43")]
	Lv43 = 43,

	[LabelText("Lv.44")]
	Lv44 = 44,

	[LabelText("Lv.45")]
	Lv45 = 45,

	[LabelText("Lv.46")]
	Lv46 = 46,

	[LabelText("Lv.47")]
	Lv47 = 47,

	[LabelText("Lv.48")]
	Lv48 = 48,

	[LabelText("Lv.49")]
	Lv49 = 49,

	/// <summary>
	/// Lv50 is the top member; counting Lv0 the enum has 51 members.
	/// </summary>
	[LabelText("Lv.50")]
	Lv50 = 50,

}
/// <summary>
/// Each member encodes two numbers as first × 10 + second; for example, Advace_12_3 = 12 × 10 + 3 =
/// 123 and Advace_50_5 = 505. The second number only runs from 1 to 5, which keeps every value
/// unique. A second part of 10 or more would not fit this scheme, since 1 × 10 + 11 = 21 is already
/// Advace_2_1.
/// </summary>
public enum EAdvanceEndGameWave
{
	/// <summary>
	/// Advace_Start = 0 is the default value and the only member without a LabelText, so the
	/// inspector shows its identifier unchanged. Values 1 to 10, 16 to 20, 26 to 30 and so on
	/// belong to no member.
	/// </summary>
	Advace_Start = 0,

	/// <summary>
	/// Splitting a value back into its two parts is integer arithmetic: value / 10 gives the first
	/// number and value % 10 the second. For example, 123 / 10 = 12 and 123 % 10 = 3; for
	/// Advace_Start both parts come out as 0.
	/// </summary>
	[LabelText("Advace_1_1")]
	Advace_1_1 = 11,

	[LabelText("Advace_1_2")]
	Advace_1_2 = 12,

	[LabelText("Advace_1_3")]
	Advace_1_3 = 13,

	[LabelText("Advace_1_4")]
	Advace_1_4 = 14,

	[LabelText("Advace_1_5")]
	Advace_1_5 = 15,

	[LabelText("Advace_2_1")]
	Advace_2_1 = 21,

	[LabelText("Advace_2_2")]
	Advace_2_2 = 22,

	[LabelText("Advace_2_3")]
	Advace_2_3 = 23,

	[LabelText("Advace_2_4")]
	Advace_2_4 = 24,

	[LabelText("Advace_2_5")]
	Advace_2_5 = 25,

	[LabelText("Advace_3_1")]
	Advace_3_1 = 31,

	[LabelText("Advace_3_2")]
	Advace_3_2 = 32,

	[LabelText("Advace_3_3")]
	Advace_3_3 = 33,

	[LabelText("Advace_3_4")]
	Advace_3_4 = 34,

	[LabelText("Advace_3_5")]
	Advace_3_5 = 35,

	[LabelText("Advace_4_1")]
	Advace_4_1 = 41,

	[LabelText("Advace_4_2")]
	Advace_4_2 = 42,

	[LabelText("Advace_4_3")]
	Advace_4_3 = 43,

	[LabelText("Advace_4_4")]
	Advace_4_4 = 44,

	[LabelText("Advace_4_5")]
	Advace_4_5 = 45,

	[LabelText("Advace_5_1")]
	Advace_5_1 = 51,

	[LabelText("Advace_5_2")]
	Advace_5_2 = 52,

	[LabelText("Advace_5_3")]
	Advace_5_3 = 53,

	[LabelText("Advace_5_4")]
	Advace_5_4 = 54,

	[LabelText("Advace_5_5")]
	Advace_5_5 = 55,

	[LabelText("Advace_6_1")]
	Advace_6_1 = 61,

	[LabelText("Advace_6_2")]
	Advace_6_2 = 62,

	[LabelText("Advace_6_3")]
	Advace_6_3 = 63,

	[LabelText("Advace_6_4")]
	Advace_6_4 = 64,

	[LabelText("Advace_6_5")]
	Advace_6_5 = 65,

	[LabelText("Advace_7_1")]
	Advace_7_1 = 71,

	[LabelText("Advace_7_2")]
	Advace_7_2 = 72,

	[LabelText("Advace_7_3")]
	Advace_7_3 = 73,

	[LabelText("Advace_7_4")]
	Advace_7_4 = 74,

	[LabelText("Advace_7_5")]
	Advace_7_5 = 75,

	[LabelText("Advace_8_1")]
	Advace_8_1 = 81,

	[LabelText("Advace_8_2")]
	Advace_8_2 = 82,

	[LabelText("Advace_8_3")]
	Advace_8_3 = 83,

	[LabelText("Advace_8_4")]
	Advace_8_4 = 84,

	[LabelText("Advace_8_5")]
	Advace_8_5 = 85,

	[LabelText("Advace_9_1")]
	Advace_9_1 = 91,

	[LabelText("Advace_9_2")]
	Advace_9_2 = 92,

	[LabelText("Advace_9_3")]
	Advace_9_3 = 93,

	[LabelText("Advace_9_4")]
	Advace_9_4 = 94,

	[LabelText("Advace_9_5")]
	Advace_9_5 = 95,

	/// <summary>
	/// From here the first number has two digits, but the same formula holds: 10 × 10 + 1 = 101,
	/// and the second part still occupies only the last digit.
	/// </summary>
	[LabelText("Advace_10_1")]
	Advace_10_1 = 101,

	[LabelText("Advace_10_2")]
	Advace_10_2 = 102,

	[LabelText("Advace_10_3")]
	Advace_10_3 = 103,

	[LabelText("Advace_10_4")]
	Advace_10_4 = 104,

	[LabelText("Advace_10_5")]
	Advace_10_5 = 105,

	[LabelText("Advace_11_1")]
	Advace_11_1 = 111,

	[LabelText("Advace_11_2")]
	Advace_11_2 = 112,

	[LabelText("Advace_11_3")]
	Advace_11_3 = 113,

	[LabelText("Advace_11_4")]
	Advace_11_4 = 114,

	[LabelText("Advace_11_5")]
	Advace_11_5 = 115,

	[LabelText("Advace_12_1")]
	Advace_12_1 = 121,

	[LabelText("Advace_12_2")]
	Advace_12_2 = 122,

	[LabelText("Advace_12_3")]
	Advace_12_3 = 123,

	[LabelText("Advace_12_4")]
	Advace_12_4 = 124,

	[LabelText("Advace_12_5")]
	Advace_12_5 = 125,

	[LabelText("Advace_13_1")]
	Advace_13_1 = 131,

	[LabelText("Advace_13_2")]
	Advace_13_2 = 132,

	[LabelText("Advace_13_3")]
	Advace_13_3 = 133,

	[LabelText("Advace_13_4")]
	Advace_13_4 = 134,

	[LabelText("Advace_13_5")]
	Advace_13_5 = 135,

	[LabelText("Advace_14_1")]
	Advace_14_1 = 141,

	[LabelText("Advace_14_2")]
	Advace_14_2 = 142,

	[LabelText("Advace_14_3")]
	Advace_14_3 = 143,

	[LabelText("Advace_14_4")]
	Advace_14_4 = 144,

	[LabelText("Advace_14_5")]
	Advace_14_5 = 145,

	[LabelText("Advace_15_1")]
	Advace_15_1 = 151,

	[LabelText("Advace_15_2")]
	Advace_15_2 = 152,

	[LabelText("Advace_15_3")]
	Advace_15_3 = 153,

	[LabelText("Advace_15_4")]
	Advace_15_4 = 154,

	[LabelText("Advace_15_5")]
	Advace_15_5 = 155,

	[LabelText("Advace_16_1")]
	Advace_16_1 = 161,

	[LabelText("Advace_16_2")]
	Advace_16_2 = 162,

	[LabelText("Advace_16_3")]
	Advace_16_3 = 163,

	[LabelText("Advace_16_4")]
	Advace_16_4 = 164,

	[LabelText("Advace_16_5")]
	Advace_16_5 = 165,

	[LabelText("Advace_17_1")]
	Advace_17_1 = 171,

	[LabelText("Advace_17_2")]
	Advace_17_2 = 172,

	[LabelText("Advace_17_3")]
	Advace_17_3 = 173,

	[LabelText("Advace_17_4")]
	Advace_17_4 = 174,

	[LabelText("Advace_17_5")]
	Advace_17_5 = 175,

	[LabelText("Advace_18_1")]
	Advace_18_1 = 181,

	[LabelText("Advace_18_2")]
	Advace_18_2 = 182,

	[LabelText("Advace_18_3")]
	Advace_18_3 = 183,

	[LabelText("Advace_18_4")]
	Advace_18_4 = 184,

	[LabelText("Advace_18_5")]
	Advace_18_5 = 185,

	[LabelText("Advace_19_1")]
	Advace_19_1 = 191,

	[LabelText("Advace_19_2")]
	Advace_19_2 = 192,

	[LabelText("Advace_19_3")]
	Advace_19_3 = 193,

	[LabelText("Advace_19_4")]
	Advace_19_4 = 194,

	[LabelText("Advace_19_5")]
	Advace_19_5 = 195,

	[LabelText("Advace_20_1")]
	Advace_20_1 = 201,

	[LabelText("Advace_20_2")]
	Advace_20_2 = 202,

	[LabelText("Advace_20_3")]
	Advace_20_3 = 203,

	[LabelText("Advace_20_4")]
	Advace_20_4 = 204,

	[LabelText("Advace_20_5")]
	Advace_20_5 = 205,

	[LabelText("Advace_21_1")]
	Advace_21_1 = 211,

	[LabelText("Advace_21_2")]
	Advace_21_2 = 212,

	[LabelText("Advace_21_3")]
	Advace_21_3 = 213,

	[LabelText("Advace_21_4")]
	Advace_21_4 = 214,

	[LabelText("Advace_21_5")]
	Advace_21_5 = 215,

	[LabelText("Advace_22_1")]
	Advace_22_1 = 221,

	[LabelText("Advace_22_2")]
	Advace_22_2 = 222,

	[LabelText("Advace_22_3")]
	Advace_22_3 = 223,

	[LabelText("Advace_22_4")]
	Advace_22_4 = 224,

	[LabelText("Advace_22_5")]
	Advace_22_5 = 225,

	[LabelText("Advace_23_1")]
	Advace_23_1 = 231,

	[LabelText("Advace_23_2")]
	Advace_23_2 = 232,

	[LabelText("Advace_23_3")]
	Advace_23_3 = 233,

	[LabelText("Advace_23_4")]
	Advace_23_4 = 234,

	[LabelText("Advace_23_5")]
	Advace_23_5 = 235,

	[LabelText("Advace_24_1")]
	Advace_24_1 = 241,

	[LabelText("Advace_24_2")]
	Advace_24_2 = 242,

	[LabelText("Advace_24_3")]
	Advace_24_3 = 243,

	[LabelText("Advace_24_4")]
	Advace_24_4 = 244,

	[LabelText("Advace_24_5")]
	Advace_24_5 = 245,

	[LabelText("Advace_25_1")]
	Advace_25_1 = 251,

	[LabelText("Advace_25_2")]
	Advace_25_2 = 252,

	[LabelText("Advace_25_3")]
	Advace_25_3 = 253,

	[LabelText("Advace_25_4")]
	Advace_25_4 = 254,

	[LabelText("Advace_25_5")]
	Advace_25_5 = 255,

	[LabelText("Advace_26_1")]
	Advace_26_1 = 261,

	[LabelText("Advace_26_2")]
	Advace_26_2 = 262,

	[LabelText("Advace_26_3")]
	Advace_26_3 = 263,

	[LabelText("Advace_26_4")]
	Advace_26_4 = 264,

	[LabelText("Advace_26_5")]
	Advace_26_5 = 265,

	[LabelText("Advace_27_1")]
	Advace_27_1 = 271,

	[LabelText("Advace_27_2")]
	Advace_27_2 = 272,

	[LabelText("Advace_27_3")]
	Advace_27_3 = 273,

	[LabelText("Advace_27_4")]
	Advace_27_4 = 274,

	[LabelText("Advace_27_5")]
	Advace_27_5 = 275,

	[LabelText("Advace_28_1")]
	Advace_28_1 = 281,

	[LabelText("Advace_28_2")]
	Advace_28_2 = 282,

	[LabelText("Advace_28_3")]
	Advace_28_3 = 283,

	[LabelText("Advace_28_4")]
	Advace_28_4 = 284,

	[LabelText("Advace_28_5")]
	Advace_28_5 = 285,

	[LabelText("Advace_29_1")]
	Advace_29_1 = 291,

	[LabelText("Advace_29_2")]
	Advace_29_2 = 292,

	[LabelText("Advace_29_3")]
	Advace_29_3 = 293,

	[LabelText("Advace_29_4")]
	Advace_29_4 = 294,

	[LabelText("Advace_29_5")]
	Advace_29_5 = 295,

	[LabelText("Advace_30_1")]
	Advace_30_1 = 301,

	[LabelText("Advace_30_2")]
	Advace_30_2 = 302,

	[LabelText("Advace_30_3")]
	Advace_30_3 = 303,

	[LabelText("Advace_30_4")]
	Advace_30_4 = 304,

	[LabelText("Advace_30_5")]
	Advace_30_5 = 305,

	[LabelText("Advace_31_1")]
	Advace_31_1 = 311,

	[LabelText("Advace_31_2")]
	Advace_31_2 = 312,

	[LabelText("Advace_31_3")]
	Advace_31_3 = 313,

	[LabelText("Advace_31_4")]
	Advace_31_4 = 314,

	[LabelText("Advace_31_5")]
	Advace_31_5 = 315,

	[LabelText("Advace_32_1")]
	Advace_32_1 = 321,

	[LabelText("Advace_32_2")]
	Advace_32_2 = 322,

	[LabelText("Advace_32_3")]
	Advace_32_3 = 323,

	[LabelText("Advace_32_4")]
	Advace_32_4 = 324,

	[LabelText("Advace_32_5")]
	Advace_32_5 = 325,

	[LabelText("Advace_33_1")]
	Advace_33_1 = 331,

	[LabelText("Advace_33_2")]
	Advace_33_2 = 332,

	[LabelText("Advace_33_3")]
	Advace_33_3 = 333,

	[LabelText("Advace_33_4")]
	Advace_33_4 = 334,

	[LabelText("Advace_33_5")]
	Advace_33_5 = 335,

	[LabelText("Advace_34_1")]
	Advace_34_1 = 341,

	[LabelText("Advace_34_2")]
	Advace_34_2 = 342,

	[LabelText("Advace_34_3")]
	Advace_34_3 = 343,

	[LabelText("Advace_34_4")]
	Advace_34_4 = 344,

	[LabelText("Advace_34_5")]
	Advace_34_5 = 345,

	[LabelText("Advace_35_1")]
	Advace_35_1 = 351,

	[LabelText("Advace_35_2")]
	Advace_35_2 = 352,

	[LabelText("Advace_35_3")]
	Advace_35_3 = 353,

	[LabelText("Advace_35_4")]
	Advace_35_4 = 354,

	[LabelText("Advace_35_5")]
	Advace_35_5 = 355,

	[LabelText("Advace_36_1")]
	Advace_36_1 = 361,

	[LabelText("Advace_36_2")]
	Advace_36_2 = 362,

	[LabelText("Advace_36_3")]
	Advace_36_3 = 363,

	[LabelText("Advace_36_4")]
	Advace_36_4 = 364,

	[LabelText("Advace_36_5")]
	Advace_36_5 = 365,

	[LabelText("Advace_37_1")]
	Advace_37_1 = 371,

	[LabelText("Advace_37_2")]
	Advace_37_2 = 372,

	[LabelText("Advace_37_3")]
	Advace_37_3 = 373,

	[LabelText("Advace_37_4")]
	Advace_37_4 = 374,

	[LabelText("Advace_37_5")]
	Advace_37_5 = 375,

	[LabelText("Advace_38_1")]
	Advace_38_1 = 381,

	[LabelText("Advace_38_2")]
	Advace_38_2 = 382,

	[LabelText("Advace_38_3")]
	Advace_38_3 = 383,

	[LabelText("Advace_38_4")]
	Advace_38_4 = 384,

	[LabelText("Advace_38_5")]
	Advace_38_5 = 385,

	[LabelText("Advace_39_1")]
	Advace_39_1 = 391,

	[LabelText("Advace_39_2")]
	Advace_39_2 = 392,

	[LabelText("Advace_39_3")]
	Advace_39_3 = 393,

	[LabelText("Advace_39_4")]
	Advace_39_4 = 394,

	[LabelText("Advace_39_5")]
	Advace_39_5 = 395,

	[LabelText("Advace_40_1")]
	Advace_40_1 = 401,

	[LabelText("Advace_40_2")]
	Advace_40_2 = 402,

	[LabelText("Advace_40_3")]
	Advace_40_3 = 403,

	[LabelText("Advace_40_4")]
	Advace_40_4 = 404,

	[LabelText("Advace_40_5")]
	Advace_40_5 = 405,

	[LabelText("Advace_41_1")]
	Advace_41_1 = 411,

	[LabelText("Advace_41_2")]
	Advace_41_2 = 412,

	[LabelText("Advace_41_3")]
	Advace_41_3 = 413,

	[LabelText("Advace_41_4")]
	Advace_41_4 = 414,

	[LabelText("Advace_41_5")]
	Advace_41_5 = 415,

	[LabelText("Advace_42_1")]
	Advace_42_1 = 421,

	[LabelText("Advace_42_2")]
	Advace_42_2 = 422,

	[LabelText("Advace_42_3")]
	Advace_42_3 = 423,

	[LabelText("Advace_42_4")]
	Advace_42_4 = 424,

	[LabelText("Advace_42_5")]
	Advace_42_5 = 425,

	[LabelText("Advace_43_1")]
	Advace_43_1 = 431,

	[LabelText("Advace_43_2")]
	Advace_43_2 = 432,

	[LabelText("Advace_43_3")]
	Advace_43_3 = 433,

	[LabelText("Advace_43_4")]
	Advace_43_4 = 434,

	[LabelText("Advace_43_5")]
	Advace_43_5 = 435,

	[LabelText("Advace_44_1")]
	Advace_44_1 = 441,

	[LabelText("Advace_44_2")]
	Advace_44_2 = 442,

	[LabelText("Advace_44_3")]
	Advace_44_3 = 443,

	[LabelText("Advace_44_4")]
	Advace_44_4 = 444,

	[LabelText("Advace_44_5")]
	Advace_44_5 = 445,

	[LabelText("Advace_45_1")]
	Advace_45_1 = 451,

	[LabelText("Advace_45_2")]
	Advace_45_2 = 452,

	[LabelText("Advace_45_3")]
	Advace_45_3 = 453,

	[LabelText("Advace_45_4")]
	Advace_45_4 = 454,

	[LabelText("Advace_45_5")]
	Advace_45_5 = 455,

	[LabelText("Advace_46_1")]
	Advace_46_1 = 461,

	[LabelText("Advace_46_2")]
	Advace_46_2 = 462,

	[LabelText("Advace_46_3")]
	Advace_46_3 = 463,

	[LabelText("Advace_46_4")]
	Advace_46_4 = 464,

	[LabelText("Advace_46_5")]
	Advace_46_5 = 465,

	[LabelText("Advace_47_1")]
	Advace_47_1 = 471,

	[LabelText("Advace_47_2")]
	Advace_47_2 = 472,

	[LabelText("Advace_47_3")]
	Advace_47_3 = 473,

	[LabelText("Advace_47_4")]
	Advace_47_4 = 474,

	[LabelText("Advace_47_5")]
	Advace_47_5 = 475,

	[LabelText("Advace_48_1")]
	Advace_48_1 = 481,

	[LabelText("Advace_48_2")]
	Advace_48_2 = 482,

	[LabelText("Advace_48_3")]
	Advace_48_3 = 483,

	[LabelText("Advace_48_4")]
	Advace_48_4 = 484,

	[LabelText("Advace_48_5")]
	Advace_48_5 = 485,

	[LabelText("Advace_49_1")]
	Advace_49_1 = 491,

	[LabelText("Advace_49_2")]
	Advace_49_2 = 492,

	[LabelText("Advace_49_3")]
	Advace_49_3 = 493,

	[LabelText("Advace_49_4")]
	Advace_49_4 = 494,

	[LabelText("Advace_49_5")]
	Advace_49_5 = 495,

	/// <summary>
	/// The group with first number 50 ends at 505, the largest value in this enum; 50 groups of
	/// five plus Advace_Start make 251 members.
	/// </summary>
	[LabelText("Advace_50_1")]
	Advace_50_1 = 501,

	[LabelText("Advace_50_2")]
	Advace_50_2 = 502,

	[LabelText("Advace_50_3")]
	Advace_50_3 = 503,

	[LabelText("Advace_50_4")]
	Advace_50_4 = 504,

	[LabelText("Advace_50_5")]
	Advace_50_5 = 505,

}
/// <summary>
/// Two groups share this enum, each bracketed by unlabelled sentinel members. Type values 0 to 4
/// sit strictly between typeBegin (-1) and typeEnd (5). Class values 100 to 104 sit strictly
/// between classBegin (99) and classEnd (105). A value v is in the first group exactly when
/// typeBegin &lt; v &lt; typeEnd, and in the second when classBegin &lt; v &lt; classEnd. The
/// unused span from 6 to 98 keeps the two ranges apart.
/// </summary>
public enum EBdBond
{
	/// <summary>
	/// typeBegin is -1 so that the first real type, fight, can be 0. As a result, default(EBdBond)
	/// reads as fight, not as a sentinel.
	/// </summary>
	typeBegin = -1,

	/// <summary>
	/// Members from fight through light carry LabelText captions. The sentinels carry none, so the
	/// inspector lists them by identifier alongside the real entries.
	/// </summary>
	[LabelText("战斗")]
	fight = 0,

	[LabelText("辅助")]
	support = 1,

	[LabelText("战术")]
	tactic = 2,

	[LabelText("重甲")]
	heavy = 3,

	[LabelText("轻甲")]
	light = 4,

	/// <summary>
	/// typeEnd is one past light. A type added as 5 would fall outside the strict range test unless
	/// typeEnd moved up with it.
	/// </summary>
	typeEnd = 5,

	/// <summary>
	/// classBegin is one below warrior; like typeBegin, the sentinel itself satisfies neither range
	/// test.
	/// </summary>
	classBegin = 99,

	/// <summary>
	/// Subtracting 100 turns a class value into a zero-based index: warrior gives 0 and assasin
	/// gives 4. classEnd - 100 = 5 is the number of classes, matching typeEnd = 5 as the number of
	/// types.
	/// </summary>
	[LabelText("战士")]
	warrior = 100,

	[LabelText("神官")]
	clergy = 101,

	[LabelText("游侠")]
	ranger = 102,

	[LabelText("法师")]
	magician = 103,

	[LabelText("刺客")]
	assasin = 104,

	/// <summary>
	/// classEnd = 105 is one past assasin, so the class range test covers exactly warrior through
	/// assasin.
	/// </summary>
	classEnd = 105,

}
