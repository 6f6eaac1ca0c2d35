/*
 * Builds item operation requests for the server and defines the item record they carry.
 * ItemOperateRequest is a chainable builder: each Add, Set, ChallengeReward, PassedReward or
 * Operate call appends one ServerItemOperate to operates and returns the same request. ServerItem
 * holds the server fields (Tid, Key, counters, Version, NextTime) beside client-only enum, name,
 * scene and extra data, and exposes them through IServerItem. Config limits and enum conversions
 * are looked up in EnumDataTable, by enum or by Tid and Key.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ItemOperateRequest 
{
    public string reason;

    [SerializeField]
    public string extra;

    [SerializeField]
    public List<ServerItemOperate> operates { get; set; }= new List<ServerItemOperate>();

    [SerializeField]
    public int version { get; set; } = 1;

    /// <summary>
    /// configVersion is read once here. It stays empty unless Tables.SaveConfigVersion saw both
    /// config tables loaded from server files, and a later config refresh does not update requests
    /// already built.
    /// </summary>
    public ItemOperateRequest(string reason) {
        this.reason = reason;
        configVersion = Tables.serverConfigVersion;
    }

    /// <summary>
    /// Shared path for Add, Set and ChallengeReward, which differ only in the OperateType they
    /// pass. The enum and count become a server item through ClientExtension.ToServer.
    /// </summary>
    private ItemOperateRequest Operate<T>(T id, int cnt, OperateType type) where T : Enum {
        operates.Add(new ServerItemOperate() { item = ClientExtension.ToServer<T>(id, cnt), op = type });
        return this;
    }

    public ItemOperateRequest Add<T>(T id, int cnt) where T : Enum => Operate(id, cnt, OperateType.Add);
    public ItemOperateRequest Set<T>(T id, int cnt) where T : Enum => Operate(id, cnt, OperateType.Set);

    public ItemOperateRequest ChallengeReward<T>(T id, int cnt) where T : Enum => Operate(id, cnt, OperateType.ChallengeReward);
    /// <summary>
    /// The second argument goes into Claimed, not Cnt. The item comes from the one-argument
    /// ToServer overload, so its count is whatever that overload sets.
    /// </summary>
    public ItemOperateRequest PassedReward<T>(T id, int claim) where T : Enum {
        var si = ClientExtension.ToServer(id);
        si.Claimed = claim;
        operates.Add(new ServerItemOperate() { item = si, op = OperateType.PassedReward });
        return this;
    }


    [SerializeField]
    public DateTime localUpdateAt { get; set; }

    [SerializeField]
    public string configVersion { get; set; }

    [SerializeField]
    public bool sync { get; set; }

    public ItemOperateResponse resp { get; set; }
    /// <summary>
    /// The caller's item is not changed. Copy takes only the IServerItem values, so NextTime and
    /// extra fall back to constructor defaults, and only the copy's Cnt is replaced; e.g. an item
    /// with Cnt 5 sent with cnt 2 goes out as 2.
    /// </summary>
    public ItemOperateRequest Operate(ServerItem item, int cnt, OperateType type)
    {
        var temp = ServerItem.Copy(item);
        temp.Cnt = cnt;
        operates.Add(new ServerItemOperate()
        {
            item = temp,
            op = type
        });
        return this;
    }

    /// <summary>
    /// Stores the caller's instance itself, so later changes to serverItem show up in the request.
    /// </summary>
    public ItemOperateRequest Operate(ServerItem serverItem,OperateType type)
    {
        operates.Add(new ServerItemOperate()
        {
            item = serverItem,
            op = type
        });
        return this;
    }
}

public class ServerItem : IServerItem
{
    /// <summary> 不序列化 </summary>
    [JsonIgnore][NonSerialized]
    public Enum e;

    [JsonIgnore][NonSerialized]
    public string type;

    [JsonIgnore][NonSerialized]
    public string name;

    /// <summary> 不必要额外发送到服务器 </summary>
    [NonSerialized] public string scene;

    /// <summary> 复杂操作时常用的额外信息 </summary>
    [NonSerialized] public string extra;

    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }

    private void OnKeyChanged() => Key = ClientExtension.GetServerKey(e);
    public static implicit operator Enum(ServerItem item) => EnumDataTable.itemEnums[item];
    public static implicit operator ServerItem(Enum item) => EnumDataTable.enumItems[item];
    private string display => $"{Tid}/{Key}";

    // 判断道具Tid是否为枚举类型的Tid
    public bool KeyIs<T>() where T : Enum => Tid == ClientExtension.GetServerTid<T>();

    /// <summary>
    /// Takes Tid and Key from the enum's config entry and keeps the enum, its type name and its
    /// member name. Counters start at zero and times at DateTime.MinValue.
    /// </summary>
    public ServerItem(Enum target, int cnt)
    {
        e = target;
        type = target.GetType().Name;
        name = target.ToString();
        Tid = EnumDataTable.GetEnumConfig(target).tid;
        Key = EnumDataTable.GetEnumConfig(target).key;
        Cnt = cnt;
        Level = 0;
        Claimed = 0;
        Add = 0;
        Del = 0;
        Version = 0;
        extra = string.Empty;
        scene = string.Empty;
        CreatedAt = DateTime.MinValue;
        UpdatedAt = DateTime.MinValue;
        NextTime = DateTime.MinValue;
    }

    /// <summary>
    /// Most members mirror the properties, but range is always 0, equalMode always TidKey and
    /// operateType always Add, whatever the item holds.
    /// </summary>
    int IServerItem.tid => Tid;
    int IServerItem.key => Key;
    int IServerItem.cnt => Cnt;
    int IServerItem.level => Level;
    int IServerItem.claimed => Claimed;
    float IServerItem.range => 0; // 点击增加OperateItems不携带range
    int IServerItem.add => Add;
    int IServerItem.del => Del;
    int IServerItem.version => Version;
    DateTime IServerItem.nextTime => NextTime;
    EqualMode IServerItem.equalMode => EqualMode.TidKey;
    OperateType IServerItem.operateType => OperateType.Add;

    [HideInInspector] [SerializeField] public int Tid { get; set; }

    [HideInInspector] [SerializeField] public int Key { get; set; }

    /// <summary> 此道具数量, 或者任务的值 </summary>
    [SerializeField] public int Cnt { get; set; }

    /// <summary> 道具等级(类型/稀有度)(有上下边界) </summary>
    [SerializeField]
    public int Level { get; set; }

    /// <summary> 任务需要领奖时,保存是否已经领过 </summary>
    [SerializeField] public int Claimed { get; set; }

    /// <summary> 计数,批量操作的成功个数(默认0) </summary>
    [SerializeField]
    public int Add { get; set; }

    /// <summary> 计数,删除的数量(默认0) </summary>
    [SerializeField]
    public int Del { get; set; }

    /// <summary> 数据版本,用于解决网络请求后置抵达时的同步问题 </summary>
    [SerializeField]
    public int Version { get; set; }

    /// <summary> 下次时间,用于周期操作完成时间 </summary>
    [SerializeField]
    public DateTime NextTime { get; set; }

    /// <summary> default </summary>
    public ServerItem()
    {
        Tid = 0;
        Key = 0;
        Cnt = 0;
        Level = 0;
        Claimed = 0;
        Add = 0;
        Del = 0;
        NextTime = DateTime.MinValue;
        Version = 0;
        scene = "";
    }

    /// <summary>
    /// Copies every serialized property plus extra and scene; e, type and name stay null on the
    /// clone.
    /// </summary>
    public ServerItem Clone() => new ServerItem()
    {
        CreatedAt = CreatedAt,
        UpdatedAt = UpdatedAt,
        Level = Level,
        Claimed = Claimed,
        Add = Add,
        Del = Del,
        NextTime = NextTime,
        Key = Key,
        Tid = Tid,
        Cnt = Cnt,
        Version = Version,
        extra = extra,
        scene = scene
    };

    /// <summary>
    /// Overwrites this instance in place with the fields Clone copies, keeping its own e, type and
    /// name.
    /// </summary>
    public void Sync(ServerItem other)
    {
        CreatedAt = other.CreatedAt;
        UpdatedAt = other.UpdatedAt;
        Level = other.Level;
        Claimed = other.Claimed;
        Add = other.Add;
        Del = other.Del;
        NextTime = other.NextTime;
        Key = other.Key;
        Tid = other.Tid;
        Cnt = other.Cnt;
        Version = other.Version;
        extra = other.extra;
        scene = other.scene;
    }

    public static ServerItem Copy(IServerItem other) => new ServerItem()
    {
        Tid = other.tid,
        Key = other.key,
        Cnt = other.cnt,
        Level = other.level,
        Claimed = other.claimed,
        Add = other.add,
        Del = other.del,
        Version = other.version
    };

    /// <summary> 看此道具的当前个数是否已经超出上限 </summary>
    public bool IsLimited(int? count = default)
    {
        // A config max of -1 means no limit, and count, when given, replaces Cnt; with max 10, a
        // count of 10 passes and 11 is over.
        var max = EnumDataTable.GetEnumConfig(Tid, Key).max;
        var c = count ?? Cnt;
        return max != -1 && c > max;
    }

    /// <summary> 看此道具的当前个数是否已经到达上限 </summary>
    public bool IsMaxOrLimited() {
        // Uses >= rather than >, so with max 10 a Cnt of 10 already counts.
        var max = EnumDataTable.GetEnumConfig(Tid, Key).max;
        return max != -1 && Cnt >= max;
    }


    /// <summary> For Console </summary>
    public bool EqualOther(IServerItem other, EqualMode? equalModeNullable = null) => ((IServerItem)this).EqualItem(other, equalModeNullable);

    /// <summary>
    /// E.g. Tid 3, Key 7, Cnt 2 and Claimed 0 give "3_7_2_0".
    /// </summary>
    public string PreviewString() => $"{Tid}_{Key}_{Cnt}_{Claimed}";
}
