/*
 * Commander lets a barrack with at least one active servant pull nearby barracks of a different
 * kind onto the rally flag and give every rally-flag follower a commander buff. Build-finished,
 * build-removed, follower-added, follower-removed, servant-death and servant-revival events all
 * lead into a range scan, buff grant or reset. Two dictionaries are shared state: one keeps each
 * redirected barrack's former follow target, and the other keeps the exact buff instance given to
 * each follower. Together they let disabling, removal or losing the last servant undo everything
 * that was applied.
 */
using Framework.Physics;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Commander : MonoBehaviour
{
    /// <summary>
    /// Redirected barrack mapped to its followFlagId before the redirect, so ResetBarrackFollowID
    /// and OnRemoveBuild can restore it; a key here also stops a second redirect.
    /// </summary>
    Dictionary<CraftBarrack, EPropId> originFollowID = new Dictionary<CraftBarrack, EPropId>();
    /// <summary>
    /// Follower's BuffComponent mapped to the FBuff that AddBuff returned, so that exact instance
    /// can be removed later.
    /// </summary>
    Dictionary<BuffComponent, FBuff> addedBuffsDict = new Dictionary<BuffComponent, FBuff>();

    /// <summary>
    /// Side length of the square area that UpdateBarrackInRange searches around this building.
    /// </summary>
    public float modFollowIDRange;
    CraftBarrack mBarrack;
    /// <summary>
    /// Value of the commander buff added to each follower.
    /// </summary>
    public float buffVal;

    private void OnEnable()
    {
        mBarrack = GetComponent<CraftBarrack>();
        BuildManager.Instance.OnEndBuild += OnEstablished;
        BuildManager.Instance.OnRemoveBuild += OnRemoveBuild;
        BuildManager.Instance.OnAddRallyFlagFollower += OnAddRallyFlagFollower;
        BuildManager.Instance.OnRemoveRallyFlagFollower += OnRemoveRallyFlagFollower;
        mBarrack.OnServantDie += HandleLastServant;
        mBarrack.OnServantRivive += UpdateOnRevive;
    }

    private void OnDisable()
    {
        // Buffs and follow IDs are restored before unsubscribing, so no follower keeps a buff that
        // this component can no longer remove.
        RemoveBuffFromAllRallyFlagFollower();
        ResetBarrackFollowID();
        BuildManager.Instance.OnEndBuild -= OnEstablished;
        BuildManager.Instance.OnRemoveBuild -= OnRemoveBuild;
        BuildManager.Instance.OnAddRallyFlagFollower -= OnAddRallyFlagFollower;
        BuildManager.Instance.OnRemoveRallyFlagFollower -= OnRemoveRallyFlagFollower;
        mBarrack.OnServantDie -= HandleLastServant;
        mBarrack.OnServantRivive -= UpdateOnRevive;
    }

    public void OnEstablished(Building building)
    {
        if (building)
        {
            if (building == GetComponent<Building>())
            {
                UpdateBarrackInRange();
                AllRallyFlagFollowerAddBuff();
            }
            else if(mBarrack.containServants.Where(s=> s.gameObject.activeSelf).Count() > 0)
            {
                UpdateBarrackInRange();
            }
        }
    }

    void OnRemoveBuild(Building building, bool bReturnMat)
    {
        // Handles one building being removed, so neither dictionary keeps a removed barrack or its
        // buff record.
        CraftBarrack barrack = building?.GetComponent<CraftBarrack>();
        BuffComponent buffCom = building?.GetComponent<BuffComponent>();
        if (barrack && originFollowID.ContainsKey(barrack))
        {
            barrack.followFlagId = originFollowID[barrack];
            // A barrack that followed nothing before the redirect is taken off the follower list
            // again.
            if (barrack.followFlagId == EPropId.none)
            {
                BuildManager.Instance.RemoveFollowRallyFlagBarrack(barrack);
            }
            originFollowID.Remove(barrack);
        }

        if (buffCom && addedBuffsDict.ContainsKey(buffCom))
        {
            buffCom.RemoveBuff(addedBuffsDict[buffCom]);
            addedBuffsDict.Remove(buffCom);
        }
    }

    public void UpdateBarrackInRange()
    {
        // Searches a box centered on this building with side modFollowIDRange on each axis.
        var ret = EasyPhysics.OverlapBoxAll(transform.GetCenter(), Vector2.one * modFollowIDRange, 0, 4194304);
        foreach (var item in ret)
        {
            if (item)
            {
                CraftBarrack craftBarrack = item?.GetComponent<CraftBarrack>();
                // Barracks of the same kind as this one are skipped, which includes this building
                // itself, as are barracks already redirected.
                if (craftBarrack &&
                    !PropManager.IsSameKind(craftBarrack.GetComponent<Building>().id, GetComponent<Building>().id) &&
                    !originFollowID.ContainsKey(craftBarrack))
                {
                    originFollowID.Add(craftBarrack, craftBarrack.followFlagId);
                    craftBarrack.followFlagId = EPropId.pi_rallyFlag;
                    BuildManager.Instance.AddFollowRallyFlagBarrack(craftBarrack);
                }
            }
        }
        // The result collection is handed back to EasyPhysics after the loop, so ret must not be
        // read after this line.
        EasyPhysics.Release(ret);
    }

    public void UpdateOnRevive(Servant servant)
    {
        // Reapply only when at most one servant is active, meaning the barrack has just come back
        // from having none. With two or more active, the earlier redirects and buffs were never
        // reset, because HandleLastServant resets only at zero.
        if (mBarrack.containServants.Where(s => s.gameObject.activeSelf).Count() <= 1)
        {
            UpdateBarrackInRange();
            AllRallyFlagFollowerAddBuff();
        }
    }

    public void HandleLastServant(Servant servant)
    {
        // Everything is reset only when the last active servant dies.
        if(mBarrack.containServants.Where(s => s.gameObject.activeSelf).Count() == 0)
        {
            ResetBarrackFollowID();
            RemoveBuffFromAllRallyFlagFollower();
        }
    }

    public void ResetBarrackFollowID()
    {
        foreach (var item in originFollowID)
        {
            item.Key.followFlagId = item.Value;
            if (item.Key.followFlagId == EPropId.none)
            {
                BuildManager.Instance.RemoveFollowRallyFlagBarrack(item.Key);
            }
        }
        // Cleared after the loop, because the dictionary cannot be changed while it is being
        // enumerated.
        originFollowID.Clear();
    }

    public void AllRallyFlagFollowerAddBuff()
    {
        foreach (var item in BuildManager.Instance.FollowRallyFlagBarrack)
        {
            BuffComponent buffComp = item.GetComponent<BuffComponent>();
            // The key check keeps repeated calls from stacking a second commander buff on the same
            // follower.
            if (!addedBuffsDict.ContainsKey(buffComp))
            {
                // Buff duration is 999 with a 0 fourth argument and a default hit info.
                addedBuffsDict.Add(buffComp, buffComp.AddBuff(EBuffId.bf_commander, buffVal, 999f, 0f, default(FHitInfo)));
            }
        }
    }

    public void OnAddRallyFlagFollower(Building building)
    {
        // Followers that join while no servant is active get no buff until UpdateOnRevive or
        // OnEstablished runs AllRallyFlagFollowerAddBuff.
        if (mBarrack.containServants.Where(s => s.gameObject.activeSelf).Count() > 0)
            AllRallyFlagFollowerAddBuff();
    }

    private void OnRemoveRallyFlagFollower(Building buildComp)
    {
        BuffComponent buffComp = buildComp?.GetComponent<BuffComponent>();
        if (buffComp && addedBuffsDict.ContainsKey(buffComp))
        {
            buffComp.RemoveBuff(addedBuffsDict[buffComp]);
            addedBuffsDict.Remove(buffComp);
        }
    }

    public void RemoveBuffFromAllRallyFlagFollower()
    {
        foreach (var item in addedBuffsDict)
        {
            item.Key.RemoveBuff(item.Value);
        }
        addedBuffsDict.Clear();
    }
}
