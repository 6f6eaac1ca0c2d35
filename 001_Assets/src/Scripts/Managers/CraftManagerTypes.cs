/*
 * Plain data classes for the upgrade tables that CraftManager edits. PlayerUpgradeData and
 * InstallationData share one scheme: a current level lv plus a list of UpgradeInfo, where each
 * entry holds a price, materials and permanent rewards for one level. The remaining classes extend
 * InstallationData with tuning values and defaults for each kind of installation. The name and
 * info properties build localization keys from the translation type, the id and, for info, the
 * level. When the lookup returns null they fall back to literal text.
 */
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.Events;
using Sirenix.OdinInspector;

public class PlayerUpgradeData
{
    public EPlayerUpgrade id;
    public int unlockAdvance;
    public bool bUnlock;
    
    public int lv;
    public List<UpgradeInfo> upgradeInfoEachLv = new List<UpgradeInfo>();

    /// <summary>
    /// The key is the PlayerUpgrade translation type, the id and "Name", joined by slashes.
    /// </summary>
    public string name => LocalizationManager.GetTranslation(ETranslateType.PlayerUpgrade + "/" + id + "/Name") ?? "name";
    
    /// <summary>
    /// The key ends in the current lv, so the text shown moves on to the next entry each time the
    /// upgrade levels up.
    /// </summary>
    public string info => LocalizationManager.GetTranslation(ETranslateType.PlayerUpgrade + "/" + id + "/Info/" + lv) ?? "info";
}
    
public class UpgradeInfo
{
    /// <summary>
    /// CraftManager.SetupPlayerInstallationUgMat overwrites price and matList[0], so values set for
    /// these in the inspector can be replaced.
    /// </summary>
    public int price;
    public List<FPropNum> matList = new List<FPropNum>();
    
    public List<PermanentReward> upgradeRewards = new List<PermanentReward>();
}
    
public class InstallationData
{
    public EPropId id;
    public EStage stage;
    public bool bUnlock;
    /// <summary>
    /// Starts true, and UnlockInstallation sets it true again when the installation is unlocked.
    /// </summary>
    public bool bNewInstallation = true;
    
    public int lv;
    public List<UpgradeInfo> upgradeInfoEachLv = new List<UpgradeInfo>();

    /// <summary>
    /// The key is the InstallationUpgrade translation type, the id and the current lv, joined by
    /// slashes.
    /// </summary>
    public string info => LocalizationManager.GetTranslation(ETranslateType.InstallationUpgrade + "/" + id + "/" + lv) ?? "info";
}
    
public class CoinGivingData : InstallationData
{
    public int coinNum = 5;
    public int coinNumForHurtBase = 15;
    public float baseDmgPctg = .7f;
}
    
public class TrapData : InstallationData
{
    public float baseAtk;
    public float buffVal;
    public FBuffOvrdInfo buffInfo;
}

public class NeutralBdData : InstallationData
{
    public float bdMaxHpOffset;
    public EPropId servantId = EPropId.none;
}
public class RotatableTowerData : InstallationData
{
    public int rotatePrice = 14;
    public float baseAtk = 10;
}
public class AirFanTrapData : InstallationData
{
    public int price = 14;
    public float atkRange = 1;
    public float baseAtk = 15;
}
    
public class MercenaryCampData : InstallationData
{
    public int hirePrice = 10;
    public EPropId servantId = EPropId.none;
}

public class SlotMachineData : InstallationData
{
    public int interactCount = 2;
    public int bonusPool = 14;
    public float possibility = .4f;
}
    
public class LandBuffInstallationData : InstallationData
{
    public int coinNum;
    public FBuffOvrdInfo buffInfo;
    public int affectNum;
}

public class CardGivingData : InstallationData
{
    public int maxNumOffset;
    public float rangeOffset;
    public float baseAtkOffset;
}

public class LandFillRewardData : InstallationData
{
    public int requireBdNumOffset;
    public int rewardNum = 10;
}

public class SteleData : InstallationData
{
    public int requireBdNumOffset;
    public float svMaxHpMod = 1f;
}

public class FakeHomebaseData : InstallationData
{
    public float maxHp = 100;
    public float dieExplosionBuffValue;
}

public class ReviveDoorData : InstallationData
{
    public int reviveNum = 3;
    public float cd = 60;
}

public class EnemyInteractiveData : InstallationData
{
    public int coinNum;
}

public class PiggyBankData : InstallationData
{
    public int interactCount = 1;
    public int interest;
}

public class BreakableInstallationData : InstallationData
{
    public float maxHp;
    public FPropNum rewardProps;
}

public class PlaceAtkMachineData : InstallationData
{
    public float cd;
    public float dmg;
}
