/*
 * Lets the player pay to strip whole card types from the deck and refunds the value of the
 * buildings those cards placed. RefreshPickList lists every owned card type. For each base prop id
 * it gathers up to the type's max count of cards into removeList, taking from hand first, then
 * pile, then discard. GetPrice sums the refunds for that group. OnInteract removes the group's
 * buildings and cards, lowers the type's count, rebuilds the lists, saves when the mission is
 * passed, and removes this building once nothing is left to pick. Buttons map to pickList by
 * sibling order.
 */
using System.Collections.Generic;
using System.Linq;
using Framework.Factory;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

public class MajorMinorRemover : RewardShop
{
    /// <summary>
    /// One entry per owned card type; a button's sibling index selects its entry.
    /// </summary>
    [HideInInspector] public List<FCardTypeInfo> pickList = new List<FCardTypeInfo>();

    /// <summary>
    /// Cards queued for removal per base prop id, filled by RefreshPickList and consumed by
    /// GetPrice and OnInteract.
    /// </summary>
    public Dictionary<EPropId, List<FCardInfo>> removeList = new Dictionary<EPropId, List<FCardInfo>>();
    public override UIPanel InteractUIPanel
    {
        get
        {
            // Falls back to the card remover panel. A panel whose scene is invalid is a prefab
            // asset, so an instance is spawned under the window canvas and cached for later calls.
            if (InteractPanel == null && UIManager.Instance)
                InteractPanel = UIManager.Instance.UICardRemoverPanel;
            if (!InteractPanel.gameObject.scene.IsValid())
                InteractPanel =
                    SpawnFactory.Spawn(InteractPanel, UIManager.Instance.WindowUICanvas);

            return InteractPanel;
        }
        set { InteractPanel = value; }
    }

    protected override void Start()
    {
        if (!skeleAnim)
            skeleAnim = GetComponent<SkeletonAnimation>();
        // Handlers are attached only when a SkeletonAnimation exists, and OnDestroy detaches them
        // under the same check.
        if (skeleAnim)
        {
            skeleAnim.AnimationState.Event += AnimationState_Event;
            skeleAnim.AnimationState.Complete += AnimationState_Complete;
        }

        // Filled on start so CheckInteractable and the UI have data at once; BeginInteract
        // rebuilds it again to reflect deck changes made since.
        RefreshPickList();
    }

    protected override void OnDestroy()
    {
        if (skeleAnim)
        {
            skeleAnim.AnimationState.Event -= AnimationState_Event;
            skeleAnim.AnimationState.Complete -= AnimationState_Complete;
        }
    }

    public override void BeginInteract()
    {
        RefreshPickList();
        base.BeginInteract();
    }

    public virtual void RefreshPickList()
    {
        pickList = new List<FCardTypeInfo>();
        pickList.AddRange(BuildManager.Instance.AllCardTypeInfo.Values);

        foreach (var cardTypeInfo in pickList)
        {
            var num = cardTypeInfo.GetMaxNum();
            var basePropId = PropManager.GetBasePropId(cardTypeInfo.id);
            // The Find calls below index removeList[basePropId], so this entry must exist before
            // the loop runs.
            removeList.AddOrEdit(basePropId, new List<FCardInfo>());
            // Each pass takes one card not yet chosen, preferring hand over pile over discard.
            // Example: with a max count of 3, one match in hand and two in the pile, the passes
            // pick the hand card and then both pile cards; when there are fewer matches, the later
            // passes add nothing.
            for (var i = 0; i < num; i++)
            {
                var fCardInfo = BuildManager.Instance.InHandCards.Find(c =>
                    PropManager.GetBasePropId(c.id) == basePropId && !removeList[basePropId].Contains(c));
                if (fCardInfo != null)
                {
                    removeList[basePropId].Add(fCardInfo);
                    continue;
                }

                var fCardInfo1 = BuildManager.Instance.InPileCards.Find(c =>
                    PropManager.GetBasePropId(c.id) == basePropId && !removeList[basePropId].Contains(c));
                if (fCardInfo1 != null)
                {
                    removeList[basePropId].Add(fCardInfo1);
                    continue;
                }

                var fCardInfo2 = BuildManager.Instance.DiscardCards.Find(c =>
                    PropManager.GetBasePropId(c.id) == basePropId && !removeList[basePropId].Contains(c));
                if (fCardInfo2 != null)
                    removeList[basePropId].Add(fCardInfo2);
            }
        }
    }

    public override Prop GetProp(Transform btn = null)
    {
        // btn must be non-null, because its sibling index picks the card type whose prop is
        // returned.
        return PropManager.GetProp(pickList[btn.GetSiblingIndex()].id);
    }

    public override int GetBtnNum()
    {
        return pickList.Count;
    }

    public override bool CheckInteractable()
    {
        if (pickList == null) RefreshPickList();

        // The shop stays interactable only while at least one card type is left to remove.
        return base.CheckInteractable() && pickList.Count > 0;
    }

    public override int GetPrice(Transform btn = null)
    {
        // The price is the refund total of the buildings placed from every listed card of that
        // base id. Example: two cards whose buildings refund 30 and 20 cost 50; a card with no
        // placed building adds 0.
        if (pickList.Count > 0)
        {
            var cardTypeInfo = pickList[btn.GetSiblingIndex()];
            var basePropId = PropManager.GetBasePropId(cardTypeInfo.id);
            return removeList[basePropId].Sum(c => GetBdReturnCoin(c));
        }

        return 0;
    }

    public override Sprite GetImg(Transform btn = null)
    {
        return GetProp(btn)?.Image;
    }

    public override string GetName(Transform btn = null)
    {
        // Without a button, the shop's own name from the base class is shown.
        if (btn) return GetProp(btn)?.GetTranslatedName();

        return base.GetName(btn);
    }

    public override string GetInfo(Transform btn = null)
    {
        return GetProp(btn)?.GetTranslatedInfo();
    }

    public override void OnInteract(Transform btn = null)
    {
        if (pickList.Count < btn.GetSiblingIndex())
        {
            Debug.LogError("Invalid btn index when remove card");
            return;
        }

        var fCardTypeInfo = pickList[btn.GetSiblingIndex()];
        // The lookup uses the base prop id, the same key RefreshPickList used, so the right
        // removal group is found.
        var basePropId = PropManager.GetBasePropId(fCardTypeInfo.id);
        var maxNum = fCardTypeInfo.GetMaxNum();
        if (!removeList.ContainsKey(basePropId))
        {
            Debug.LogError("Invalid key when remove card");
            return;
        }

        // Walks backward because each pass removes entry i from the list being iterated. The
        // card's source pile is not recorded, so hand, pile and discard are all tried.
        for (var i = removeList[basePropId].Count - 1; i >= 0; i--)
        {
            RemoveCardBuilding(removeList[basePropId][i]);
            BuildManager.Instance.InHandCards.TryRemove(removeList[basePropId][i]);
            BuildManager.Instance.InPileCards.TryRemove(removeList[basePropId][i]);
            BuildManager.Instance.DiscardCards.TryRemove(removeList[basePropId][i]);
            removeList[basePropId].RemoveAt(i);
        }

        // Example: a getCount of 3 with a max count of 3 drops to 0 and the type leaves
        // AllCardTypeInfo; a getCount of 5 leaves 2 and the type stays.
        fCardTypeInfo.getCount -= maxNum;
        if (fCardTypeInfo.getCount <= 0)
            BuildManager.Instance.AllCardTypeInfo.TryRemove(fCardTypeInfo.id);

        UIManager.Instance.UIBuildPanel.RefreshPanel();
        // Rebuilds pickList and removeList from what remains, so the buttons and prices match the
        // new deck.
        RefreshPickList();

        skeleAnim.AnimationState.SetAnimation(0, "sell", false);
        // Card state is saved here only for a passed mission.
        if (GameManager.Instance.SceneManager_TD.currentMission.bPassed)
            GameManager.Instance.SaveCardAndTypeInfo(GameManager.Instance.SceneManager_TD.currentMission.missionType,
                GameManager.Instance.SceneManager_TD.currentMission.advance);
        base.OnInteract(btn);

        // Once the last type is gone, the shop building itself is removed; otherwise the open
        // panel redraws.
        if (!CheckInteractable())
            BuildManager.Instance.RemoveBuild(transform, false);
        else
            InteractUIPanel.RefreshPanel(this);
    }

    private void RemoveCardBuilding(FCardInfo rmCard)
    {
        var bdToClear = new List<Transform>();
        // Buildings placed directly from this exact card instance are collected first.
        foreach (var building in BuildManager.Instance.PlacedBuildingsList)
            if (building.inCard == rmCard)
                bdToClear.AddNew(building.transform);

        //clear extend bd(has no inCard)
        if (PropManager.IsPatchLand(rmCard.id))
            foreach (var building in BuildManager.Instance.PlacedBuildingsList)
            {
                // For patch land, any placed building whose bound contains the centre of a
                // collected building is also collected. num is fixed before the inner loop, so
                // transforms appended during a pass are not tested against the same building.
                for (int i = 0, num = bdToClear.Count; i < num; i++)
                {
                    var bd = bdToClear[i];
                    if (building.GetBound().Contains(bd.GetCenter())) bdToClear.AddNew(building.transform);
                }
            }

        // Count is read on each iteration, so every collected transform is removed.
        for (int i = 0; i < bdToClear.Count; i++)
        {
            var bd = bdToClear[i];

            BuildManager.Instance.RemoveBuild(bd, true);
        }
    }

    private int GetBdReturnCoin(FCardInfo rmCard)
    {
        var ret = 0;
        // Sums the refund of each placed building whose inCard is this exact card instance.
        foreach (var building in BuildManager.Instance.PlacedBuildingsList)
            if (building.inCard == rmCard)
                ret += BuildManager.GetRemoveBdReturnPrice(building);

        return ret;
    }

    protected override void AnimationState_Complete(TrackEntry trackEntry)
    {
        // When the one-shot sell animation ends, the idle loop resumes.
        if (trackEntry.Animation.Name == "sell") skeleAnim.AnimationState.SetAnimation(0, "idle", true);
    }

    private void AnimationState_Event(TrackEntry trackEntry, Spine.Event e)
    {
    }
}
