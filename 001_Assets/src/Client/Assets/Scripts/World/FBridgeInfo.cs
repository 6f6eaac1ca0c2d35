/*
 * Holds data for one bridge: its id, the lands it connects, its pivot and centre positions, and
 * its prefab path. The transform is found lazily under LandManager by the id string. The prefab is
 * loaded on demand from bridgePrefabPath. Assigning a prefab only rewrites the path and clears the
 * cache, so the next read loads the asset from that path.
 */
using System.Collections.Generic;
using Framework.Objects;
using Framework.Resource;
using UnityEngine;

public class FBridgeInfo
{
    public int id = -1;
    
    public List<FLandInfo> connectedLands = new List<FLandInfo>(2);
    
    private Transform _transform;

    public Transform transform
    {
        get {
            if (!_transform)
                _transform = LandManager.Instance.transform.Find(id.ToString());
            return _transform;
        }
        set => _transform = value; 
    }
    
    public string bridgePrefabPath;
    
    public Vector3 PivotPos; 
    public Vector3 CenterPos;

    protected BridgeInfoBasic _bridgePrefab;
    public BridgeInfoBasic bridgePrefab 
    {
        get
        {
            if (!_bridgePrefab && !string.IsNullOrEmpty(bridgePrefabPath))
            {
                _bridgePrefab = AssetsLoader.LoadAssetSync<BridgeInfoBasic>(bridgePrefabPath);
            }

            return _bridgePrefab;
        }
        set
        {
            _bridgePrefab = null;
            if (value)
            {
                // The prefab name needs at least one underscore; its second segment becomes the
                // folder. For example, a_b_c gives Assets/Prefabs/Res/Lands/b/a_b_c.prefab.
                string[] s = value.name.Split('_');
                bridgePrefabPath = "Assets/Prefabs/Res/Lands/" + s[1] + "/" + value.name + ".prefab";
            }
        }
    }
    
    /// <summary>
    /// The copy carries id, both positions and the prefab path. connectedLands starts empty and the
    /// transform is looked up again by id.
    /// </summary>
    public FBridgeInfo FBridgeInfoPosCopy()
    {
        return new FBridgeInfo
        {
            id = id,
            PivotPos = PivotPos,
            CenterPos = CenterPos,
            bridgePrefab = bridgePrefab
        };
    }
}
