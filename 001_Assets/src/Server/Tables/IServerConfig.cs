using System.Collections.Generic;

// A server config row seen through its beans by role (Cfg.ServerConfig implements it).
public interface IServerConfig
{
    string desc { get; }
    Dictionary<string, string> term { get; }
    IServerItem trigger { get; }
    IServerItem[] conditions { get; }
    IServerItem[] itemRewards { get; }
    IServerItem[] rewards { get; }
    IServerItem[] conditionThenRewards { get; }
    IServerItem[] consumes { get; }
    IServerItem[] randomRewards { get; }
    IServerItem[] guaranteeConditions { get; }
    IServerItem[] guaranteeRewards { get; }
    IServerItem[] guaranteeConditionThenResets { get; }
    IServerItem[] customs { get; }
    IServerItem randomReplace { get; }
}
