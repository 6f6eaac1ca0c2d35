/*
 * Builds a grid of connected lands and bridges from the mission seed: first a starting group, then
 * more lands for each wave. SpawnInitialLands seeds Unity's Random and waits for LandManager's
 * async graph setup. AfterSetupTGS then either restores saved lands and bridges or grows new lands
 * outward from the origin land. Each new land comes from GetAvailableLandInfo, gets props from
 * SetupLandMarkAndLandProp, is registered by UpdateLandData, is linked to its parent by a bridge,
 * and is queued on LandManager for spawning. The Random state is kept in landGenerateRandomState
 * between calls, so later waves continue one seeded sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;
using Random = UnityEngine.Random;

public class LandGenerator : SerializedMonoBehaviour
{
    /// <summary>
    /// Snapshot of Unity's global Random state. It is taken after each generation step and restored
    /// before the next, so other Random use between waves does not shift the seeded layout.
    /// </summary>
    private Random.State landGenerateRandomState;
    /// <summary>
    /// Maps a wave index to the number of lands to add in that wave; entry 0 is the size of the
    /// starting group. It is read from the current mission's level preset on every access.
    /// </summary>
    Dictionary<int, int> waveLandCountDict => GameManager.Instance.SceneManager_TD?.currentMission.selectedLevelPreset.waveLandCountDict;
    
    public List<LandConstraintNode> landConditions = new List<LandConstraintNode>();
    /// <summary>
    /// GetAvailableLandInfo matches these against a candidate's position and the next id. A
    /// CenterPos.x of 999 or more lets a preset match at any position.
    /// </summary>
    public List<FLandInfo> presetLands = new List<FLandInfo>();
    /// <summary>
    /// When this is non-empty, AfterSetupTGS rebuilds from these lands and savedBridges instead of
    /// generating the starting group.
    /// </summary>
    public List<FLandInfo> savedLands;
    public List<FBridgeInfo> presetBridges = new List<FBridgeInfo>();
    public List<FBridgeInfo> savedBridges;
    /// <summary>
    /// Prefabs skipped during normal prefab choice in GetAvailableLandInfo; that method's fallback
    /// path does not consult this set.
    /// </summary>
    public HashSet<LandInfoBasic> blacklistLands = new HashSet<LandInfoBasic>();

    /// <summary>
    /// Map size in lands per axis. GetAvailableLandInfo rejects positions outside a box of this
    /// many LandDist steps centred on the origin land.
    /// </summary>
    public Vector3Int maxLandCount = new Vector3Int(17, 17);
    /// <summary>
    /// Raised once the starting lands have finished spawning, right after spawnedInitLand is set.
    /// </summary>
    public static UnityAction OnSpawnInitLand;

    private LandManager mLandManager;
    private LandManager MLandManager => mLandManager ? mLandManager : mLandManager = LandManager.Instance;

    public void SpawnInitialLands()
    {
        FMission fMission = GameManager.Instance.SceneManager_TD?.currentMission;
        
        // Seeding from the mission seed makes the whole layout reproducible for that mission.
        Random.InitState(fMission.Seed);

        List<FLandInfo> result = new List<FLandInfo>();
        Vector3 landDist = LandManager.Instance.LandDist;
        // The origin land uses prefab 0. New lands get prefabs only from index 1 up, so the
        // generator places prefab 0 only here.
        result.Add(new FLandInfo()
        {
            id = 0,
            spawnWave = 0,
            CenterPos = new Vector3(0.5f, 0.5f, 0),
            DistToCenter = 0,
            landPrefab = GameManager.Instance.SceneManager_TD.LandPrefabsList[0],
        });
        // A temporary bound covering the whole grid, set before ExtBound is read for the async
        // graph setup. AfterSetupTGS later shrinks LandBound back to a single land.
        fMission.LandBound = new Bounds
        {
            center = new Vector3(0.5f, 0.5f, 0),
            size = new Vector3(landDist.x * maxLandCount.x, landDist.y * maxLandCount.y, 0)
        };
        Bounds bounds = fMission.ExtBound;
        print("td scane");
        // Stored because the callback runs later. AfterSetupTGS restores this state so Random
        // calls made in between do not shift the layout.
        landGenerateRandomState = Random.state;

        LandManager.Instance.SetupGraphsTGSAsync(bounds, true, () =>
        {
            AfterSetupTGS(result);
        });
    }

    private void AfterSetupTGS(List<FLandInfo> result)
    {
        Random.state = landGenerateRandomState;
        FMission fMission = GameManager.Instance.SceneManager_TD?.currentMission;

        LandManager fLandManager = LandManager.Instance;
        // One land plus a margin of one unit. Its centre is moved onto each new land and
        // encapsulated, so LandBound grows to cover every generated land.
        Bounds bounds = new Bounds(new Vector3(0.5f, 0.5f, 0),
            fLandManager.LandDist + new Vector3(1, 1, 0));


        fMission.LandBound = bounds;

        // The origin is registered and spawned at once rather than queued, so its open sides fill
        // connectableEmptyPos before any neighbour is chosen.
        UpdateLandData(result[0]);
        fLandManager.SpawnLand(result[0]);
        LandManager.RemoveLandDecoration(result[0].CenterPos,
            fLandManager.LandSize);

        if (savedLands != null && savedLands.Count > 0)
        {
            MLandManager.bridgeInfoWaitForSpawn.AddRange(savedBridges);
            MLandManager.bridgeInfoWaitForSpawn.ForEach((b) =>
            {
                UpdateBridgeData(b);
            });
            result.AddRange(savedLands);
            // Drops the origin, which was just spawned, along with any saved entry that uses id 0,
            // so it is not queued a second time.
            result = result.Where(land => land.id != 0).ToList();
            foreach (var t in result)
            {
                UpdateLandData(t);
                MLandManager.landInfoWaitForSpawn.Add(t);
                // Distances are recomputed after each land is registered, so DistToCenter values
                // stay current for the lands and bridges known so far.
                MissionManager.Instance.ResetAllDistToCenter(fMission, fLandManager.posLandDict, fLandManager.posBridgeDict);

                fMission.LandBound.Encapsulate(t.CenterPos);
                var bound = fMission.ExtBound;
                bound.size += GameManager.Instance.SceneManager_TD.LandDist;
                fLandManager.UpdateGridBound(bound);
            }
        }

        // With saved lands the loop condition below is false from the start. Generation therefore
        // runs only for a fresh mission, which adds waveLandCountDict[0] lands.
        int landCount = (savedLands != null && savedLands.Count>0) ? savedLands.Count : waveLandCountDict[0];
        for (int i = 1; i <= landCount && (savedLands == null || savedLands.Count == 0); i++)
        {
            // Candidates grow from every land in result. result starts with the origin and gains
            // one land per pass, so result[i] below is the land just added. A null return means no
            // position is left and ends generation early.
            FLandInfo newLand = GetAvailableLandInfo(result);
            if (newLand == null)
            {
                break;
            }
            result.Add(newLand);
            result[i].spawnWave = 0;
            // Starting lands never get barrier blocks, because SetupLandMarkAndLandProp returns
            // before placing them.
            result[i].bNoBarrier = true;
            if (GameManager.Instance.SceneManager_TD is not SceneManagerInfinity)
            {
                // Reserves one random blue dot with an empty mark. SetupLandMarkAndLandProp skips
                // marked positions, so no installation or prop goes there.
                result[i].PosLandMarkDict[result[i].landPrefab.BlueDotPosList.RandomItem()] =
                    EPropId.none;
            }
            

            SetupLandMarkAndLandProp(result[i]);
            UpdateLandData(result[i]);
            MLandManager.landInfoWaitForSpawn.Add(result[i]);

            FBridgeInfo bridgeInfo = SetupBridgeBetweenLands(result[i], result[i].parentLandInfo);
            MLandManager.bridgeInfoWaitForSpawn.Add( bridgeInfo);
            UpdateBridgeData(bridgeInfo);
            
            MissionManager.Instance.ResetAllDistToCenter(fMission, fLandManager.posLandDict, fLandManager.posBridgeDict);

            // Moves the one-land box onto the new land so that the encapsulation grows LandBound
            // by exactly that land's area plus its margin.
            bounds.center = result[i].CenterPos;
            fMission.LandBound.Encapsulate(bounds);
            var bound = fMission.ExtBound;
            bound.size += GameManager.Instance.SceneManager_TD.LandDist;
            fLandManager.UpdateGridBound(bound);
        }
        // Saved so SetupLandInfoOfCertainWave continues the same seeded sequence.
        landGenerateRandomState = Random.state;

        // Bridges are spawned before lands. The callback fires when the cached lands finish
        // spawning.
        fLandManager.SpawnAllCachedBridge();
        
        fLandManager.SpawnAllCachedLand(() =>
        {
            LandManager.spawnedInitLand = true;
            OnSpawnInitLand?.Invoke();
            
        });
    }

    /// <summary>
    /// Generates waveLandCountDict[waveId] more lands for a wave, queues them and their bridges on
    /// LandManager, and returns them without spawning them. Returns null for a wave missing from
    /// the dictionary or beyond TotalWaveCount. Returns a shorter list when no position is left.
    /// Example: an entry of 2 for wave 3 yields up to two lands with spawnWave 3.
    /// </summary>
    public List<FLandInfo> SetupLandInfoOfCertainWave(int waveId)
    {
        FMission fMission = GameManager.Instance.SceneManager_TD.currentMission;
        LandManager fLandManager = LandManager.Instance;

        Random.state = landGenerateRandomState;
        if (!waveLandCountDict.ContainsKey(waveId) ||waveId> fMission.TotalWaveCount)
        {
            return null;
        }

        List<FLandInfo> result = new List<FLandInfo>();
        for (int i = 0; i < waveLandCountDict[waveId]; i++)
        {
            // Candidates are drawn from every registered land, not only from this wave's lands.
            FLandInfo newLand = GetAvailableLandInfo(fLandManager.posLandDict.Values.ToList());
            if (newLand == null)
            {
                break;
            }
            result.Add(newLand);
            result[i].spawnWave = waveId;
            if (GameManager.Instance.SceneManager_TD is not SceneManagerInfinity)
            {
                result[i].PosLandMarkDict[result[i].landPrefab.BlueDotPosList.RandomItem()] =
                    EPropId.none;
            }

            Vector3 landDist = fLandManager.LandDist;
            // Bounds grow before props are set up here, whereas the starting group grows them at
            // the end of each pass.
            Bounds bounds = new Bounds(result[i].CenterPos, landDist + new Vector3(1, 1, 0));
            fMission.LandBound.Encapsulate(bounds);
            Bounds bound = fMission.ExtBound;
            bound.size += landDist;
            fLandManager.UpdateGridBound(bound);

            SetupLandMarkAndLandProp(result[i]);
            UpdateLandData(result[i]);


            FBridgeInfo bridgeInfo = SetupBridgeBetweenLands(result[i], result[i].parentLandInfo);
            MLandManager.bridgeInfoWaitForSpawn.Add( bridgeInfo);
            UpdateBridgeData(bridgeInfo);
            
            MissionManager.Instance.ResetAllDistToCenter(fMission, fLandManager.posLandDict, fLandManager.posBridgeDict);

            // Unlike the starting group, each land here is queued only after its bridge.
            MLandManager.landInfoWaitForSpawn.Add(result[i]);
        }

        landGenerateRandomState = Random.state;

        return result;
    }
    
    /// <summary>
    /// 生成所有连接陆地的桥
    /// </summary>
    public void SpawnAllConnectedCachedBridge()
    {
        for (var index = MLandManager.bridgeInfoWaitForSpawn.Count-1; index >= 0; index--)
        {
            var bridge = MLandManager.bridgeInfoWaitForSpawn[index];
            if (!bridge.connectedLands.All(l => MLandManager.landInfoWaitForSpawn.Contains(l)))
            {
                LandManager.Instance.SpawnBridge(bridge);
                MLandManager.bridgeInfoWaitForSpawn.RemoveAt(index);
            }
        }
    }

    /// <summary>
    /// Records a land in posLandDict and refreshes the two empty-position sets around it. A
    /// position enters connectableEmptyPos only through an open side of the prefab, and only if it
    /// holds no land and is not in occupiedPos. emptyPosForPirate takes all four neighbours that
    /// hold no land. The land's own position is removed from both sets, so a filled position stops
    /// being a candidate.
    /// </summary>
    public void UpdateLandData(FLandInfo fLandInfo)
    {
        if (LandManager.Instance.posLandDict == null)
        {
            LandManager.Instance.posLandDict = new Dictionary<Vector3, FLandInfo>();
        }

        LandManager.Instance.posLandDict.AddOrEdit(fLandInfo.CenterPos, fLandInfo);

        fLandInfo.connectedLands.Add(fLandInfo.parentLandInfo);


        LandManager.Instance.connectableEmptyPos.Remove(fLandInfo.CenterPos);
        LandManager.Instance.emptyPosForPirate.Remove(fLandInfo.CenterPos);

        foreach (var dir in fLandInfo.landPrefab.AvailEmptyDir)
        {
            Vector3 pos = fLandInfo.GetDirLandPos((int)dir, GameManager.Instance.SceneManager_TD?.currentMission);

            if (!LandManager.Instance.connectableEmptyPos.Contains(pos) &&
                !LandManager.Instance.posLandDict.ContainsKey(pos) && !LandManager.Instance.occupiedPos.Contains(pos))
            {
                LandManager.Instance.connectableEmptyPos.Add(pos);
            }
        }

        // Covers all four plain directions, regardless of the prefab's openings.
        for (int i = 0; i < 4; i++)
        {
            Vector3 pos = fLandInfo.GetDirLandPos(i, GameManager.Instance.SceneManager_TD?.currentMission);

            if (!LandManager.Instance.emptyPosForPirate.Contains(pos) &&
                !LandManager.Instance.posLandDict.ContainsKey(pos))
            {
                LandManager.Instance.emptyPosForPirate.Add(pos);
            }
        }
    }

    public void UpdateBridgeData(FBridgeInfo bridgeInfo)
    {
        LandManager.Instance.posBridgeDict.AddOrEdit(bridgeInfo.CenterPos, bridgeInfo);
    }

    /// <summary>
    /// Returns null when there is no parent. A preset bridge at the same midpoint wins, and the
    /// last matching preset takes effect. Otherwise the method tries each prefab of matching
    /// orientation at sliding pivots and picks a random one that connects. If none connects, the
    /// returned bridge has no prefab set. In every non-null case, both lands are linked to each
    /// other and to the bridge.
    /// </summary>
    private FBridgeInfo SetupBridgeBetweenLands(FLandInfo tempLand, FLandInfo closeLand)
    {
        if (closeLand == null)
        {
            return null;
        }
        
        FBridgeInfo fBridgeInfo = new FBridgeInfo();
        Vector3 centerPos = (closeLand.CenterPos + tempLand.CenterPos) * 0.5f;
        // For side-by-side lands this is a unit vector along one axis that points from the new
        // land to its parent.
        Vector3 dir = (closeLand.CenterPos - tempLand.CenterPos).normalized;

        List<BridgeInfoBasic> bridgeInfos = GameManager.Instance.SceneManager_TD.BridgePrefabList;
        List<FBridgeInfo> availBridgeInfo = new List<FBridgeInfo>();
        
        foreach (var p in presetBridges)
        {
            if (p.CenterPos == centerPos)
            {
                fBridgeInfo.CenterPos = centerPos;
                fBridgeInfo.PivotPos = p.PivotPos;
                fBridgeInfo.bridgePrefabPath = p.bridgePrefabPath;
            }
        }

        if (string.IsNullOrWhiteSpace(fBridgeInfo.bridgePrefabPath))
        {
            foreach (BridgeInfoBasic bridgeInfo in bridgeInfos)
            {
                // An ud prefab fits only a vertical link, where dir.x is 0. Any other prefab fits
                // only a horizontal link, where dir.y is 0.
                if ((!bridgeInfo.ud || dir.x == 0) && (bridgeInfo.ud || dir.y == 0))
                {
                    // Slides the pivot along the axis that crosses the link, given by the flipped
                    // absolute dir. Example: dir (0,1,0) gives axis (1,0,0). A prefab with 3
                    // availPos tries j = 0..2, putting pivots at centre x-2, x-1 and x.
                    for (int j = 0; j < 6 - bridgeInfo.availPos.Count; j++)
                    {
                        Vector3 pivotPos = centerPos - (dir.GetV3XYFlip().Abs()) * 2;
                        pivotPos += dir.GetV3XYFlip().Abs() * j;

                        FBridgeInfo bridgeInfoTemp = new FBridgeInfo
                        {
                            bridgePrefab = bridgeInfo,
                            PivotPos = pivotPos,
                            CenterPos = centerPos
                        };

                        if (MissionManager.IsConnecting(tempLand, closeLand, bridgeInfoTemp))
                        {
                            availBridgeInfo.Add(bridgeInfoTemp, bridgeInfo.availPos.Count);
                        }
                    }
                }
            }

            if (availBridgeInfo.Count > 0)
            {
                fBridgeInfo = availBridgeInfo.RandomItem();
            }
            
        }
        // Bridge ids are the bridge count plus 1000, which keeps them apart from land ids; land
        // ids count up from 0 with posLandDict.
        fBridgeInfo.id = LandManager.Instance.posBridgeDict.Count + 999 + 1;
        
        fBridgeInfo.connectedLands.Add(closeLand);
        fBridgeInfo.connectedLands.Add(tempLand);
        tempLand.connectedLands.Add(closeLand);
        closeLand.connectedLands.Add(tempLand);

        return fBridgeInfo;
    }

    /// <summary>
    /// Picks the next land: a random open neighbour of currentLands that lies inside the map and
    /// passes landConditions and the narrow-land rule. It prefers positions in connectableEmptyPos
    /// and needs a prefab that opens back toward the parent. A preset at the exact position is
    /// returned at once and skips all filtering. When every candidate is rejected, the rejected
    /// candidate farthest from the centre is reused with a repaired parent. Returns null only when
    /// there were no candidates at all.
    /// </summary>
    private FLandInfo GetAvailableLandInfo(List<FLandInfo> currentLands)
    {
        List<FLandInfo> optionalsLandInfo = new List<FLandInfo>();
        HashSet<Vector3> availPos = LandManager.Instance.connectableEmptyPos;
        FMission fMission = GameManager.Instance.SceneManager_TD?.currentMission;

        //map bound
        Vector3 landDist = LandManager.Instance.LandDist;

        Bounds mapBound = new Bounds(
            new Vector3(0.5f, 0.5f),
            new Vector3(landDist.x * maxLandCount.x, landDist.y * maxLandCount.y)
        );

        foreach (var land in currentLands)
        {
            foreach (var dir in land.landPrefab.AvailEmptyDir)
            {
                Vector3 pos = land.GetDirLandPos((int)dir, fMission);
                    if (mapBound.Contains(pos) && currentLands.Find(f => f.CenterPos == pos) == null)
                    {
                   
                    // id is the next land index, and parentLandDir is the side of the new land
                    // that faces its parent.
                    FLandInfo temp = new FLandInfo()
                    {
                        id = LandManager.Instance.posLandDict.Count,
                        parentLandInfo = land,
                        parentLandDir = ((int)dir).OppositeDir(),
                        CenterPos = pos,
                        DistToCenter = land.DistToCenter + 1
                    };

                    foreach (var p in presetLands)
                    {
                        // A preset must also carry the next id and either face the parent or use
                        // EDir.All. A position-free preset (x >= 999) only copies its data onto
                        // the candidate, which still goes through filtering. An exact-position
                        // preset is returned at once.
                        if (p.CenterPos == pos || p.CenterPos.x >= 999)
                        {
                            if (p.id == LandManager.Instance.posLandDict.Count &&
                                (p.parentLandDir == EDir.All || p.parentLandDir == ((int)dir).OppositeDir()))
                            {
                                temp.landPrefabPath = p.landPrefabPath;
                                temp.bNoBarrier = p.bNoBarrier;
                                // 复制字典，避免之后修改影响预设数据
                                temp.PosPropDict = p.PosPropDict.ToDictionary(x => x.Key, x => x.Value);
                                temp.PosLandMarkDict = p.PosLandMarkDict.ToDictionary(x => x.Key, x => x.Value);

                                if (p.CenterPos == pos)
                                {
                                    return temp;
                                }
                            }
                        }
                    }

                    optionalsLandInfo.Add(temp);
                }
            }
        }

        //constraint condition
        List<FLandInfo> robustLand = new List<FLandInfo>();
        // Loops backwards because rejected candidates are removed from the list.
        for (int i = optionalsLandInfo.Count - 1; i >= 0; i--)
            {
            FLandInfo landInfo = optionalsLandInfo[i];

            foreach (var conditionNode in landConditions)
            {
                if (!conditionNode.IsLandSatisfied(landInfo))
                {
                    optionalsLandInfo.Remove(landInfo);
                    robustLand.Add(landInfo);
                    break;
                }
            }

            foreach (FLandInfo temp in currentLands)
            {
                foreach (var dir in temp.landPrefab.AvailEmptyDir)
                {
                    // Rejects a candidate that would fill an open, non-parent side of a land with
                    // at most two openings, unless that land is the candidate's own parent.
                    if (dir != temp.parentLandDir && temp.landPrefab.AvailEmptyDir.Count <= 2 &&
                        temp.GetDirLandPos((int)dir) == landInfo.CenterPos &&
                        landInfo.parentLandInfo != temp)
                    {
                        optionalsLandInfo.Remove(landInfo);
                        robustLand.Add(landInfo);
                        break;
                    }
                }

                if (robustLand.Contains(landInfo))
                {
                    break;
                }
            }
        }

        if (optionalsLandInfo.Count > 0)
        {
            // Prefers candidates already in connectableEmptyPos. If none of them are, all
            // survivors stay.
            List<FLandInfo> tempInfos = new List<FLandInfo>();
            foreach (var f in optionalsLandInfo)
            {
                if (availPos.Contains(f.CenterPos))
                {
                    tempInfos.Add(f);
                }
            }

            if (tempInfos.Count > 0)
            {
                optionalsLandInfo = tempInfos;
            }
        }

        if (optionalsLandInfo.Count == 0)
        {
            // Fallback: take the rejected candidate farthest from the centre, or the first one on
            // ties. If its parent cannot connect to the spot, the first registered land that can
            // becomes its parent, and parentLandDir is recomputed from that land. The prefab is
            // chosen afresh while ignoring blacklistLands, with prefab 1 as a last resort.
            FLandInfo errorLand = robustLand.OrderByDescending(l => l.DistToCenter).FirstOrDefault();
            if (errorLand == null)
            {
                return null;
            }
            if (!LandManager.IsPosConnectableToLand(errorLand.parentLandInfo, errorLand.CenterPos))
            {
                foreach (FLandInfo fLand in LandManager.Instance.posLandDict.Values)
                {
                    if (LandManager.IsPosConnectableToLand(fLand, errorLand.CenterPos))
                    {
                        EDir newPlrDir = (errorLand.CenterPos - fLand.CenterPos).GetDirByVector3();
                        errorLand.parentLandInfo = fLand;
                        errorLand.parentLandDir = ((int)newPlrDir).OppositeDir();
                        break;
                    }
                }
            }

            List<LandInfoBasic> optionalsLandPrefabs = new List<LandInfoBasic>();
            for (int i = 1; i < GameManager.Instance.SceneManager_TD.LandPrefabsList.Count; i++)
            {
                LandInfoBasic landPrefab = GameManager.Instance.SceneManager_TD.LandPrefabsList[i];
                if (landPrefab.AvailEmptyDir.Contains(errorLand.parentLandDir))
                {
                    optionalsLandPrefabs.Add(landPrefab);
                }
            }

            errorLand.landPrefab = optionalsLandPrefabs.RandomItem();
            if (errorLand.landPrefab == null)
            {
                errorLand.landPrefab = GameManager.Instance.SceneManager_TD.LandPrefabsList[1];
            }

            print("all pos are not available at id: " + errorLand.id);
            return errorLand;
        }

        foreach (FLandInfo optionalLandInfo in optionalsLandInfo)
        {
            List<LandInfoBasic> result = new List<LandInfoBasic>();

            //选择landType
            for (int i = 1; i < GameManager.Instance.SceneManager_TD.LandPrefabsList.Count; i++)
            {
                LandInfoBasic landPrefab = GameManager.Instance.SceneManager_TD.LandPrefabsList[i];

                if (blacklistLands.Contains(landPrefab))
                {
                    continue;
                }

                // avalCount starts at the prefab's opening count. It drops for each opening that
                // leads to an existing land, or to an empty spot boxed in on its other three
                // sides. The parent side leads to the parent, which drops the count by one.
                // Example: a prefab opening toward the parent and up, where the upper spot has a
                // free side, keeps 1 and is accepted. A dead end that opens only toward the parent
                // falls to 0 and is rejected.
                int avalCount = landPrefab.AvailEmptyDir.Count;

                //与currentLands理解陆地冲突
                foreach (var dir in landPrefab.AvailEmptyDir)
                {
                    if (currentLands.Find(l => l.CenterPos == optionalLandInfo.GetDirLandPos((int)dir)) != null)
                    {
                        avalCount--;
                    }
                    else
                    {
                        bool free = false;
                        // j runs over the four directions from the neighbour, skipping the one
                        // that points back to the candidate.
                        for (int j = 0; j < 4; j++)
                        {
                            if (dir != j.OppositeDir() && currentLands.Find(l =>
                                    l.CenterPos == optionalLandInfo.GetDirLandPos((int)dir) +
                                    Vector3.Scale(GameManager.Instance.FourDir[j], landDist)) == null)
                            {
                                free = true;
                                break;
                            }
                        }

                        if (!free)
                        {
                            avalCount--;
                        }
                    }
                }

                //选择landType
                if (landPrefab.AvailEmptyDir.Contains(optionalLandInfo.parentLandDir) && avalCount >
                    0
                   )
                {
                    result.Add(landPrefab);
                }
            }

            // A prefab that is already set is kept. A prefab is chosen for every candidate even
            // though only one is returned, and each choice advances Random.
            if (optionalLandInfo.landPrefab == null)
            {
                optionalLandInfo.landPrefab = result.RandomItem();
            }

            if (optionalLandInfo.landPrefab == null)
            {
                optionalLandInfo.landPrefab = GameManager.Instance.SceneManager_TD.LandPrefabsList[1];
            }
        }

        return optionalsLandInfo.RandomItem();
    }

    /// <summary>
    /// Fills land.PosPropDict with one entry per prefab position, then places installations,
    /// black-dot props and barrier blocks using Unity's Random. Positions present in
    /// PosLandMarkDict are kept out of PosPropDict and out of the blue-dot picks, so a marked
    /// position holds no prop. landPrefab and PosLandMarkDict must be set beforehand.
    /// </summary>
    public void SetupLandMarkAndLandProp(FLandInfo land)
    {
        FMission fMission = GameManager.Instance.SceneManager_TD.currentMission;

        if (land.PosPropDict == null)
        {
            land.PosPropDict = new Dictionary<Vector3, EPropId>();
        }

        //chche select prop 
        Dictionary<Vector3, EPropId> posPropCache = new Dictionary<Vector3, EPropId>();

        // Props already on the land, such as ones copied from a preset, are set aside and
        // re-applied after the dictionary is rebuilt.
        foreach (KeyValuePair<Vector3, EPropId> pair in land.PosPropDict)
        {
            posPropCache.Add(pair.Key, pair.Value);
        }

        //unify dict
        land.PosPropDict.Clear();

        foreach (Vector3 pos in land.landPrefab.LandPos)
        {
            if (land.PosLandMarkDict.ContainsKey(pos))
            {
                continue;
            }

            land.PosPropDict.Add(pos, EPropId.none);
        }

        // Picks one random position per cached prop. Entries with x of 999 or more are moved onto
        // these positions, each used once through RemoveRandom. Entries below 999 keep their own
        // position.
        List<Vector3> posList = land.PosPropDict.Keys.ToList().RandomItems(posPropCache.Count, false);
        foreach (KeyValuePair<Vector3, EPropId> pair in posPropCache)
        {
            if (pair.Key.x < 999)
            {
                land.PosPropDict.AddOrEdit(pair.Key, pair.Value);
            }
            else
            {
                land.PosPropDict.AddOrEdit(posList.RemoveRandom(), pair.Value);
            }
        }

        //trap, installation landProps 储存的东西，读一个放一个
        EPropId preInstallation = EPropId.none;
        EPropId enemyInstallation = EPropId.none;
        // Lands from waves beyond TotalWaveCount get no installations.
        if (land.spawnWave <= fMission.TotalWaveCount)
        {
            float installationPssblt = fMission.selectedLevelPreset.installationPssblt;
            installationPssblt += GameManager.Instance.installationPssbltyOffset.Value;
            float enemyInstallationPssblt = fMission.selectedLevelPreset.enemyInstallationPssblt;


            // A fixed installation for the wave replaces the random roll. Otherwise the chance is
            // the preset value plus the global offset.
            if (fMission.selectedLevelPreset.waveFixInstallationDict.ContainsKey(land.spawnWave))
            {
                preInstallation = fMission.selectedLevelPreset.waveFixInstallationDict[land.spawnWave];
            }
            else if (Random.value < installationPssblt)
            {
                preInstallation = fMission.selectedLevelPreset.installationPool.RandomItem();
            }

            if (Random.value < enemyInstallationPssblt)
            {
                enemyInstallation = fMission.selectedLevelPreset.enemyInstallationPool.RandomItem();
            }
        }


        //BlueDotPosList 设施生成的点位
        List<Vector2> blueDotForPreInstallation = land.landPrefab.BlueDotPosList.RandomItems(3, false);

        foreach (Vector3 pos in land.PosLandMarkDict.Keys)
        {
            blueDotForPreInstallation.Remove(pos);
        }

        if (preInstallation != EPropId.none && blueDotForPreInstallation.Count > 0)
        {
            land.PosLandMarkDict[blueDotForPreInstallation.RemoveFirst()] = preInstallation;
        }

        // Enemy installations are placed only after the starting lands have spawned, so the
        // starting group never gets one. The roll above still consumes Random either way.
        if (enemyInstallation != EPropId.none && blueDotForPreInstallation.Count > 0 &&
            LandManager.spawnedInitLand)
        {
            land.PosLandMarkDict[blueDotForPreInstallation.RemoveFirst()] = enemyInstallation;
        }

        foreach (var pos in land.landPrefab.BlackDotPosList)
        {
            // Both the roll and the pool pick run for every black dot, whether or not a prop is
            // placed, so the Random sequence does not depend on the outcome. The flag is true when
            // the position holds no prop yet.
            bool prespawnPssblt = Random.value < fMission.selectedLevelPreset.prespawnedBdPssblt;
            EPropId blackDotInstallation = fMission.selectedLevelPreset.prespawnedBdPool.RandomItem();
            bool positionOccupiedByInit = (!land.PosPropDict.ContainsKey(pos) ||
                                           land.PosPropDict[pos] == EPropId.none);
            if (prespawnPssblt && positionOccupiedByInit && !land.PosLandMarkDict.ContainsKey(pos))
            {
                land.PosPropDict.AddOrEdit(pos, blackDotInstallation);
            }
        }

        // Starting lands, and any preset with bNoBarrier, skip barrier blocks entirely.
        if (land.bNoBarrier)
        {
            return;
        }
        //randomly select 2 potential barrierBlock position in dictionary
        List<Vector3> potentialBarrierBlockSpawnPointsForLandInstallation =
            land.PosPropDict.Keys.ToList().RandomItems(2, false);

        //anything in this dictionary will be spawned as barrierBlock if there's no prop on position
        List<EPropId> barrierBlocks = new List<EPropId>()
        {
            EPropId.pi_roadBlock_n, EPropId.pi_roadBlock31_n, EPropId.pi_roadBlock13_n, EPropId.pi_roadBlock12_n,
            EPropId.pi_roadBlock21_n, EPropId.pi_roadBlock22_n
        };

        //foreach unselected position
        foreach (var position in potentialBarrierBlockSpawnPointsForLandInstallation)
        {
            //select 1 barrierBlock randomly
            EPropId barrierBlock = barrierBlocks.RandomItem();

            //读取预制体的宽和高
            Building building = PropManager.GetProp(barrierBlock)?.GetComponent<Building>();

            // Every cell of the block's width-by-height footprint must exist in PosPropDict and be
            // empty. Once a cell fails, barrierBlock becomes none and stays none. Example: a 2 by
            // 1 block at (3,4) checks (3,4) and (4,4). With no Building component, the footprint
            // is not checked.
            if (building)
            {
                for (int d = 0; d < building.GetWidthHeight().x; d++)
                {
                    for (int i = 0; i < building.GetWidthHeight().y; i++)
                    {
                        Vector3 temp = position + new Vector3(d, i);
                        barrierBlock = (land.PosPropDict.ContainsKey(temp) && land.PosPropDict[temp] == EPropId.none)
                            ? barrierBlock
                            : EPropId.none;
                    }
                }
            }

            //if this position is available to spawn the 'barrierBlock'
            if (barrierBlock != EPropId.none)
            {
                land.PosPropDict[position] = barrierBlock;
            }
        }
    }

    /// <summary>
    /// Returns LandManager's live queue rather than a copy, so a caller's changes to it affect what
    /// is spawned.
    /// </summary>
    public List<FLandInfo> GetLandsToSpawn()
    {
        return MLandManager.landInfoWaitForSpawn;
    }
}
