/*
 * Holds one item line of a server configuration, read from a Luban byte buffer in a fixed field
 * order. It exposes that line through IServerItem. ServerConfig reads a list of these and groups
 * them by configType.
 */
using SimpleJSON;
using Luban;
using Newtonsoft.Json;
using System;


namespace Cfg
{
public sealed class ServerBean :  Luban.BeanBase , IServerItem
{
    /// <summary>
    /// The read order must match the exported columns; range is the only float and is read with
    /// ReadFloat.
    /// </summary>
    public ServerBean(ByteBuf _buf) 
    {
        configType = _buf.ReadString();
        type = _buf.ReadString();
        name = _buf.ReadString();
        tid = _buf.ReadInt();
        key = _buf.ReadInt();
        cnt = _buf.ReadInt();
        level = _buf.ReadInt();
        claimed = _buf.ReadInt();
        range = _buf.ReadFloat();
        equalString = _buf.ReadString();
        operateString = _buf.ReadString();
    }

    public static ServerBean DeserializeServerBean(ByteBuf _buf)
    {
        return new Cfg.ServerBean(_buf);
    }

    public readonly string configType;
    public readonly string type;
    public readonly string name;
    public readonly int tid;
    public readonly int key;
    public readonly int cnt;
    public readonly int level;
    public readonly int claimed;
    public readonly float range;
    public readonly string equalString;
    public readonly string operateString;

    public const int __ID__ = 167000499;
    public override int GetTypeId() => __ID__;

    public  void ResolveRef(Tables tables)
    {
    }

    public override string ToString()
    {
        return "{ "
        + "configType:" + configType + ","
        + "type:" + type + ","
        + "name:" + name + ","
        + "tid:" + tid + ","
        + "key:" + key + ","
        + "cnt:" + cnt + ","
        + "level:" + level + ","
        + "claimed:" + claimed + ","
        + "range:" + range + ","
        + "equalString:" + equalString + ","
        + "operateString:" + operateString + ","
        + "}";
    }
    #region Interfaces

    int IServerItem.tid => tid;
    int IServerItem.key => key;
    int IServerItem.cnt => cnt;
    int IServerItem.level => level;
    int IServerItem.claimed => claimed;
    float IServerItem.range => range;
    /// <summary>
    /// Configuration lines carry no add, del or version values, so these always report 0.
    /// </summary>
    int IServerItem.add => 0;
    int IServerItem.del => 0;
    int IServerItem.version => 0;
    /// <summary>
    /// Set to the UTC time at which the bean was constructed, and writable afterward.
    /// </summary>
    public DateTime nextTime = DateTime.UtcNow;
    DateTime IServerItem.nextTime => nextTime;

    private EqualMode? _equalMode;
    /// <summary>
    /// The text is converted on first access and the result kept, so later reads skip the
    /// converter.
    /// </summary>
    EqualMode IServerItem.equalMode => _equalMode ??= EqualModeConverter.Convert(equalString);

    private OperateType? _operateType;
    OperateType IServerItem.operateType => _operateType ??= OperateTypeConverter.Convert(operateString);

    #endregion
}
}
