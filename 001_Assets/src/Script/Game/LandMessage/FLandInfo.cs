/*
 * Holds the runtime description of one land tile: its id, centre position, parent link, prop and
 * landmark positions, and a lazily loaded prefab. The scene object and the prefab asset are both
 * resolved on first access and cached, so callers can fill in just the id or the prefab path.
 * FLandInfoPosCopy builds a detached copy of the positional data, and IsSameLane compares two
 * lands by walking their parent chains.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Game;
public class FLandInfo
{
    public int id = -1;
    public List<int> relatedWaveIndex = new List<int>();
    public HashSet<FLandInfo> connectedLands = new HashSet<FLandInfo>();
    public EDir parentLandDir = EDir.All;
    public int spawnWave;
    public FLandInfo parentLandInfo;

    private Transform _transform;
    public Dictionary<Vector3, EPropId> PosPropDict = new Dictionary<Vector3, EPropId>();
    public Dictionary<Vector3, EPropId> PosLandMarkDict = new Dictionary<Vector3, EPropId>();

    public Transform transform
    {
        get
        {
            // The Unity null check also treats a destroyed Transform as missing, so the land's
            // child under LandManager is looked up again by its id name.
            if (!_transform)
            {
                _transform = LandManager.Instance.transform.Find(id.ToString());
            }
            return _transform;
        }
        set { _transform = value; }
    }

    public List<EDir> AvailEmptyDir = new List<EDir>();
    public int DistToCenter = 999;
    public Vector3 CenterPos;

    public Vector3 GetDirLandPos(int dir, FMission mission = null)
    {
        // The direction vector is scaled component by component by the land spacing, taken from
        // the mission if one is given. For example, if FourDir[dir] is (0,1,0) and LandDist is
        // (10,10,0), the result is CenterPos + (0,10,0).
        return Vector3.Scale(GameManager.Instance.FourDir[dir], mission != null ? mission.LandDist : LandManager.Instance.LandDist) + CenterPos;
    }

    protected LandInfoBasic _landPrefab;
    public string landPrefabPath;
    public LandInfoBasic landPrefab
    {
        get
        {
            if (!_landPrefab && !string.IsNullOrEmpty(landPrefabPath))
            {
                _landPrefab = Framework.Resource.AssetsLoader.LoadAssetSync<LandInfoBasic>(landPrefabPath);
            }
            return _landPrefab;
        }
        set
        {
            // Only the path is kept; the cache is cleared, so the getter reloads the asset from
            // that path on its next access. The folder is the second '_'-separated part of the
            // prefab name, so "Land_Forest_01" maps to Lands/Forest/Land_Forest_01.prefab.
            _landPrefab = null;
            if (value)
            {
                landPrefabPath = "Assets/Prefabs/Res/Lands/" + value.name.Split('_')[1] + "/" + value.name + ".prefab";
            }
        }
    }


    public bool bNoBarrier;


    public bool IsSameLane(FLandInfo otherLand)
    {
        var fromLand = otherLand;
        var fromParentLand = parentLandInfo;
        var fromLandID = fromParentLand.id;
        var toLandID = otherLand.id;
        while (fromLandID != 0 && toLandID != 0)
        {
            if (fromLandID > toLandID)
            {
                fromParentLand = fromParentLand.parentLandInfo;
                fromLandID = fromParentLand.id;
            }
            else if (fromLandID < toLandID)
            {
                fromLand = fromLand.parentLandInfo;
                toLandID = fromLand.id;
            }
            else return true;//找到共同父节点
        }
        return false;
    }

    public bool IsPosOnLand(Vector3 pos)
    {
        if (pos.z != 0)
        {
            Debug.LogError("Invalid z axis value");
            return false;
        }
        // The position must pass both the manager's check and the LandSize box centred on
        // CenterPos.
        if (!LandManager.Instance || !LandManager.Instance.IsAvailLandPos(pos))
        {
            return false;
        }
        var b = new Bounds(CenterPos, LandManager.Instance.LandSize);
        if (!b.Contains(pos))
        {
            return false;
        }
        return true;
    }

    public FLandInfo FLandInfoPosCopy()
    {
        // Only id, position, prefab, barrier flag, prop and landmark maps, distance and empty
        // directions are carried over; wave, parent and connection data stay at their defaults.
        var fLandInfo = new FLandInfo();
        fLandInfo.id = id;
        fLandInfo.CenterPos = CenterPos;
        fLandInfo.landPrefab = landPrefab;
        fLandInfo.bNoBarrier = bNoBarrier;
        // Both maps are rebuilt as new dictionaries, so editing the copy's maps leaves this land's
        // maps unchanged.
        if (PosPropDict != null)
        {
            fLandInfo.PosPropDict = new Dictionary<Vector3, EPropId>();
            foreach (var PosPorp in PosPropDict)
            {
                fLandInfo.PosPropDict.AddOrEdit(PosPorp.Key, PosPorp.Value);
            }
        }
        if (PosLandMarkDict != null)
        {
            fLandInfo.PosLandMarkDict = new Dictionary<Vector3, EPropId>();
            foreach (var PosPorp in PosLandMarkDict)
            {
                fLandInfo.PosLandMarkDict.AddOrEdit(PosPorp.Key, PosPorp.Value);
            }
        }
        fLandInfo.DistToCenter = DistToCenter;
        // Empty directions come from the prefab rather than from this instance's own list; reading
        // landPrefab here may load the asset.
        var availEmptyDir = landPrefab?.AvailEmptyDir.ToList();
        if (availEmptyDir != null)
        {
            fLandInfo.AvailEmptyDir = availEmptyDir;
        }
        return fLandInfo;
    }
}
