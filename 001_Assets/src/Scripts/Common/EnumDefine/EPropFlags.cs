using System;

[Flags]
public enum EPropFlags
{
    None = 0,
    BuildingTrap = 1 << 1,           //建筑机关
    NeutralEnemy = 1 << 2,           //中立小怪
    NeutralServant = 1 << 3,         //中立奴仆
    NeutralBuilding = 1 << 4,        //中立建筑
    EnemySv = 1 << 5,                //非主动出击
    OrdinaryEnemy = 1 << 6,          //普通小怪
    Boss = 1 << 7,                   //BOSS
    AssemblyItem = 1 << 8,           //机关生成的物件
    ChestItem = 1 << 9,              //宝箱怪掉落的物件
    BuildingBuff = 1 << 10,          //建筑增益
    PatchLand = 1 << 11,             //补丁用的空地（加速，反弹）
    BossSv = 1 << 12,                //boss检测出的宝箱怪
    NpcSv = 1 << 13,                 //npc检测出的宝箱怪
    Decoration = 1 << 14,            //摆设类物件
    Misc = 1 << 15,                  //杂项
    InstallationItem = 1 << 16,      //通用机关类物件
    PlaceInItem = 1 << 17,           //当前地图内部物件
    PlaceOutItem = 1 << 18,          //当前地图外部物件
    MajorBd = 1 << 19,               //大型建筑
    MinorBd = 1 << 20,               //小型建筑
}
