/*
 * Strikes thunder repeatedly on every land whose id is above 1, avoiding cells covered by a torch
 * building. Build events keep the torch list in step with placement and removal. SetUpLands waits
 * for the land to initialise, starts one strike loop per land, and then, once pi_torch_end exists,
 * adds the torches already placed. Each loop stops when the game is over or this object is
 * destroyed, since every coroutine is cancelled with this game object.
 */
using System.Collections.Generic;
using MEC;
using UnityEngine;
using Random = UnityEngine.Random;

public class SpawnThunder : MonoBehaviour
{
    public Vector2 spawnIntervalRange = new Vector2(6, 9);
    public GameObject thunderPrefab;
    public FAtkParam atkPrm;
    /// <summary>
    /// Shared by all strike loops. No strike lands in the square around each torch, sized by its
    /// LandBuffBoard range.
    /// </summary>
    protected List<Transform> allTorch = new List<Transform>();

    void Start()
    {
        //All torch do not use thunder
        BuildManager.Instance.OnEndBuild += OnEndBuild;
        BuildManager.Instance.OnRemoveBuild += OnRemoveBuild;
        //Spawn Thunder
        Timing.RunCoroutine(SetUpLands().CancelWith(gameObject));
    }

    private void OnDestroy()
    {
        BuildManager.Instance.OnEndBuild -= OnEndBuild;
        BuildManager.Instance.OnRemoveBuild -= OnRemoveBuild;
    }

    void OnEndBuild(Building bd)
    {
        //已经摆放的建筑加入塔名单
        if (bd && PropManager.IsTorch(bd.id))
        {
            allTorch.AddNew(bd.transform);
        }
    }

    void OnRemoveBuild(Building bd, bool bReturnMat)
    {
        //移除建筑出名单
        if (bd && PropManager.IsTorch(bd.id))
        {
            allTorch.TryRemove(bd.transform);
        }
    }

    IEnumerator<float> SetUpLands()
    {
        //先等地块加载出来
        yield return Timing.WaitUntilTrue(() => LandManager.Instance.initCompleted);
        //生成Thunder
        foreach (var pair in LandManager.Instance.posLandDict)
        {
            if (pair.Value.id > 1)
            {
                Timing.RunCoroutine(SpawnThunderOnLand(pair.Key).CancelWith(gameObject));
            }
        }

        // Once pi_torch_end is placed, adds the torches present, leaving pi_torch_end itself out
        // of the list.
        yield return Timing.WaitUntilTrue(() => BuildManager.Instance.PlacedBuildingsList.Find(b => b.id == EPropId.pi_torch_end) != null);
        foreach (Building bd in BuildManager.Instance.PlacedBuildingsList)
        {
            if (PropManager.IsTorch(bd.id) && bd.id != EPropId.pi_torch_end)
            {
                allTorch.AddNew(bd.transform);
            }
        }
    }


    IEnumerator<float> SpawnThunderOnLand(Vector3 landCenterPos)
    {
        while (GameManager.Instance.SceneManager_TD && !GameManager.Instance.SceneManager_TD.bGameOver)
        {
            // Random.Range on floats includes both ends, so with the default range each land gets
            // a strike every 6 to 9 seconds.
            yield return Timing.WaitForSeconds(Random.Range(spawnIntervalRange.x, spawnIntervalRange.y));

            Vector3 bound = LandManager.Instance.LandDist;
            Vector3 extension = LandManager.Instance.BridgeSize;
            bool bLeftDown = true;
            List<Vector2> posAvail = new List<Vector2>(), posDry = new List<Vector2>();
            // bLeftDown is always true, so the scan covers the land plus the bridge extension on
            // each axis.
            for (int x = 0; x < bound.x + (bLeftDown ? extension.x : -extension.x); x++)
            {
                for (int y = 0; y < bound.y + (bLeftDown ? extension.y : -extension.y); y++)
                {
                    //检查是否有torch可以罩住
                    bool bOk = true;
                    // Cell centres around landCenterPos. With bound.x 10 and extension.x 2 there
                    // are 12 columns; x runs 0..11, giving offsets from -5.5 to 5.5.
                    Vector3 v3Pos = landCenterPos + new Vector3(x - (bound.x + (bLeftDown ? extension.x : -extension.x)) * 0.5f + 0.5f,
                        y - (bound.y + (bLeftDown ? extension.y : -extension.y)) * 0.5f + 0.5f);
                    foreach (Transform torch in allTorch)
                    {
                        float range = torch.GetComponent<LandBuffBoard>().range;
                        // The torch's square is centred half a unit below the torch on y.
                        if (Mathf.Abs(v3Pos.x - torch.position.x) < range && Mathf.Abs(v3Pos.y - torch.position.y + 0.5f) < range)
                        {
                            bOk = false;
                            break;
                        }
                    }

                    if (!bOk) continue;
                    posAvail.AddNew(v3Pos);
                    // Cells whose tag is not Land, Snow or -1, and that are not the centre, form a
                    // preferred subset.
                    if (LandManager.Instance.GetCellTag(v3Pos) != (int)ELayer.Land && LandManager.Instance.GetCellTag(v3Pos) != (int)ELayer.Snow && LandManager.Instance.GetCellTag(v3Pos) != -1 && v3Pos != landCenterPos)
                    {
                        posDry.AddNew(v3Pos);
                    }
                }
            }

            if (posAvail.Count > 0)
            {
                // A preferred cell is used when one exists; otherwise any uncovered cell is used.
                // If every cell is covered, nothing spawns this round.
                Vector2 v3SpawnPos = posAvail.RandomItem();
                if (posDry.Count > 0)
                {
                    v3SpawnPos = posDry.RandomItem();
                }

                Transform bd = GameManager.Instance.Spawn(thunderPrefab, v3SpawnPos);
                // The position is set again after spawning, and setup gives the strike this
                // spawner's transform and atkPrm.
                bd.transform.position = v3SpawnPos;
                bd.GetComponent<AttackProp>()?.SetupAllProp(transform, atkPrm, null, default, null, null);
            }
        }
    }
}
