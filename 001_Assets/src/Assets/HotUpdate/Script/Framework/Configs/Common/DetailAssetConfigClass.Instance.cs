using System.Collections.Generic;

public partial class DetailAssetConfigClass
{
    /// 详情配置单例：configs 由配置工具（TryAdd/ApplyAdd）填入，初始为空
    public static DetailAssetConfigClass instance =>
        _instance ??= new DetailAssetConfigClass { configs = new Dictionary<string, LPAsset>() };
}
