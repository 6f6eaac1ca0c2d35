/*
 * Lights red notes for items, teams, skins, scenes and unlocked treasures, and keeps in the save
 * the note keys the player has seen. Startup subscribes once to player property changes and lights
 * notes for everything already owned; later gains arrive through OnPlayerPropertyChanged. Every
 * path ends in TryLight, which skips a seen key unless forced. RedNoteMgr reports state changes
 * through SetRedNoteState: false adds the key to the seen set, true removes it, and either change
 * is saved.
 */
using System;
using System.Collections.Generic;
using Builtin.Common.Framework;

/// 背包 / 宝物 / 营地场景红点：新获得的道具、拳手、皮肤、场景、已解锁宝物亮红点，
/// 玩家看过（红点被置为 false）后记入存档，不再亮起
public class BackpageRedNoteHandle : SingletonClass<BackpageRedNoteHandle>, ISingleton, IRedNoteHandle
{
    private const string SaveKey = "RedNoteBackpackSeen";

    private HashSet<string> _seen;
    private EventGroup _eventGroup;

    /// <summary>
    /// Loaded from the save on first use; after that the set lives in memory and is written back
    /// only when it changes.
    /// </summary>
    private HashSet<string> seen => _seen ??= new HashSet<string>(GameManager.Load(SaveKey, new List<string>()));

    /// 进入营地时：监听道具变化，并点亮已拥有但没看过的
    public void Startup()
    {
        // The listener is added once, so calling Startup again only relights owned entries.
        if (_eventGroup == null)
        {
            _eventGroup = new EventGroup();
            _eventGroup.AddListener<Events.PlayerPropertyChanged<Enum>>(OnPlayerPropertyChanged);
        }

        foreach (var item in SdkManager.apiPlayer.Value.items)
        {
            // Entries with no count are skipped, and only the four key types checked below get
            // notes.
            if (item.Cnt <= 0) continue;
            if (item.KeyIs<EPropId>()) Notify((EPropId)item.Key);
            else if (item.KeyIs<ETeamId>()) Notify((ETeamId)item.Key);
            else if (item.KeyIs<ETeamSkin>()) Notify((ETeamSkin)item.Key);
            else if (item.KeyIs<EScene>()) Notify((EScene)item.Key);
        }

        if (BuffManager.Instance)
        {
            foreach (var pair in BuffManager.Instance.TreasureUnlockDict)
            {
                // Treasure notes take the buff id as their parameter, and only unlocked treasures
                // light.
                if (pair.Value) TryLight(RedNoteNotify.BuffMain, (ulong)pair.Key);
            }
        }
    }

    private void OnPlayerPropertyChanged(Events.PlayerPropertyChanged<Enum> obj)
    {
        // Only increases matter; an equal or lower value lights nothing.
        if (obj.value <= obj.oldValue) return;
        switch (obj.id)
        {
            case EPropId propId:
                // 宝箱每多一个都提示；其它道具只在第一次获得时提示
                if (propId.IsChestItem() || obj.oldValue <= 0) Notify(propId, true);
                break;
            case ETeamId teamId when obj.oldValue <= 0:
                Notify(teamId, true);
                break;
            case ETeamSkin skin when obj.oldValue <= 0:
                Notify(skin, true);
                break;
            case EScene scene when obj.oldValue <= 0:
                Notify(scene, true);
                break;
        }
    }

    private void Notify(EPropId id, bool force = false)
    {
        switch (id)
        {
            case EPropId.misc_diamond:
            case EPropId.misc_token:
            case EPropId.misc_birdfood:
                return;
        }

        if (id.IsChestItem())
            TryLight(RedNoteNotify.BackpackBox, (ulong)id, force);
        else if (id.IsItem() && !id.IsAssemblyItem() && !id.IsInstallationItem() && !id.IsPlaceInItem() && !id.IsPlaceOutItem())
            TryLight(RedNoteNotify.BackpackMaterial, (ulong)id, force);
    }

    private void Notify(ETeamId id, bool force = false)
    {
        if ((int)id == -1) return; // 默认拳手
        TryLight(RedNoteNotify.BackpackTeam, (ulong)id, force);
    }

    /// <summary>
    /// Skin keys take two parameters, the skin's team id followed by the skin id.
    /// </summary>
    private void Notify(ETeamSkin id, bool force = false) =>
        TryLight(RedNoteNotify.BackpackSkin, force, (ulong)id.ToTeamId(), (ulong)id);

    private void Notify(EScene id, bool force = false) => TryLight(RedNoteNotify.SceneMain, (ulong)id, force);

    private void TryLight(RedNoteNotify notify, ulong id, bool force = false) => TryLight(notify, force, id);

    private void TryLight(RedNoteNotify notify, bool force, params ulong[] ids)
    {
        var mgr = RedNoteMgr.instance;
        var list = new List<ulong>(ids);
        var key = mgr.BuildKey(notify, list);
        // Without force, a seen key stays dark. Forced lighting ignores the seen set but leaves it
        // unchanged until RedNoteMgr reports the state again.
        if (!force && seen.Contains(key)) return;
        mgr.GetOrNewNotifyValueItem(notify, list);
        mgr.SetNotifyKeyValue(key, true);
    }

    public void SetRedNoteState(string key, bool value)
    {
        // Add returns false for a key already seen and Remove returns false for one not seen, so
        // the save is written only when the set changes.
        if (value ? seen.Remove(key) : seen.Add(key))
            GameManager.Save(SaveKey, new List<string>(seen));
    }

    /// 清除“已看过”存档，重新点亮
    public void ClearSaveRedDotData()
    {
        seen.Clear();
        GameManager.DeleteKey(SaveKey);
        // Relights only if Startup has already run, since the listener exists only after that.
        if (_eventGroup != null) Startup();
    }

    public void OnCreate(object createParam)
    {
    }

    public void OnUpdate()
    {
    }

    public void OnDestroy()
    {
        _eventGroup?.Dispose();
    }
}
