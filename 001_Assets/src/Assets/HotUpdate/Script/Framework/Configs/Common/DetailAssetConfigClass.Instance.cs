/*
 * Lazily builds the singleton once, mapping each detail view entry's name to an enum asset.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public partial class DetailAssetConfigClass
{
    /// 详情配置单例：configs 由 DetailViewAssets 的 name → id 映射填入（配置工具 TryAdd/ApplyAdd 亦写入此表）
    public static DetailAssetConfigClass instance =>
        _instance ??= new DetailAssetConfigClass
        {
            configs = (DetailViewAssets.instance?.maps ?? new List<DetailViewMap>()).ToDictionary(m => m.name, m => (LPAsset)new LPAssetEnum
            {
                // The id comes from the first set flag in the order prop, skill, buff, and falls
                // back to the team id. ToDictionary throws if two maps share a name.
                key = m.name,
                id = m.extInfo.bPropId ? m.extInfo.propId : m.extInfo.bSkillId ? m.extInfo.skillId
                    : m.extInfo.bBuffId ? m.extInfo.buffId : (Enum)m.extInfo.teamId,
            }),
        };
}
