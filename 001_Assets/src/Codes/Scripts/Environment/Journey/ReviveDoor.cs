/*
 * Runs a building that revives servants in placed barracks for a coin cost. On establishment, it
 * reads its cooldown and revive limit from installation data. An interaction charges the cost,
 * signals that the installation was used, and plays an activation animation that returns to a
 * looping idle when it completes.
 */
using Spine;
using Spine.Unity;
using UnityEngine;

public class ReviveDoor : Interactable
{
    public int cost;
    public int reviveNum = 1;

    #region PropertyEx

    protected Building thisBuilding;
    protected SkeletonAnimation skeleAnim;
    public string idleAnimName;
    public string activeAnimName;

    #endregion

    #region Basic

    public override void OnEnable()
    {
        base.OnEnable();
        if (!thisBuilding)
        {
            thisBuilding = GetComponent<Building>();
        }

        thisBuilding.OnEstablished += OnEstablished;
    }

    public override void OnDisable()
    {
        base.OnDisable();
        thisBuilding.OnEstablished -= OnEstablished;
    }

    /// <summary>
    /// The cooldown is written as a fixed pass-time interval, and reviveNum is replaced by the
    /// installation's data value.
    /// </summary>
    private void OnEstablished()
    {
        ReviveDoorData rdd = (ReviveDoorData)CraftManager.Instance.InstallationDatasDict[thisBuilding.id];
        float cd = rdd.cd;
        (GetComponent<AIController>().ActionRequirementList[0].requirements[1] as AIRequirePassTime).IntervalRange =
            new Vector2(cd, cd);
        
        reviveNum = rdd.reviveNum;
    }

    #endregion

    public override int GetPrice(Transform btn = null)
    {
        return cost;
    }

    public override string GetInfo(Transform btn = null)
    {
        // The base info text receives reviveNum as its first placeholder.
        return string.Format(base.GetInfo(btn), reviveNum);
    }

    public override void OnInteract(Transform btn = null)
    {
        canInteract = false;
        int reviveCount = 0;
        // The limit is checked before each barrack, so one barrack's whole return is added. With
        // reviveNum 1, a first barrack reviving 3 makes the count 3 and the loop stops.
        foreach (Building building in BuildManager.Instance.PlacedBuildingsList)
        {
            if (reviveCount >= reviveNum)
            {
                break;
            }

            if (building.GetComponent<CraftBarrack>())
            {
                reviveCount += building.GetComponent<CraftBarrack>().ReviveAllServant(false);
            }
        }

        PlayerController.Instance.CostCoin(GetPrice(btn));
        EndInteract();

        GameManager.Instance.SceneManager_TD.OnUseInstallation?.Invoke(thisBuilding.id);
        if (!skeleAnim)
        {
            skeleAnim = GetComponent<SkeletonAnimation>();
        }

        if (skeleAnim)
        {
            skeleAnim.AnimationState.SetAnimation(0, activeAnimName, false);
            // The completion handler is subscribed on every activation and removes itself once the
            // activation animation ends.
            skeleAnim.AnimationState.Complete += AnimationState_Complete;
        }
    }

    private void AnimationState_Complete(TrackEntry trackEntry)
    {
        if (trackEntry.Animation.Name == activeAnimName)
        {
            skeleAnim.AnimationState.Complete -= AnimationState_Complete;
            skeleAnim.AnimationState.SetAnimation(0, idleAnimName, true);
        }
    }
}
