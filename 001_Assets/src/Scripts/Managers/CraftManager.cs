/*
 * Keeps the player upgrade and installation tables in a scene singleton, each entry being a level
 * counter plus a per-level list of UpgradeInfo. UnlockInstallation and UpgradePlayer change one
 * entry and then ask GameManager to save. RefreshPlayerUpgradeData instead rebuilds unlock state
 * and level from the SDK player items and re-grants the rewards of every owned level.
 * SetupPlayerInstallationUgMat overwrites the first material and the price of every level from
 * fixed tables, chosen by list length (3 or 6 levels) and, for player upgrades, by upgrade id.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Framework.Resource;
using I2.Loc;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using Random = UnityEngine.Random;

public class CraftManager : SerializedMonoBehaviour
{
    public static CraftManager Instance;

    public List<EPropId> UnlockedBtSvList = new();

    [HideInInspector] public UnityAction<EPlayerUpgrade> OnUpgradePlayer;

    /// <summary>
    /// Each value's lv counts how many entries of upgradeInfoEachLv have been bought, so it also
    /// serves as the index of the next level to buy.
    /// </summary>
    public Dictionary<EPlayerUpgrade, PlayerUpgradeData> PlayerUpgradeDataDict =
        new Dictionary<EPlayerUpgrade, PlayerUpgradeData>();

    /// <summary>
    /// Values may be subclasses of InstallationData such as CoinGivingData; SerializedMonoBehaviour
    /// lets Odin serialize the dictionary and those derived values.
    /// </summary>
    public Dictionary<EPropId, InstallationData> InstallationDatasDict = new();

    private void Awake()
    {
        // The last manager to wake becomes Instance, and any older one has its whole GameObject
        // destroyed.
        if (Instance)
        {
            Destroy(Instance.gameObject);
        }

        Instance = this;
    }

    /// <summary>
    /// Unknown ids and already unlocked ids return early, so the new-installation flag and the save
    /// only happen on the first unlock.
    /// </summary>
    public void UnlockInstallation(EPropId id)
    {
        if (!InstallationDatasDict.ContainsKey(id))
        {
            return;
        }
        
        if (InstallationDatasDict[id].bUnlock) return;
        
        InstallationDatasDict[id].bUnlock = true;
        InstallationDatasDict[id].bNewInstallation = true;
        GameManager.Instance.SaveInstallationDict();
    }

    /// <summary>
    /// Rewrites matList[0] and price of each level in place, so every level must already hold at
    /// least one material entry. Entries whose level count is neither 3 nor 6 are left as they are
    /// and only their key is logged.
    /// </summary>
    public void SetupPlayerInstallationUgMat()
    {
        foreach (var kv in InstallationDatasDict)
        {
            if (kv.Value.upgradeInfoEachLv.Count == 3)
            {
                for (int i = 0; i < kv.Value.upgradeInfoEachLv.Count; i++)
                {
                    UpgradeInfo info = kv.Value.upgradeInfoEachLv[i];

                    // With 3 levels, i = 0 and 1 take essence and i = 2 takes crystal: level 0
                    // costs 4 essence and price 40, level 2 costs 15 crystal and price 300.
                    info.matList[0].id = i < 2 ? EPropId.installationEssence : EPropId.installationCrystal;
                    info.matList[0].num = i switch
                    {
                        0 => 4,
                        1 => 10,
                        _ => 15
                    };

                    info.price = i switch
                    {
                        0 => 40,
                        1 => 100,
                        _ => 300
                    };

                }
            }
            else if (kv.Value.upgradeInfoEachLv.Count == 6)
            {
                for (int i = 0; i < kv.Value.upgradeInfoEachLv.Count; i++)
                {
                    UpgradeInfo info = kv.Value.upgradeInfoEachLv[i];

                    // With 6 levels the first four (i 0 to 3) take essence and the last two take
                    // crystal. The material count drops from 7 to 5 at i = 4 because that is where
                    // the material switches to crystal.
                    info.matList[0].id = i < 4 ? EPropId.installationEssence : EPropId.installationCrystal;
                    info.matList[0].num = i switch
                    {
                        0 => 1,
                        1 => 3,
                        2 => 4,
                        3 => 7,
                        4 => 5,
                        _ => 10,
                    };

                    info.price = i switch
                    {
                        0 => 10,
                        1 => 30,
                        2 => 40,
                        3 => 70,
                        4 => 90,
                        _ => 220
                    };

                }
            }
            else
            {
                Debug.Log(kv.Key);
            }
        }
        
        // Within each level the special ids are tested first, and every special branch ends with
        // continue. The default table at the end therefore applies only to ids that none of them
        // matched.
        foreach (var kv in PlayerUpgradeDataDict)
        {
            if (kv.Value.upgradeInfoEachLv.Count == 3)
            {
                // 对每个升级项的第 i 个等级进行材料设置
                for (int i = 0; i < kv.Value.upgradeInfoEachLv.Count; i++)
                {
                    UpgradeInfo info = kv.Value.upgradeInfoEachLv[i];
                    
                    // enemyRewardSelectStat and curseWaveOffset below use the same values: 8/18/36
                    // materials and prices 60/180/500.
                    if (kv.Key == EPlayerUpgrade.enemyRewardSelectStat)
                    {
                        info.matList[0].id = i < 2 ? EPropId.cardEssence : EPropId.cardCrystal;
                        info.matList[0].num = i switch
                        {
                            0 => 8,
                            1 => 18,
                            _ => 36
                        };

                        info.price = i switch
                        {
                            0 => 60,
                            1 => 180,
                            _ => 500
                        };

                        continue;
                    }
                    
                    // installationPssbltyOffset is the costliest 3-level entry, ending at 80
                    // crystal and price 1250.
                    if (kv.Key == EPlayerUpgrade.installationPssbltyOffset)
                    {
                        info.matList[0].id = i < 2 ? EPropId.cardEssence : EPropId.cardCrystal;
                        info.matList[0].num = i switch
                        {
                            0 => 20,
                            1 => 60,
                            _ => 80
                        };

                        info.price = i switch
                        {
                            0 => 150,
                            1 => 450,
                            _ => 1250
                        };

                        continue;
                    }
                    
                    if (kv.Key == EPlayerUpgrade.curseWaveOffset)
                    {
                        info.matList[0].id = i < 2 ? EPropId.cardEssence : EPropId.cardCrystal;
                        info.matList[0].num = i switch
                        {
                            0 => 8,
                            1 => 18,
                            _ => 36
                        };

                        info.price = i switch
                        {
                            0 => 60,
                            1 => 180,
                            _ => 500
                        };
                        
                        continue;
                    }
                    
                    info.matList[0].id = i < 2 ? EPropId.cardEssence : EPropId.cardCrystal;
                    info.matList[0].num = i switch
                    {
                        0 => 15,
                        1 => 45,
                        _ => 60
                    };

                    info.price = i switch
                    {
                        0 => 120,
                        1 => 360,
                        _ => 1000
                    };

                }
            }
            else if (kv.Value.upgradeInfoEachLv.Count == 6)
            {
                for (int i = 0; i < kv.Value.upgradeInfoEachLv.Count; i++)
                {
                    UpgradeInfo info = kv.Value.upgradeInfoEachLv[i];

                    // removeBdReturnCoinPctg and homebaseHeart share one 6-level table, ending at
                    // 20 crystal and price 340.
                    if (kv.Key == EPlayerUpgrade.removeBdReturnCoinPctg ||
                        kv.Key == EPlayerUpgrade.homebaseHeart)
                    {
                        info.matList[0].id = i < 4 ? EPropId.cardEssence : EPropId.cardCrystal;
                        info.matList[0].num = i switch
                        {
                            0 => 2,
                            1 => 5,
                            2 => 8,
                            3 => 15,
                            4 => 10,
                            _ => 20
                        };

                        info.price = i switch
                        {
                            0 => 20,
                            1 => 40,
                            2 => 60,
                            3 => 120,
                            4 => 160,
                            _ => 340
                        };

                        continue;
                    }
                    
                    if (kv.Key == EPlayerUpgrade.homebaseRevive)
                    {
                        info.matList[0].id = i < 4 ? EPropId.cardEssence : EPropId.cardCrystal;
                        info.matList[0].num = i switch
                        {
                            0 => 6,
                            1 => 14,
                            2 => 20,
                            3 => 40,
                            4 => 25,
                            _ => 55
                        };

                        info.price = i switch
                        {
                            0 => 50,
                            1 => 100,
                            2 => 150,
                            3 => 300,
                            4 => 400,
                            _ => 850
                        };

                        continue;
                    }
                    
                    if (kv.Key == EPlayerUpgrade.shopRefresh)
                    {
                        info.matList[0].id = i < 4 ? EPropId.cardEssence : EPropId.cardCrystal;
                        info.matList[0].num = i switch
                        {
                            0 => 8,
                            1 => 18,
                            2 => 28,
                            3 => 52,
                            4 => 32,
                            _ => 72
                        };

                        info.price = i switch
                        {
                            0 => 65,
                            1 => 130,
                            2 => 200,
                            3 => 390,
                            4 => 520,
                            _ => 1100
                        };

                        continue;
                    }
                    
                    // Default 6-level table: for example, i = 3 costs 30 essence and 240, and i =
                    // 5 costs 40 crystal and 680.
                    info.matList[0].id = i < 4 ? EPropId.cardEssence : EPropId.cardCrystal;
                    info.matList[0].num = i switch
                    {
                        0 => 5,
                        1 => 10,
                        2 => 15,
                        3 => 30,
                        4 => 20,
                        _ => 40
                    };

                    info.price = i switch
                    {
                        0 => 40,
                        1 => 80,
                        2 => 120,
                        3 => 240,
                        4 => 320,
                        _ => 680
                    };
                   
                }
            }
            else
            {
                Debug.Log(kv.Key);
            }
        }
    }
    
    /// <summary>
    /// Applies the rewards of the level being bought, indexed by lv before the increment. From lv
    /// 0, this grants upgradeInfoEachLv[0].upgradeRewards and leaves lv at 1. lv must be below the
    /// level count before the call.
    /// </summary>
    public void UpgradePlayer(EPlayerUpgrade id)
    {
        // A key that is not in the dictionary throws from the indexer; the null check only catches
        // a key stored with a null value.
        PlayerUpgradeData data = Instance.PlayerUpgradeDataDict[id];

        if (data == null)
        {
            return;
        }

        int index = data.lv;

        data.lv++;

        foreach (var reward in data.upgradeInfoEachLv[index].upgradeRewards)
        {
            reward.GetReward();
        }

        GameManager.Instance.SavePlayerUpgrade();
    }

    /// <summary>
    /// Logs one line per entry, as the key, "// " and its level count. Player upgrades come first,
    /// then a blank line, then installations.
    /// </summary>
    public void Print()
    {
        StringBuilder sb = new StringBuilder();

        foreach (var kv in PlayerUpgradeDataDict)
        {
            EPlayerUpgrade key = kv.Key;
            PlayerUpgradeData val = kv.Value;
            sb.Append(key + "// " + val.upgradeInfoEachLv.Count + "\n");
        }

        sb.AppendLine();
        
        foreach (var kv in InstallationDatasDict)
        {
            EPropId key = kv.Key;
            InstallationData val = kv.Value;
            sb.Append(key + "// " + val.upgradeInfoEachLv.Count + "\n");
        }

        Debug.Log(sb.ToString());
    }

    /// <summary>
    /// Takes unlock state and level from the SDK item of each upgrade: it counts as unlocked when
    /// the item count is above 0, and lv becomes the item level.
    /// </summary>
    public void RefreshPlayerUpgradeData()
    {
        foreach (var kv in Instance.PlayerUpgradeDataDict)
        {
            EPlayerUpgrade id = kv.Key;
            PlayerUpgradeData data = kv.Value;

            ServerItem si = SdkManager.Player.GetItem(id);
            data.bUnlock = si.Cnt > 0;
            data.lv = si.Level;

            // Replays the rewards of every owned level, indexes 0 to lv - 1. A server level of 2
            // grants the rewards of entries 0 and 1, matching what two UpgradePlayer calls would
            // have applied.
            for (int i = 0; i < data.lv; i++)
            {
                foreach (var reward in data.upgradeInfoEachLv[i].upgradeRewards)
                {
                    reward.GetReward();
                }
            }
        }
    }
}
