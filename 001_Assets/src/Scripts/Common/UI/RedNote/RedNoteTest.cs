/*
 * Unity component that exposes red-dot operations: start the manager, set or read state by key or
 * by notify type plus id, and clear saved backpack data. Each method builds a key with
 * RedNoteMgr.BuildKey and passes it on. A set only takes effect if an item for that key already
 * exists, such as one created when a matching behaviour registered.
 */
using System.Collections.Generic;
using Builtin.Common.Framework;
using UnityEngine;

public class RedNoteTest : MonoBehaviour
{
    public void SetRedDotState(string key, bool showRedDot)
    {
        RedNoteMgr.instance.SetNotifyKeyValue(key, showRedDot);
    }

    public void SetPropRedDotState(EPropId propId, bool showRedDot)
    {
        // Chest ids, meaning misc_chest_s plus everything from misc_chest_m through misc_chest_l
        // in enum order, go under BackpackBox; any other prop goes under BackpackMaterial.
        if (propId == EPropId.misc_chest_s || (propId >= EPropId.misc_chest_m && propId <= EPropId.misc_chest_l))
        {
            SetRedDotState(RedNoteMgr.instance.BuildKey(RedNoteNotify.BackpackBox, new List<ulong> { (ulong)propId }), showRedDot);
        }
        else
        {
            SetRedDotState(RedNoteMgr.instance.BuildKey(RedNoteNotify.BackpackMaterial, new List<ulong> { (ulong)propId }), showRedDot);
        }
    }

    public void SetTeamRedDotState(ETeamId teamId, bool showRedDot)
    {
        SetRedDotState(RedNoteMgr.instance.BuildKey(RedNoteNotify.BackpackTeam, new List<ulong>{ (ulong)teamId }), showRedDot);
    }

    public void SetTeamSkinRedDotState(ETeamSkin skinId, bool showRedDot)
    {
        SetRedDotState(RedNoteMgr.instance.BuildKey(RedNoteNotify.BackpackTeam, new List<ulong>{ (ulong)skinId }), showRedDot);
    }

    public void RedNoteStartup()
    {
        RedNoteMgr.instance.StartUp();
    }

    /// <summary>
    /// 通过key获取红点状态
    /// </summary>
    public bool GetNoteState(string key)
    {
        return RedNoteMgr.instance.GetNotifyValue(key);
    }

    /// <summary>
    /// 通过blueprint-id累加的红点状态
    /// </summary>
    public bool GetNoteState(RedNoteNotify notify,List<ulong> list)
    {
        // Returns false when no item exists for the built key.
        return RedNoteMgr.instance.GetNotifyValue(RedNoteMgr.instance.BuildKey(notify,list));
    }

    /// <summary>
    /// 清除背包红点
    /// </summary>
    public void ClearBackpageRedDot()
    {
        BackpageRedNoteHandle.instance.ClearSaveRedDotData();
    }
}
