using Spine.Unity;
using Spine;
using DG.Tweening;
using UnityEngine;
using Cinemachine;
using TEngine;

public class FakeHomebase : Interactable
{

    protected SkeletonAnimation skeleAnim;
    public Building thisBuilding;

    /// <summary>
    /// Number of uses allowed before CheckInteractable fails, in addition to the base switches.
    /// </summary>
    public int TotalPlayNum = 1;
    public string clickAnim = "idle";
    public string turnoffAnim = "die";

    /// <summary>
    /// skeleAnim is first assigned in Start, which runs after the first OnEnable, so this idle2
    /// reset only acts on later enables.
    /// </summary>
    public override void OnEnable()
    {
        base.OnEnable();
        if (skeleAnim && skeleAnim.AnimationState != null)
        {
            skeleAnim.Initialize(true);
            skeleAnim.AnimationState.SetAnimation(0, "idle2", true);
        }
        if (!thisBuilding)
        {
            thisBuilding = GetComponent<Building>();
        }
        thisBuilding.OnEstablished += OnEstablished;
    }

    /// <summary>
    /// canInteract is restored so a reused object can be clicked again after OnInteract cleared it.
    /// </summary>
    public override void OnDisable()
    {
        base.OnDisable();
        if (GameManager.Instance.FakeHomeBase == transform && HomeBaseController.Instance)
        {
            GameManager.Instance.FakeHomeBase = null;
            HomeBaseController.Instance.gameObject.layer = HomeBaseController.Instance.CurrentSetting.GameObejctLayer;
            // Vector3(1, 1) has z 0, so the box is 3 by 3 by 0 around the home base, matching the
            // 3 by 3 cell-tag update.
            Bounds bounds = new(HomeBaseController.Instance.transform.position, new Vector3(1.0f, 1.0f) * 3);
            LandManager.Instance.UpdateGraphs(bounds);
            LandManager.Instance.UpdateTGSCellTag(HomeBaseController.Instance.transform.position, 3, 3);
        }
        canInteract = true;
        thisBuilding.OnEstablished -= OnEstablished;
    }

    private void OnEstablished()
    {
        FakeHomebaseData data = (FakeHomebaseData)CraftManager.Instance.InstallationDatasDict[thisBuilding.id];
        HPComponent hpComponent = GetComponent<HPComponent>();
        hpComponent.MaxHP = data.maxHp;
        // HP is set to ModedMaxHP after MaxHP changes, so it starts at that value.
        hpComponent.HP = hpComponent.ModedMaxHP;
        GetComponent<BuffComponent>().AddBuff(EBuffId.ecbf_svDieExplode, data.dieExplosionBuffValue);

        if (skeleAnim && skeleAnim.AnimationState != null)
        {
            skeleAnim.Initialize(true);
            skeleAnim.AnimationState.SetAnimation(0, "idle2", true);
        }
    }

    protected virtual void Start()
    {
        if (!skeleAnim)
        {
            skeleAnim = GetComponent<SkeletonAnimation>();
        }
        if (skeleAnim && skeleAnim.AnimationState != null)
        {
            skeleAnim.Initialize(true);
            skeleAnim.AnimationState.SetAnimation(0, "idle2", true);
        }
    }

    protected virtual void OnDestroy()
    {
        if (skeleAnim && skeleAnim.AnimationState != null)
        {
            skeleAnim.AnimationState.Complete -= AnimationState_Complete;
        }
    }

    public override bool CheckInteractable()
    {
        return base.CheckInteractable() && interactCount < TotalPlayNum;
    }

    public override int GetPrice(Transform btn = null)
    {
        return 0;
    }

    public override void OnInteract(Transform btn = null)
    {
        InteractUIPanel.RefreshPanel(this);
        // Clearing canInteract before base.OnInteract makes CheckInteractable fail there, so the
        // interaction ends after one use.
        canInteract = false;
        PlayerController.Instance.CostCoin(GetPrice(btn));
        base.OnInteract(btn);

        skeleAnim.Initialize(true);
        skeleAnim.AnimationState.SetAnimation(0, clickAnim, true);
        // The handler ignores clickAnim; only completion of turnoffAnim removes the building.
        skeleAnim.AnimationState.Complete += AnimationState_Complete;

        GameManager.Instance.FakeHomeBase = transform;
        HomeBaseController.Instance.HpComp?.RemoveFromSenderReciverDict();
        HomeBaseController.Instance.gameObject.layer = 13;
        Bounds bounds = new(HomeBaseController.Instance.transform.position, new Vector3(1.0f, 1.0f) * 3);
        LandManager.Instance.UpdateGraphs(bounds);
        LandManager.Instance.UpdateTGSCellTag(HomeBaseController.Instance.transform.position, 3, 3);
    }

    protected virtual void AnimationState_Complete(TrackEntry trackEntry)
    {
        if (trackEntry.Animation.Name == turnoffAnim)
        {
            BuildManager.Instance.RemoveBuild(transform);
        }
    }


}
