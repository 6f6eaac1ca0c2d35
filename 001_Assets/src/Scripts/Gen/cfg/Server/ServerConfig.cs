/*
 * Holds one server configuration entry: an index, a description, a term map and a list of
 * ServerBean lines, read from a Luban buffer. The interface properties are lazily filtered views
 * over beans, split by each bean's configType string. Each view is computed once and then reused.
 * A bean can appear in several views, because some views combine types.
 */
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using Luban;
using Newtonsoft.Json;


namespace Cfg
{
public sealed class ServerConfig :  Luban.BeanBase , IServerConfig
{
    public ServerConfig(ByteBuf _buf) 
    {
        // Reads index and desc, then a term map and a bean list; each count is capped by the
        // buffer's Size, and the map gets extra capacity of half its count.
        index = _buf.ReadInt();
        desc = _buf.ReadString();
        {int n0 = System.Math.Min(_buf.ReadSize(), _buf.Size);term = new System.Collections.Generic.Dictionary<string, string>(n0*3/2);for(var i0 = 0 ; i0 < n0 ; i0++) { string _k0;  _k0 = _buf.ReadString(); string _v0;  _v0 = _buf.ReadString();  term.Add(_k0, _v0);   }   }
        {int n0 = System.Math.Min(_buf.ReadSize(), _buf.Size);beans = new System.Collections.Generic.List<Cfg.ServerBean>(n0);for(var i0 = 0 ; i0 < n0 ; i0++) { Cfg.ServerBean _e0;  _e0 = Cfg.ServerBean.DeserializeServerBean(_buf);  beans.Add(_e0);   }   }
    }

    public static ServerConfig DeserializeServerConfig(ByteBuf _buf)
    {
        return new Cfg.ServerConfig(_buf);
    }

    public readonly int index;
    public readonly string desc;
    public readonly System.Collections.Generic.Dictionary<string, string> term;
    public readonly System.Collections.Generic.List<Cfg.ServerBean> beans;

    public const int __ID__ = 1611936901;
    public override int GetTypeId() => __ID__;

    public  void ResolveRef(Tables tables)
    {
        if (beans != null)
        {
            foreach (var _e in beans) { _e?.ResolveRef(tables); }
        }
    }

    public override string ToString()
    {
        return "{ "
        + "index:" + index + ","
        + "desc:" + desc + ","
        + "term:" + Luban.StringUtil.CollectionToString(term) + ","
        + "beans:" + Luban.StringUtil.CollectionToString(beans) + ","
        + "}";
    }
    #region Interfaces

    string IServerConfig.desc => desc;
    Dictionary<string, string> IServerConfig.term => term;

    private IServerItem _trigger;

    /// <summary>
    /// First bean whose configType is Trigger; when none exists, the null result is not cached, so
    /// the search repeats on each access.
    /// </summary>
    public IServerItem trigger => _trigger ??= beans.FirstOrDefault(t => t.configType == "Trigger");

    private IServerItem[] _condition;

    /// <summary>
    /// Includes both Condition and ConditionThenReward beans.
    /// </summary>
    public IServerItem[] conditions => _condition ??= beans.Where(t =>
    {
        var configType = t.configType;
        return configType is "Condition" or "ConditionThenReward" ;
    }).ToArray();


    private IServerItem[] _itemRewards;

    /// <summary>
    /// Only plain Reward beans, unlike rewards below.
    /// </summary>
    public IServerItem[] itemRewards =>
        _itemRewards ??= beans.Where(t => t.configType == "Reward").ToArray();


    private IServerItem[] _reward;

    /// <summary>
    /// Includes ConditionThenReward and Reward beans, so a ConditionThenReward bean is counted
    /// here, in conditions and in conditionThenRewards.
    /// </summary>
    public IServerItem[] rewards => _reward ??= beans.Where(t =>
    {
        var configType = t.configType;
        return configType is "ConditionThenReward" or "Reward" ;
    }).ToArray();


    private IServerItem[] _conditionThenReward;

    public IServerItem[] conditionThenRewards =>
        _conditionThenReward ??= beans.Where(t => t.configType == "ConditionThenReward").ToArray();


    private IServerItem[] _consume;
    /// <summary>
    /// An empty array is non-null, so an empty result is cached like any other.
    /// </summary>
    public IServerItem[] consumes => _consume ??= beans.Where(t => t.configType == "Consume").ToArray();


    private IServerItem[] _randomRewards;

    public IServerItem[] randomRewards =>
        _randomRewards ??= beans.Where(t => t.configType == "Random").ToArray();


    private IServerItem[] _guaranteeCondition;

    public IServerItem[] guaranteeConditions => _guaranteeCondition ??= beans
        .Where(t => t.configType == "GuaranteeCondition").ToArray();

    private IServerItem[] _guaranteeRewards;

    public IServerItem[] guaranteeRewards => _guaranteeRewards ??= beans
        .Where(t => t.configType == "GuaranteeReward").ToArray();


    private IServerItem[] _guaranteeConditionThenResets;

    public IServerItem[] guaranteeConditionThenResets => _guaranteeConditionThenResets ??= beans
        .Where(t => t.configType == "GuaranteeConditionThenReset").ToArray();


    private IServerItem[] _customs;

    public IServerItem[] customs => _customs ??= beans
        .Where(t => t.configType == "Custom").ToArray();


    private IServerItem _randomReplace;

    /// <summary>
    /// As with trigger, a missing RandomReplace bean leaves the cache null and reruns the search.
    /// </summary>
    public IServerItem randomReplace =>
        _randomReplace ??= beans.FirstOrDefault(t => t.configType == "RandomReplace");


    #endregion
}
}
