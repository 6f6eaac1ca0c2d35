/*
 * Reacts to changes in enum-keyed player data by refreshing local game state: camp buildings, team
 * cards, upgrades, scenes, team info and endless progress. When a player sync finishes, it saves
 * only the categories whose handlers reported a real change. Each PlayerPropertyChanged event goes
 * to a typed overload chosen by the runtime type of its id. That overload updates the managers and
 * raises the matching flag in _needSaves. OnSyncPlayerDone later reads those flags, runs one save
 * step per raised flag and clears them all. _maxLv and _syncBirdfood carry values from the change
 * handlers to the save steps, so the change events must arrive before the SyncPlayerDone meant to
 * store them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Builtin.Common.Framework;
using Language = Framework.Language;

/// <summary>
/// 游戏内用到的所有枚举类型 PlayerObject 数据监听模块
/// </summary>
public class EnumHandle : PlayerEventHandle.EventGroupContainer<Enum>
{
    /// <summary>
    /// 无尽模式最大进度
    /// </summary>
    private int _maxLv;

    /// <summary>
    /// 同步鸟食成就计数
    /// </summary>
    private bool _syncBirdfood;

    /// <summary>
    /// PlayerObject 的属性改变
    /// </summary>
    protected override void OnPlayerPropertyChanged(Events.PlayerPropertyChanged<Enum> obj)
    {
        // The base call comes before the early return below, so it runs for every event.
        base.OnPlayerPropertyChanged(obj);

        // shouldSync can only be true when isEnteredFromTitle is false, so the check below reduces
        // to one rule: when entered from the title, events are dropped until both the player data
        // and the key-value save have been fetched.
        var shouldSync = G.isEnteredFromOther && !G.isEnteredFromTitle;

        if (G.isEnteredFromTitle && !shouldSync)
        {
            if (!SdkManager.Player.isFetched || !SdkManager.KVSave.isFetched)
            {
                return;
            }
        }

        // Pattern matching on the boxed enum picks the overload; an id of any other enum type
        // matches no case and is ignored.
        switch (obj.id)
        {
            case EAchievement eAchievement:
                OnPlayerPropertyChanged(eAchievement, obj.value, obj.oldValue);
                break;
            case EInfinityAdvanceLv eInfinityAdvanceLv:
                OnPlayerPropertyChanged(eInfinityAdvanceLv, obj.value, obj.oldValue);
                break;
            case EPlayerUpgrade ePlayerUpgrade:
                OnPlayerPropertyChanged(ePlayerUpgrade, obj.value, obj.oldValue);
                break;
            case EPropId ePropId:
                OnPlayerPropertyChanged(ePropId, obj.value, obj.oldValue);
                break;
            case EScene eScene:
                OnPlayerPropertyChanged(eScene, obj.value, obj.oldValue);
                break;
            case ETeamId eTeamId:
                OnPlayerPropertyChanged(eTeamId, obj.value, obj.oldValue);
                break;
            case ETeamSkin eTeamSkin:
                OnPlayerPropertyChanged(eTeamSkin, obj.value, obj.oldValue);
                break;
        }
    }

    protected override void OnSyncPlayerDone(Events.SyncPlayerDone obj)
    {
        // If no flag is set, no save step runs and the flags stay as they are.
        if (!_needSaves.ContainsValue(true)) return;

        // Indexing by string throws KeyNotFoundException if a key is missing, so every key used
        // here must appear in the _needSaves initializer. The steps run in a fixed order: endless
        // progress, upgrades, props, scenes, team id, then team skin.
        if (_needSaves["EInfinityAdvanceLv"])
        {
            OnSyncPlayerDoneEInfinityAdvanceLv();
        }
        if (_needSaves["EPlayerUpgrade"])
        {
            OnSyncPlayerDoneEPlayerUpgrade();
        }
        if (_needSaves["EPropId"])
        {
            OnSyncPlayerDoneEPropId();
        }
        if (_needSaves["EScene"])
        {
            OnSyncPlayerDoneEScene();
        }
        if (_needSaves["ETeamId"])
        {
            OnSyncPlayerDoneETeamId();
        }
        if (_needSaves["ETeamSkin"])
        {
            OnSyncPlayerDoneETeamSkin();
        }

        // Every flag is cleared only after the save steps have run, including EAchievement, which
        // no save step reads.
        _needSaves["EAchievement"] = false;
        _needSaves["EInfinityAdvanceLv"] = false;
        _needSaves["EPlayerUpgrade"] = false;
        _needSaves["EPropId"] = false;
        _needSaves["EScene"] = false;
        _needSaves["ETeamId"] = false;
        _needSaves["ETeamSkin"] = false;
    }

    /// <summary>
    /// Treats a drop from 1 to 0 as the player claiming this achievement's reward: it raises
    /// AchievementRewardClaimed and reports the claim to analytics. Any other transition does
    /// nothing.
    /// </summary>
    private void OnPlayerPropertyChanged(EAchievement id, int value, int oldValue)
    {
        if (value == 0 && oldValue == 1)
        {
            Events.AchievementRewardClaimed.Send();

            var configs = ServerDataTable.GetConfigs("Achievement");
            var count = configs.Count;
            // Share of achievement configs already claimed; for example, 3 claimed out of 12 gives
            // 0.25.
            var rate = (float)configs.Sum(t => t.IsClaimed() ? 1 : 0) / count;

            var enumValue = id;
            // The first config whose trigger enum equals this achievement supplies the rewards; if
            // none matches, rewards is null and nothing is tracked.
            var rewards = ServerDataTable.GetConfigs("Achievement").FirstOrDefault(t => t.trigger.e.Equals(enumValue))
                ?.rewards;
            if (rewards is not null)
            {
                // Rewards are keyed by their enum cast to EPropId, with their count as the value;
                // ToDictionary throws if two rewards share an id.
                AnalyzeManager.AchievementTrack(id.ToString(), rate, rewards.ToDictionary(t => (EPropId)t.e, t => t.cnt));
            }
        }
    }

    /// <summary>
    /// [EInfinityAdvanceLv] 属性改变
    /// </summary>
    /// <param name="id">[EInfinityAdvanceLv]</param>
    /// <param name="value">新值</param>
    /// <param name="oldValue">旧值</param>
    private void OnPlayerPropertyChanged(EInfinityAdvanceLv id, int value, int oldValue)
    {
        // The id and both values are ignored and the level is rescanned from Lv11 down to 0, where
        // the first level the player has wins. For example, with Lv3 and Lv7 present, _maxLv
        // becomes the integer value of Lv7. If no level exists, neither _maxLv nor the flag
        // changes.
        for (var i = EInfinityAdvanceLv.Lv11; i >= 0; i--)
        {
            if (SdkManager.Player.Exist(i))
            {
                _maxLv = (int)i;
                _needSaves["EInfinityAdvanceLv"] = true;
                break;
            }
        }
    }

    /// <summary>
    /// [EPlayerUpgrade] 属性改变
    /// </summary>
    /// <param name="id">[EPlayerUpgrade]</param>
    /// <param name="value">新值</param>
    /// <param name="oldValue">旧值</param>
    private void OnPlayerPropertyChanged(EPlayerUpgrade id, int value, int oldValue)
    {
        // Without a CraftManager instance the event is ignored and no save is flagged.
        if (!CraftManager.Instance)
        {
            return;
        }

        // Every upgrade entry is refreshed from the server, not only the one named in the event.
        foreach (var (eId, upgradeData) in CraftManager.Instance.PlayerUpgradeDataDict)
        {
            var oldVal = upgradeData.bUnlock;
            var server = SdkManager.Player.GetItem(eId);

            // An upgrade counts as unlocked when its count is above zero; the level is copied even
            // when the unlock state stays the same.
            upgradeData.bUnlock = server.Cnt > 0;
            upgradeData.lv = server.Level;

            var enumConfig = EnumDataTable.GetEnumConfig(eId);
            // The unlock message appears only on a change from locked to unlocked, and only for
            // upgrades whose enum config has initial equal to 0; a missing config also suppresses
            // it.
            if (!oldVal && upgradeData.bUnlock && enumConfig is not null && enumConfig.initial == 0)
            {
                UIManager.Instance.ShowInfo(Language.Lang.T("UI/Info/UnlockPlayerUg"));
            }

            // Only a change in unlock state marks upgrades for saving; a level change alone does
            // not.
            if (oldVal != upgradeData.bUnlock)
            {
                _needSaves["EPlayerUpgrade"] = true;
            }
        }
    }

    /// <summary>
    /// [EPropId] 属性改变
    /// </summary>
    /// <param name="id">[EPropId]</param>
    /// <param name="value">新值</param>
    /// <param name="oldValue">旧值</param>
    private void OnPlayerPropertyChanged(EPropId id, int value, int oldValue)
    {
        // All three helpers run for every prop; each checks on its own whether the id concerns it
        // and may raise the EPropId flag.
        UnlockConstruction(id, value); //解锁营地建造物
        UnlockTeamCard(id, value);     //解锁队伍卡片
        UpdateAchievement(id, value);  //更新成就
    }

    /// <summary>
    /// [EScene] 属性改变
    /// </summary>
    /// <param name="id">[EScene]</param>
    /// <param name="value">新值</param>
    /// <param name="oldValue">旧值</param>
    private void OnPlayerPropertyChanged(EScene id, int value, int oldValue)
    {
        if (DecorationManager.Instance == null)
        {
            return;
        }

        // As with upgrades, every camp scene is recomputed from whether the player owns it, and
        // only a change in unlock state raises the flag.
        foreach (var scene in DecorationManager.Instance.CampSceneList)
        {
            var oldVal = scene.bUnlocked;
            scene.bUnlocked = SdkManager.Player.Exist(scene.scene);
            if (oldVal != scene.bUnlocked)
            {
                _needSaves["EScene"] = true;
            }
        }
    }

    /// <summary>
    /// [ETeamId] 属性改变
    /// </summary>
    /// <param name="id">[ETeamId]</param>
    /// <param name="value">新值</param>
    /// <param name="oldValue">旧值</param>
    private void OnPlayerPropertyChanged(ETeamId id, int value, int oldValue)
    {
        if (TeamManager.Instance == null)
        {
            return;
        }

        // The boolean returned by RefreshTeamInfo decides whether team info is saved; the skin
        // handler below does the same under its own flag.
        if (TeamManager.Instance.RefreshTeamInfo())
        {
            _needSaves["ETeamId"] = true;
        }
    }

    /// <summary>
    /// [ETeamSkin] 属性改变
    /// </summary>
    /// <param name="id">[ETeamSkin]</param>
    /// <param name="value">新值</param>
    /// <param name="oldValue">旧值</param>
    private void OnPlayerPropertyChanged(ETeamSkin id, int value, int oldValue)
    {
        if (TeamManager.Instance == null)
        {
            return;
        }

        if (TeamManager.Instance.RefreshTeamInfo())
        {
            _needSaves["ETeamSkin"] = true;
        }
    }

    /// <summary>
    /// [EInfinityAdvanceLv] 保存后被调用
    /// </summary>
    private void OnSyncPlayerDoneEInfinityAdvanceLv()
    {
        // Stores the highest level found by the most recent endless-progress change.
        AdvanceManager.maxInfinityAdvanceLv.Value = _maxLv;
    }

    /// <summary>
    /// [EPlayerUpgrade] 保存后被调用
    /// </summary>
    private void OnSyncPlayerDoneEPlayerUpgrade()
    {
        GameManager.StaticSavePlayerUpgrade();
    }

    /// <summary>
    /// [EPropId] 保存后被调用
    /// </summary>
    private void OnSyncPlayerDoneEPropId()
    {
        GameManager.StaticSaveCampBd();
        // Both calls use null-conditional access, so each is skipped when the game manager, its
        // camp scene manager or the land manager is absent, while the building list is still
        // saved.
        GameManager.Instance?.SceneManager_CMP?.UpdateCampLand();
        LandManager.Instance?.NextFrameRunScanAsterGraphForCamp();
        
        // UpdateAchievement sets this flag when bird food changes; clearing it here copies the
        // counter once per change.
        if (_syncBirdfood)
        {
            var server = SdkManager.Player.GetItem(EPropId.misc_birdfood);
            // The achievement counter takes the server's Del value for bird food.
            AchieveManager.reductionBirdfood.Value = server.Del;
            _syncBirdfood = false;
        }
    }

    /// <summary>
    /// [EScene] 保存后被调用
    /// </summary>
    private void OnSyncPlayerDoneEScene()
    {
        GameManager.StaticSaveCampSceneList();
    }

    /// <summary>
    /// [ETeamId] 保存后被调用
    /// </summary>
    private void OnSyncPlayerDoneETeamId()
    {
        GameManager.StaticSaveTeamInfo();
    }

    /// <summary>
    /// [ETeamSkin] 保存后被调用
    /// </summary>
    private void OnSyncPlayerDoneETeamSkin()
    {
        GameManager.StaticSaveTeamInfo();
    }

    /// <summary>
    /// One flag per enum category, keyed by the enum type name; the change handlers set the flags,
    /// and OnSyncPlayerDone reads and resets them.
    /// </summary>
    private readonly Dictionary<string, bool> _needSaves = new()
    {
        { "EAchievement", false },
        { "EInfinityAdvanceLv", false },
        { "EPlayerUpgrade", false },
        { "EPropId", false },
        { "EScene", false },
        { "ETeamId", false },
        { "ETeamSkin", false },
    };

    #region 解锁功能

    /// <summary>
    /// 解锁营地建造物
    /// </summary>
    private void UnlockConstruction(EPropId id, int value)
    {
        // Only construction props are handled here; once listed, a building is never removed, even
        // if its value later drops to 0.
        if (PropManager.IsConstruction(id))
        {
            if (SceneManagerCamp.CampBuildingList.Contains(id))
            {
                return;
            }

            // A count of zero or less does not unlock the building.
            if (value <= 0)
            {
                return;
            }

            _needSaves["EPropId"] = true;
            SceneManagerCamp.CampBuildingList.AddNew(id);
        }
    }

    /// <summary>
    /// 解锁队伍卡片
    /// </summary>
    private void UnlockTeamCard(EPropId card, int value)
    {
        // Props with no team mapping are ignored, as are cases with no TeamManager or a team
        // missing from TeamInfoDict.
        var teamIdNullable = PropManager.GetTeamByCard(card);
        if (teamIdNullable == null || TeamManager.Instance == null)
        {
            return;
        }

        var teamId = teamIdNullable.Value;
        if (!TeamManager.Instance.TeamInfoDict.ContainsKey(teamId))
        {
            return;
        }

        // A positive count adds the card once, taking its level from the server. A count of 0 or
        // less removes the card and flags a save only if something was actually removed.
        if (value > 0)
        {
            if (TeamManager.Instance.TeamInfoDict[teamId].cardLvDict.ContainsKey(card))
            {
                return;
            }

            var serverItem = SdkManager.Player.GetItem(card);

            TeamManager.Instance.TeamInfoDict[teamId].cardLvDict
                .AddOrEdit(card, new IntNotifier($"{teamId}.{card}", serverItem.Level));
            _needSaves["EPropId"] = true;
        }
        else
        {
            if (TeamManager.Instance.TeamInfoDict[teamId].cardLvDict.TryRemove(card))
            {
                _needSaves["EPropId"] = true;
            }
        }
    }

    #region 成就

    /// <summary>
    /// 更新成就
    /// </summary>
    /// <param name="id"></param>
    /// <param name="value"></param>
    private void UpdateAchievement(EPropId id, int value)
    {
        // Bird food only marks props for saving; the achievement counter update waits for
        // OnSyncPlayerDoneEPropId.
        if (id == EPropId.misc_birdfood)
        {
            _needSaves["EPropId"] = true;
            _syncBirdfood = true;
        }
    }

    #endregion

    #endregion
}
