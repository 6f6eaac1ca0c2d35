/*
 * Holds server modules loaded from a Luban buffer and indexed by name, plus a static cache of each
 * module's configs as IServerConfig lists. Refresh must run before the static helpers. It sets
 * instance from Tables.instance and empties the cache, so the lists are rebuilt from the new
 * table.
 */
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using Luban;
using Newtonsoft.Json;
using Cfg.Enum;

public class ServerDataTable
{
    /// <summary>
    /// Each constant equals its own name and serves as a module key for GetConfigs and the name
    /// index.
    /// </summary>
    public class Modules
    {
        public const string Achievement = nameof(Achievement);
        public const string AdvanceReward = nameof(AdvanceReward);
        public const string OpenChest = nameof(OpenChest);
        public const string DailyCheckIn = nameof(DailyCheckIn);
        public const string DailyTask = nameof(DailyTask);
        public const string TrainPrice = nameof(TrainPrice);
        public const string ResearchPrice = nameof(ResearchPrice);
        public const string MainTask = nameof(MainTask);
        public const string MainTaskProgress = nameof(MainTaskProgress);
        public const string CommonTask = nameof(CommonTask);
        public const string TreasureRoll = nameof(TreasureRoll);
        public const string TreasureExchange = nameof(TreasureExchange);
        public const string TeamProp = nameof(TeamProp);
        public const string Market = nameof(Market);
        public const string MarketCharge = nameof(MarketCharge);
        public const string Cron = nameof(Cron);
        public const string Time = nameof(Time);
        public const string ChallengeReward = nameof(ChallengeReward);
        public const string AdvPassedReward = nameof(AdvPassedReward);
        public const string SimPassedReward = nameof(SimPassedReward);
    }
    private readonly System.Collections.Generic.Dictionary<string, ServerModule> _dataMap;
    private readonly System.Collections.Generic.List<ServerModule> _dataList;
    public static ServerDataTable instance;

    private static Dictionary<string, List<IServerConfig>> _serverConfigsDict;

    /// <summary>
    /// Reads a size-prefixed list of modules, adding each to the list and to the name index; a
    /// repeated name makes Dictionary.Add throw.
    /// </summary>
    public ServerDataTable(Luban.ByteBuf _buf)
    {
        _dataMap = new System.Collections.Generic.Dictionary<string, ServerModule>();
        _dataList = new System.Collections.Generic.List<ServerModule>();
        
        for(int n = _buf.ReadSize() ; n > 0 ; --n)
        {
            ServerModule _v;
            _v = ServerModule.DeserializeServerModule(_buf);
            _dataList.Add(_v);
            _dataMap.Add(_v.name, _v);
        }
    }

    public System.Collections.Generic.Dictionary<string, ServerModule> DataMap => _dataMap;
    public System.Collections.Generic.List<ServerModule> DataList => _dataList;

    /// <summary>
    /// GetOrDefault returns null for an unknown name, while Get and the indexer throw.
    /// </summary>
    public ServerModule GetOrDefault(string key) => _dataMap.TryGetValue(key, out var __v) ? __v : null;
    public ServerModule Get(string key) => _dataMap[key];
    public ServerModule this[string key] => _dataMap[key];

    public void ResolveRef(Tables tables)
    {
        foreach(var _v in _dataList)
        {
            _v.ResolveRef(tables);
        }
    }

    /// <summary>
    /// Finds the first TeamProp config whose rewards include an item whose e equals the given prop
    /// id. It returns that config's trigger cnt, or 0 when no config matches.
    /// </summary>
    public static int GetTeamPropCnt(EPropId id)
    {
        var trigger = GetConfigs(Modules.TeamProp).FirstOrDefault(t => t.rewards.Any(c => c.e.Equals(id)));
        return trigger?.trigger.cnt ?? 0;
    }

    /// <summary>
    /// Casts each module's configs to IServerConfig once and caches the list by module name; an
    /// unknown module makes instance.Get throw.
    /// </summary>
    public static List<IServerConfig> GetConfigs(string module)
    {
        _serverConfigsDict ??= new Dictionary<string, List<IServerConfig>>();
        if (_serverConfigsDict.TryGetValue(module, out var result))
        {
            return result;
        }

        _serverConfigsDict[module] = instance.Get(module).configs.Cast<IServerConfig>().ToList();
        return _serverConfigsDict[module];
    }

    public static void Refresh()
    {
        instance = Tables.instance.ServerDataTable;
        // The null-conditional covers a Refresh that runs before any GetConfigs call has created
        // the cache.
        _serverConfigsDict?.Clear();
    }
}
