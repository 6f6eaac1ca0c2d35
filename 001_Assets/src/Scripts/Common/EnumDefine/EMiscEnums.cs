using System;
using Sirenix.OdinInspector;

public enum ESimPassedReward
{
    [LabelText("Lv.0")]
    Lv0 = 0,
}

// What the player may do after a mission: go back to camp, choose the next mission, or both.
[Flags]
public enum NextMissionMode
{
    BackToCamp = 1,
    ChooseNext = 2,
    Both = BackToCamp | ChooseNext,
}

// Pause callers of SceneManagerPathway's wave tutorials.
public enum EPauseLevel
{
    firstWave,
    secondWave,
    thirdWave,
}

public enum FogOfWarType
{
    Fog,
    SoftEdge,
}

public enum EPackageName
{
    DefaultPackage,
}

// Which fields of two server items must agree (IServerItem.EqualItem) and how they are compared.
[Flags]
public enum EqualMode
{
    Key = 1 << 0,
    Cnt = 1 << 1,
    Level = 1 << 2,
    Claimed = 1 << 3,
    Add = 1 << 4,
    Del = 1 << 5,
    Version = 1 << 6,
    NextTime = 1 << 7,
    NoEqual = 1 << 8,
    GreaterEqual = 1 << 9,
    LessEqual = 1 << 10,
    Exist = 1 << 11,
    TidKey = 1 << 12 | Key,
}
