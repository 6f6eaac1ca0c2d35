public enum ECardTag
{
    none = 0,
    mistShadow = 1, //迷雾之影
    eagleEyes = 2,  //苍鹰之瞳
    lightArmy = 3, // 光明军团
    deathSquad = 4,// 死亡小队
    magician = 5,  //魔法师
    major = 6,
    minor = 7,
    physic = 8,
    magic = 9,
    grounded = 10,
    barrier = 11,
    assembly = 12,
    tower = 13,
    once = 14,
    strangeTeam = 15,// 奇兵小队
    trickMaster = 16,// 诡术师
    warMaster = 17,// 战术大师
    trap = 18,// 陷阱
    doveTeam = 19,// 信鸽小队
    all = 20,// 所有
    chasm = 21,
}
