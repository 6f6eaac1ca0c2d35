using System;
using System.Linq;
using Xunit;
using Xunit.Abstractions;
[Collection("Engine")]
public class MetaJobsProbe
{
    readonly ITestOutputHelper o; public MetaJobsProbe(ITestOutputHelper o){this.o=o;}
    [Fact]
    public void Probe()
    {
        UnityEngine.Engine.Reset();
        typeof(UnityEngine.Engine).GetField("s_RepoRoot", System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.Static).SetValue(null, "/work/main");
        Tables.Refresh();
        foreach (var d in EnumDataTable.instance.DataList) o.WriteLine($"{d.tid}:{d.key} {d.e?.GetType().Name}.{d.e} init={d.initial}");
        foreach (var d in ServerDataTable.instance.DataList) o.WriteLine($"server {d.name} [{string.Join(",", d.modules)}] {ServerDataTable.instance.GetOrDefault(d.name).configs.Count}");
    }
}
