/*
 * A barrack-style installation that consumes assembly-item buildings placed on its land and
 * summons servants from them. After every build, EndBuild removes the matching buildings and adds
 * them to removeBdCount. Each full requireBdNum spawns a summonSv servant with a max-HP scale
 * buff, and the remainder carries over. On establishment, requireBdNum and the HP modifier come
 * from the prefab value plus installation-data offsets. The land-buff detector is centered on the
 * land and sized from range.
 */
using System.Collections.Generic;
using UnityEngine;
using Proxima.TD;

public class Stele : CraftBarrack
{
    public EPropId summonSv = EPropId.none;
    public float range = 2;
    protected Building building;
    protected LandBuffDetector detector;
    /// <summary>
    /// Default count, replaced on establishment.
    /// </summary>
    protected int requireBdNum = 3;
    /// <summary>
    /// Consumed buildings not yet turned into a servant; always kept below requireBdNum after a
    /// summon.
    /// </summary>
    [HideInInspector] public int removeBdCount;
    protected float maxHpMod= 1;
    protected Spine.Unity.SkeletonAnimation skeleAnim;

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

    protected override void Start()
    {
        base.Start();
        BuildManager.Instance.OnEndBuild += EndBuild;
        if (!detector)
        {
            detector = GetComponentInChildren<LandBuffDetector>();
        }
        if (building.OnLand != null)
        {
            detector.transform.position = building.OnLand.CenterPos;
        }
        if(!skeleAnim)
        {
            skeleAnim = GetComponent<Spine.Unity.SkeletonAnimation>();
        }
        if(skeleAnim)
        {
            skeleAnim.AnimationState.Complete += AnimationState_Complete;
        }
        // The scale is a diameter, so range 2 gives 4 units across.
        detector.transform.localScale = Vector2.one * 2 * range;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (skeleAnim)
        {
            skeleAnim.AnimationState.Complete -= AnimationState_Complete;
        }
    }

    private void AnimationState_Complete(Spine.TrackEntry trackEntry)
    {
        if(trackEntry.Animation.Name == "skill")
        {
            skeleAnim.AnimationState.SetAnimation(0, "idle", true);
        }
    }

    private void OnEstablished()
    {
        if (building && building.OnLand != null)
        {
            SteleData data = (SteleData)CraftManager.Instance.InstallationDatasDict[building.id];
            // The base is read from the prefab's component rather than this instance, so
            // establishing again does not stack the offset.
            requireBdNum = PropManager.GetProp(building.id).GetComponent<Stele>().requireBdNum;
            requireBdNum += data.requireBdNumOffset;
            maxHpMod = data.svMaxHpMod;
        }
    }

    void EndBuild(Building buildComp)
    {
        if (buildComp && building && building.OnLand != null)
        {
            // Matches are collected first so the removals happen outside the foreach over
            // PlacedBuildingsList.
            List<Transform> nextRemovedComps = new List<Transform>();
            foreach (var item in BuildManager.Instance.PlacedBuildingsList)
            {
                if(item.OnLand == building.OnLand && item.inCard != null && PropManager.IsAssemblyItem(item.inCard.id))
                {
                    nextRemovedComps.Add(item.transform);
                    // Plays the skill animation for each match; AnimationState_Complete returns to
                    // idle afterwards.
                    skeleAnim.AnimationState.SetAnimation(0, "skill", false);
                }
            }
            removeBdCount += nextRemovedComps.Count;
            for (int i = nextRemovedComps.Count - 1; i >= 0; i--)
            {
                BuildManager.Instance.RemoveBuild(nextRemovedComps[i]);
            }

            if (removeBdCount >= requireBdNum)
            {
                // Example: requireBdNum 3 with removeBdCount 7 spawns 2 servants and leaves 1;
                // interactCount rises once per trigger, not per servant.
                for (int i = 0; i < Mathf.FloorToInt((float)removeBdCount / requireBdNum); i++)
                {
                    SpawnSummonSv();
                }
                removeBdCount %= requireBdNum;
                interactCount++;
                GameManager.Instance.SceneManager_TD.OnRecruitMercenary?.Invoke();
                GameManager.Instance.SceneManager_TD.OnUseInstallation?.Invoke(thisBuilding.id);
            }
        }
    }

    public void SpawnSummonSv()
    {
        var sv = SpawnServant(summonSv);
        // Applies a max-HP scale buff of maxHpMod with duration 999 to each summoned servant.
        sv.GetComponent<BuffComponent>().AddBuff(EBuffId.basebf_maxHpScale, maxHpMod, 999, 0, default);
    }

    public override int GetBtnNum()
    {
        return 1;
    }

    public override Prop GetProp(Transform btn = null)
    {
        return PropManager.GetProp(summonSv);
    }

    public override Sprite GetImg(Transform btn = null)
    {
        return GetProp(btn).Image;
    }

    public override string GetName(Transform btn = null)
    {
        if (btn != null)
        {
            return GetProp(btn).GetTranslatedName();
        }
        else
        {
            return base.GetName(btn);
        }
    }

    public override string GetInfo(Transform btn = null)
    {
        // The info string shows how many buildings are still needed, e.g. 3 - 1 = 2.
        return string.Format(base.GetInfo(btn), requireBdNum - removeBdCount);
    }
    public override int GetPrice(Transform btn = null)
    {
        return 0;
    }

    public override void OnInteract(Transform btn = null)
    {
        // Summoning is driven by EndBuild, so interacting only closes the panel.
        EndInteract();
    }
}
