/*
 * A building prop that pays out coins and then removes itself once enough buildings have been
 * placed on its land. On establish, it reads the reward and an offset from the installation data,
 * and sets the threshold to half the land's available positions plus that offset. After each build
 * ends, it counts placed buildings on the same land and compares that count with the threshold.
 */
using UnityEngine;
using UnityEngine.Events;
using Spine.Unity;
using Spine;

public class LandFillReward : Interactable
{
    [Tooltip("范围")] public float range = 2;
    [Tooltip("奖励数量")] public int rewardNum = 10;
    protected Building building;
    protected LandBuffDetector detector;
    protected int requireBdNum = 1;
    #region Event Func
    /// <summary>
    /// Start runs after OnEnable, so building is already set here.
    /// </summary>
    protected void Start()
    {
        BuildManager.Instance.OnEndBuild += EndBuild;
        if (!detector)
        {
            detector = GetComponentInChildren<LandBuffDetector>();
        }
        if (building.OnLand != null)
        {
            detector.transform.position = building.OnLand.CenterPos;
        }
        // The detector is scaled to twice the range, as in LandBuffBoard.
        detector.transform.localScale = Vector2.one * 2 * range;
    }
    protected void OnDestroy()
    {
        BuildManager.Instance.OnEndBuild -= EndBuild;
    }

    public override void OnEnable()
    {
        base.OnEnable();
        if (!building)
        {
            building = GetComponent<Building>();
        }
        building.OnEstablished += OnEstablished;
    }

    public override void OnDisable()
    {
        base.OnDisable();
        building.OnEstablished -= OnEstablished;
    }

    protected void OnEstablished()
    {
        if (building && building.OnLand != null)
        {
            LandFillRewardData data = (LandFillRewardData)CraftManager.Instance.InstallationDatasDict[building.id];
            // The list comes from a pool and is handed back right after it is counted.
            var list = LandManager.Instance.GetAllAvailableLandPosNonAlloc(building.OnLand);
            // For example, 7 available positions give floor(3.5) = 3 before the data offset is
            // added.
            requireBdNum = Mathf.FloorToInt(list.Count * 0.5f);
            LandManager.Instance.ReleaseGetAllAvailableLandPos(list);
            requireBdNum += data.requireBdNumOffset;
            rewardNum = data.rewardNum;
        }

    }
    #endregion
    #region API Func
    /// <summary>
    /// 获取交互信息
    /// </summary>
    public override string GetInfo(Transform btn = null)
    {
        // The info text has a placeholder for the required building count.
        return string.Format(base.GetInfo(btn), requireBdNum);
    }
    #endregion
    #region Sub Func
    private void EndBuild(Building buildComp)
    {
        if (buildComp && building && building.OnLand != null)
        {
            int fillNum = 0;
            foreach (var bd in BuildManager.Instance.PlacedBuildingsList)
            {
                if (bd.OnLand == building.OnLand)
                {
                    fillNum++;
                }
            }
            if (fillNum >= requireBdNum)
            {
                // Spawns rewardNum coins, passing 720 / rewardNum (72 for 10 coins), then removes
                // this building.
                ItemManager.Instance.SpawnItem(EPropId.misc_coin, transform.position, Vector3.up, rewardNum, 720f / rewardNum, 1);
                BuildManager.Instance.RemoveBuild(transform);
            }
        }
    }

    public override void OnInteract(Transform btn = null)
    {
        base.OnInteract(btn);
        EndInteract();
    }
    #endregion
}
