/*
 * Binds rows of the enum configuration table to client enum values and keeps the player's
 * server-side counts for them. Refresh takes the table from Tables.instance, tags each row whose
 * (tid, key) matches a value of an enum listed in ClientExtension.typeTids, and drops untagged
 * rows from the list. enumItems then builds one ServerItem per tagged row, keyed by its enum.
 * SyncFromPlayer copies server counts into those items through per-enum IntProperty objects. Any
 * later change to such a property is written back to the item and, outside a sync, sent through
 * SdkManager. Refresh must run before the static lookups, since they read instance.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using Sirenix.Serialization;
using UniRx;
using Cfg;
using Cfg.Enum;

public class EnumDataTable
{
    /// <summary>
    /// Set only while SyncFromPlayer is copying server values, so the count-change callback skips
    /// sending those values back to the server.
    /// </summary>
    private static bool _syncing;
    private static Dictionary<System.Enum, IntProperty> _cntProperties;
    private static Dictionary<string, Type> _enumTypes;
    private static Dictionary<System.Enum, ServerItem> _enumItems;
    private readonly System.Collections.Generic.List<Cfg.EnumBean> _dataList;
    private Dictionary<(int, int), Cfg.EnumBean> _dataMapUnion;
    public static EnumDataTable instance;

    /// <summary>
    /// Returns null while no player exists; otherwise the dictionary indexer throws for an enum
    /// that has no tagged row.
    /// </summary>
    public static ServerItem GetServerItem(System.Enum key)
    {
        if (SdkManager.apiPlayer == null)
        {
            return null;
        }

        return enumItems[key];
    }

    public static void SyncFromPlayer(ApiPlayerData player)
    {
        // Raised before any count is assigned, so the change callbacks update local state and fire
        // events without sending each value back.
        _syncing = true;
        // Runs first so the enum tags and item caches match the current table before any counts
        // are applied.
        Refresh();
        foreach (var item in player.items)
        {
            // Each item is handled on its own, so a failed lookup or sync is logged and the loop
            // goes on with the next item.
            try
            {
                var serverItem = enumItems[item];
                enumItems[item].Sync(item);
                // Assigning through the count property, not only the item, keeps subscribers in
                // step; the property is created here on first use if it is missing.
                GetCntProperty(serverItem.e).Value = item.Cnt;
            }
            catch (Exception e)
            {
                Builtin.Log.Debugger.Error(e);
            }
        }

        _syncing = false;
        Events.SyncPlayerDone.Send();
    }

    /// <summary>
    /// Lazily created and sized to the current number of enum items; only Logout empties it.
    /// </summary>
    private static Dictionary<System.Enum, IntProperty> cntProperties =>
        _cntProperties ??= new Dictionary<System.Enum, IntProperty>(enumItems.Count);

    /// <summary>
    /// Returns the cached property for the enum, or creates one seeded with the item's current Cnt;
    /// with nothing cached and no player, it returns null. The subscription writes each new value
    /// into the item, sends a clone tagged with the property's reason when the value changed
    /// outside a sync, and always raises the change event.
    /// </summary>
    public static IntProperty GetCntProperty(System.Enum key)
    {
        if (cntProperties.TryGetValue(key, out var rp))
        {
            return rp;
        }

        if (SdkManager.apiPlayer == null)
        {
            return null;
        }

        rp = new IntProperty(enumItems[key].Cnt);
        cntProperties[key] = rp;
        rp.Subscribe(newCnt =>
        {
            var oldValue = rp.oldValue;
            var serverItem = enumItems[key];
            serverItem.Cnt = newCnt;
            enumItems[key] = serverItem;
            // An unchanged value, such as assigning 5 when the count is already 5, skips the
            // server call but still raises the event below.
            if (!_syncing && oldValue != newCnt)
            {
                var reason = cntProperties[key].reason;
                var item = enumItems[key].Clone();
                item.extra = reason;
                SdkManager.PropertyOperateItem(item);
            }

            PropertyChangeEvent(key, newCnt, oldValue);
        });
        return rp;
    }

    /// <summary>
    /// Called with a System.Enum key, so T is inferred as System.Enum and listeners must subscribe
    /// to PlayerPropertyChanged&lt;System.Enum&gt;, not to the concrete enum type.
    /// </summary>
    private static void PropertyChangeEvent<T>(T key, int newValue, int oldValue) where T : System.Enum
    {
        Events.PlayerPropertyChanged<T>.Send(key, newValue, oldValue);
    }

    public static void Logout()
    {
        // After this clear, the next GetCntProperty call builds fresh properties from the
        // refreshed items.
        cntProperties.Clear();
        Refresh();
    }

    /// <summary>
    /// Scans the Assembly-CSharp assembly for top-level enums whose names start with E, keyed by
    /// name; rebuilt whenever the cache is null or empty.
    /// </summary>
    public static Dictionary<string, Type> enumTypes =>
        _enumTypes != null && _enumTypes.Count > 0
            ? _enumTypes
            : _enumTypes = AppDomain.CurrentDomain.GetAssemblies().Where(t => t.GetName().Name == "Assembly-CSharp")
                .SelectMany(a => a.GetTypes().Where(t => t.IsEnum && t.Name.StartsWith("E") && !t.IsNested))
                .ToDictionary(t => t.Name, t => t);

    public static Dictionary<System.Enum, ServerItem> enumItems
    {
        get
        {
            var instance = EnumDataTable.instance;
            // An empty dictionary counts as unbuilt, so the rebuild repeats until at least one
            // tagged row exists.
            if (_enumItems != null && _enumItems.Count > 0)
            {
                return _enumItems;
            }

            _enumItems = new Dictionary<System.Enum, ServerItem>();
            foreach (var data in instance.DataList)
            {
                if (data.e != null)
                {
                    // When two rows carry the same enum, the first is kept and the later one is
                    // only logged.
                    if (_enumItems.ContainsKey(data.e))
                    {
                        Builtin.Log.Debugger.Warning(data.e);
                    }
                    else
                    {
                        _enumItems.Add(data.e, new ServerItem
                        {
                            Tid = data.tid,
                            Key = data.key,
                            Version = data.version,
                            e = data.e
                        });
                    }
                }
            }

            return _enumItems;
        }
    }

    private static ItemEnumMap _itemEnums = new();

    /// <summary>
    /// Reverse map from item to enum, compared by ServerMapCompare; a null cache, as left by
    /// RefreshExt, fails the pattern and triggers a rebuild.
    /// </summary>
    public static ItemEnumMap itemEnums
    {
        get
        {
            if (_itemEnums is { Count: > 0 })
            {
                return _itemEnums;
            }

            _itemEnums = new();
            foreach (var data in instance.DataList)
            {
                _itemEnums.Add(new ServerItem
                {
                    Tid = data.tid,
                    Key = data.key,
                    Version = data.version,
                    e = data.e
                }, data.e);
            }

            return _itemEnums;
        }
    }


    public static Cfg.EnumBean GetEnumConfig(System.Enum e)
    {
        var serverItem = enumItems[e];
        return instance.Get(serverItem.Tid, serverItem.Key);
    }

    /// <summary>
    /// Drops the three lazy caches so they rebuild from the current table on next access; the count
    /// properties are left alone.
    /// </summary>
    public static void RefreshExt()
    {
        _enumTypes = null;
        _enumItems = null;
        _itemEnums = null;
    }

    /// <summary>
    /// Reads a size-prefixed list of rows, then indexes them by (tid, key); a repeated pair makes
    /// Dictionary.Add throw.
    /// </summary>
    public EnumDataTable(Luban.ByteBuf _buf)
    {
        _dataList = new System.Collections.Generic.List<Cfg.EnumBean>();
        for (var n = _buf.ReadSize(); n > 0; --n)
        {
            Cfg.EnumBean _v;
            _v = Cfg.EnumBean.DeserializeEnumBean(_buf);
            _dataList.Add(_v);
        }

        _dataMapUnion = new System.Collections.Generic.Dictionary<(int, int), Cfg.EnumBean>();
        foreach (var _v in _dataList)
        {
            _dataMapUnion.Add((_v.tid, _v.key), _v);
        }
    }

    public System.Collections.Generic.List<Cfg.EnumBean> DataList => _dataList;

    public Cfg.EnumBean Get(int tid, int key)
    {
        // Returns null rather than throwing when the pair is absent.
        return _dataMapUnion.TryGetValue((tid, key), out var __v) ? __v : null;
    }

    public void ResolveRef(Tables tables)
    {
        foreach (var _v in _dataList)
        {
            _v.ResolveRef(tables);
        }
    }

    public static Cfg.EnumBean GetEnumConfig(int tid, int key)
    {
        return instance.Get(tid, key);
    }

    public static void Refresh()
    {
        instance = Tables.instance.EnumDataTable;
        RefreshExt();
        foreach (var item in ClientExtension.typeTids)
        {
            // Each entry pairs an enum type with its table id; for example, EPropId maps to tid 8,
            // so an EPropId value whose integer is 3 looks up row (8, 3).
            var (k, v) = item;
            var tid = v;
            foreach (var value in Enum.GetValues(k))
            {
                var key = Convert.ToInt32(value);
                var config = instance.Get(tid, key);
                if (config != null)
                {
                    config.e = (System.Enum)value;
                }
            }
        }

        // Rows that no enum value claimed are removed from the list, so DataList and the lazy maps
        // see only tagged rows, while the (tid, key) index still holds them.
        instance.DataList.RemoveAll(t => t.e == null);
    }
}

public class ItemEnumMap : Dictionary<ServerItem, System.Enum>
{
    public ItemEnumMap() : base(ServerMapCompare.instance)
    {
    }
}


/// <summary>
/// Two items match when both Tid and Key agree, or when their e values are equal; the hash combines
/// only Tid and Key.
/// </summary>
public class ServerMapCompare : IEqualityComparer<ServerItem>
{
    public static readonly ServerMapCompare instance = new ServerMapCompare();

    public bool Equals(ServerItem x, ServerItem y)
        => (x.Tid == y.Tid && x.Key == y.Key) || Equals(x.e, y.e);

    public int GetHashCode(ServerItem obj)
        => HashCode.Combine(obj.Tid, obj.Key);
}
