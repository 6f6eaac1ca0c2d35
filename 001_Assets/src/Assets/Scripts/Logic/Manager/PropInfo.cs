/*
 * Holds one prop's table row, plus the asset that stores all rows and turns them into an id lookup
 * on request.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 一个prop的表格信息（Luban 导出到 Assets/Public/Data/PropInfo.asset）
/// </summary>
[Serializable]
public class PropInfo
{
    public EPropId id = EPropId.none;
    public EPropFlags flags;
    public int lv = 1;
    public EStage stage = EStage.none;
    /// <summary>同类（不分阶级/方向）的key</summary>
    public string key;
    public bool kindable;
    public EPropId baseId = EPropId.none;
    public EPropId rotateId = EPropId.none;
    public EPropId rotateInverseId = EPropId.none;
    public EPropId flipId = EPropId.none;
    public EPropId translateId = EPropId.none;
    public EDir recDir = EDir.None;
    public EDir dir = EDir.All;
}

public class LubanPropAsset : ScriptableObject
{
    public List<PropInfo> propInfos = new List<PropInfo>();

    public Dictionary<EPropId, PropInfo> GetPropInfoAll()
    {
        var dict = new Dictionary<EPropId, PropInfo>();
        // A new dictionary is built on every call. An id that appears twice keeps its last row,
        // and an empty list gives an empty dictionary.
        foreach (var info in propInfos)
            dict[info.id] = info;
        return dict;
    }
}
