/*
 * Keeps one shared list of foam objects added by AddFoam. ClearFoam despawns through GameManager
 * the ones that still exist and are active, then empties the list, dropping the skipped entries
 * too.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 地块边缘的浪花：生成地块时登记，离开关卡时统一回收
/// </summary>
public class FoamManager
{
    private static FoamManager _instance;
    public static FoamManager instance => _instance ??= new FoamManager();

    private readonly List<GameObject> _foams = new List<GameObject>();

    public void AddFoam(GameObject foam)
    {
        _foams.Add(foam);
    }

    public void ClearFoam()
    {
        foreach (var foam in _foams)
        {
            if (foam && foam.activeSelf && GameManager.Instance)
                GameManager.Instance.Despawn(foam.transform);
        }
        _foams.Clear();
    }
}
