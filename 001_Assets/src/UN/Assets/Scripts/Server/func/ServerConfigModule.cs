/*
 * ServerModule reads a name, then a list of module names, then a list of ServerConfig entries from
 * a Luban byte buffer, in that order. It can also be built directly from a name and module names,
 * with no configs.
 */
using Cfg;
using System;
using System.Collections.Generic;
using System.Linq;

public sealed class ServerModule : Luban.BeanBase
{
    public ServerModule(Luban.ByteBuf _buf) 
    {
        // After the name, each list length is capped at the buffer's size, so a bad length cannot
        // preallocate more capacity than there are bytes.
        name = _buf.ReadString();
        {int n1 = System.Math.Min(_buf.ReadSize(), _buf.Size); modules = new System.Collections.Generic.List<string>(n1); for(var i1 = 0 ; i1 < n1 ; i1++) { string _e1;  _e1 = _buf.ReadString(); modules.Add(_e1);}}
        {int n2 = System.Math.Min(_buf.ReadSize(), _buf.Size); configs = new System.Collections.Generic.List<ServerConfig>(n2); for(var i2 = 0 ; i2 < n2 ; i2++) { ServerConfig _e2;  _e2 = ServerConfig.DeserializeServerConfig(_buf); configs.Add(_e2);}}
    }

    public static ServerModule DeserializeServerModule(Luban.ByteBuf _buf)
    {
        return new ServerModule(_buf);
    }

    public readonly string name;
    public readonly System.Collections.Generic.List<string> modules;
    public readonly System.Collections.Generic.List<ServerConfig> configs;
   
    public const int __ID__ = 1897945007;
    public override int GetTypeId() => __ID__;

    public void ResolveRef(Tables tables)
    {
        // Null entries in configs are skipped.
        foreach(var _e in configs) { _e?.ResolveRef(tables); }
    }

    public override string ToString()
    {
        return "{ "
        + "name:" + name + ","
        + "modules:" + Luban.StringUtil.CollectionToString(modules) + ","
        + "configs:" + Luban.StringUtil.CollectionToString(configs) + ","
        + "}";
    }
    
    /// <summary>
    /// Leaves configs empty, so ResolveRef does nothing for such a module.
    /// </summary>
    public ServerModule(string name, params string[] modules)
    {
        this.name = name;
        this.configs = new List<ServerConfig>();
        this.modules = new List<string>(modules);
    }
}
