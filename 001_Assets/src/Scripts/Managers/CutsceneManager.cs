/*
 * CutsceneId wraps a string id that converts implicitly to string. The private CutsceneIds list is
 * built lazily and only outside play mode, from the keys of CutsceneManager's CutsceneDict. It
 * uses the scene instance, or else loads the manager prefab synchronously. Once built the list is
 * cached, and in play mode it stays null unless it was built earlier.
 */
using Framework.Resource;
using Framework.Utility;
using Integration;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using System.Collections.Generic;
using UnityEngine;

// cutscene id
public struct CutsceneId
{
    [SerializeField]
    public string id;

    public static implicit operator string(CutsceneId cutsceneId)
    {
        return cutsceneId.id;
    }

    public override string ToString()
    {
        return id;
    }

    private static List<string> cutsceneIds;

    private static List<string> CutsceneIds
    {
        get
        {
            TryGetIds();
            return cutsceneIds;
        }
    }

    private static void TryGetIds()
    {
        if (cutsceneIds != null)
            return;

        if (Application.isPlaying)
            return;

        cutsceneIds = new List<string>();
        var target = CutsceneManager.Instance;
        if (target == null)
        {
            target = AssetsLoader.LoadAssetSync<CutsceneManager>("Assets/Prefabs/Res/Managers/CutsceneManager.prefab", "DefaultPackage");
        }

        foreach(string cutsceneId in target.CutsceneDict.Keys) 
            cutsceneIds.Add(cutsceneId.ToString());
    }

}
