/*
 * Offers a set of cards for the player to pick one from. The cards are drawn by rarity weight
 * using a System.Random that every instance shares and that is seeded once from the current
 * mission's seed. BeginInteract builds pickList when needed: from pssbleList if it is set,
 * otherwise from the wave's rarity weights combined with this shop's serialized weights, plus an
 * optional public bonus card at the end. HandleOvrdPool may then swap in the wave's override pool,
 * and a qualifying server-configured team card may replace the first entry. OnInteract records
 * offer and pick counts, removes the chosen card, and removes the shop once it is no longer
 * interactable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class MajorShop : RewardShop
{
    /// <summary>
    /// Reset to none on every OnEnable.
    /// </summary>
    public ETeamId exclusiveTeam = ETeamId.none;

    public bool hasPublicCardBonus;

    /// <summary>
    /// Set to null on enable so the next BeginInteract builds a fresh list; its final entry may be
    /// the public bonus card.
    /// </summary>
    [HideInInspector]
    public List<FCardInfo> pickList = new List<FCardInfo>();

    /// <summary>
    /// When non-empty, these ids become the offered cards instead of a weighted draw.
    /// </summary>
    public List<EPropId> pssbleList = new List<EPropId>();

    /// <summary>
    /// When set, the public bonus card is withheld in infinity missions.
    /// </summary>
    public bool mutePublicCardBonusForIfnt;

    public static UnityAction OnGetCard;

    public static UnityAction<MajorShop> OnShowCards;

    /// <summary>
    /// Public weights for common, rare and legend cards, combined with the wave's public rarity
    /// weights in GetCardsByWaveRarity.
    /// </summary>
    [SerializeField] private float publicCommonWeight = 0;

    [SerializeField] private float publicRareWeight = 0;

    [SerializeField] private float publicLegendWeight = 0;

    /// <summary>
    /// Team weights, combined the same way with the wave's team weights; if all three are at or
    /// below zero, InitPickList also skips its server team-card swap.
    /// </summary>
    [SerializeField] private float commonWeight = 0;

    [SerializeField] private float rareWeight = 0;

    [SerializeField] private float legendWeight = 0;

    /// <summary>
    /// When set, the serialized weights multiply the wave weights; otherwise they are added to
    /// them.
    /// </summary>
    [SerializeField] private bool multiplyWithMissionSetting;

    /// <summary>
    /// One generator is shared by all shops, so the order of draws across shops decides which cards
    /// each shop gets.
    /// </summary>
    protected static System.Random randomInstance;

    public override UIPanel InteractUIPanel
    {
        get
        {
            // Falls back to the major shop panel. An invalid scene means a prefab asset, so an
            // instance is spawned under the window canvas and kept.
            if (InteractPanel == null && UIManager.Instance)
                InteractPanel = UIManager.Instance.UIMajorShopPanel;
            if (!InteractPanel.gameObject.scene.IsValid())
                InteractPanel =
                    Framework.Factory.SpawnFactory.Spawn(InteractPanel,
                        UIManager.Instance.WindowUICanvas);

            return InteractPanel;
        }
        set { InteractPanel = value; }
    }

    /// <summary>
    /// True only when some public weight is nonzero and every team weight is zero. IsTeam is the
    /// mirror case, and a shop with both kinds or neither kind is neither, which selects the mixed
    /// draw.
    /// </summary>
    public bool IsPublic => (publicCommonWeight != 0 || publicRareWeight != 0 || publicLegendWeight != 0)
                            && commonWeight == 0 && rareWeight == 0 && legendWeight == 0;

    public bool IsTeam => publicCommonWeight == 0 && publicRareWeight == 0 && publicLegendWeight == 0
                          && (commonWeight != 0 || rareWeight != 0 || legendWeight != 0);

    /// <summary>
    /// Runs at play start before scenes load and clears the static generator, so it is reseeded
    /// from the new mission instead of continuing an earlier session's sequence.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    public static void ResetRandom()
    {
        randomInstance = null;
    }

    public override void OnEnable()
    {
        base.OnEnable();
        // Created only when absent, so later shops continue the same seeded sequence.
        if (randomInstance == null) randomInstance = new System.Random(GameManager.Instance.SceneManager_TD.currentMission.Seed);
        pickList = null;
        exclusiveTeam = ETeamId.none;
    }

    protected override void Start()
    {
        if (!skeleAnim)
            skeleAnim = GetComponent<SkeletonAnimation>();

        if (skeleAnim && skeleAnim.AnimationState != null)
        {
            skeleAnim.AnimationState.Event += AnimationState_Event;
            skeleAnim.AnimationState.Complete += AnimationState_Complete;
        }
    }

    protected override void OnDestroy()
    {
        if (skeleAnim && skeleAnim.AnimationState != null)
        {
            skeleAnim.AnimationState.Event -= AnimationState_Event;
            skeleAnim.AnimationState.Complete -= AnimationState_Complete;
        }
    }

    public override int GetPrice(Transform btn = null)
    {
        return 0;
    }

    public override void BeginInteract()
    {
        // Rebuilds when there is no list or when fewer cards remain than the choices still owed.
        // Example: a ModedChoiceNum of 3 with an interactCount of 1 needs 2 cards, so a list of 1
        // is rebuilt.
        if (pickList == null || pickList.Count < ModedChoiceNum - interactCount) InitPickList();

        OnShowCards?.Invoke(this);
        base.BeginInteract();
    }

    public virtual void InitPickList()
    {
        pickList = new List<FCardInfo>();
        // Holds the pssbleList cards and is passed to HandleOvrdPool, which may clear it and
        // refill it with the wave's override cards.
        List<FCardInfo> ovrdCardsToAdd = new List<FCardInfo>();
        if (pssbleList.Count > 0)
        {
            TeamManager.Instance.CreateCards(ref ovrdCardsToAdd, pssbleList);
            pickList.AddRange(ovrdCardsToAdd);
        }
        else
            pickList.AddRange(GetCardsByWaveRarity(ModedChoiceNum));

        HandleOvrdPool(ovrdCardsToAdd);

        // The team-card swap below runs only for shops with some positive team weight.
        if (commonWeight <= 0 && rareWeight <= 0 && legendWeight <= 0) return;
        // Scans the reward ids of every TeamProp config the player owns; rewards that are not
        // EPropId become none. Each major building card that belongs to a selected team, is
        // unused, is not offered and is not in the deck overwrites pickList[0], so the last such
        // id wins.
        foreach (var eid in ServerDataTable.GetConfigs("TeamProp").SelectMany(t=>t.rewards.Where(c=>SdkManager.Player.Exist(c.e))).Select(t=> t.e is EPropId ? (EPropId)t.e : EPropId.none))   
            if (PropManager.IsMajorBd(eid) && TeamManager.Instance.SelectedTeams.Contains(TeamManager.Instance.GetTeamByCard(eid)) &&
                !GameManager.Instance.usedCard.Collection.Contains(eid) && pickList.Find(c => c.id == eid) == null)
                if (BuildManager.Instance.AllCards.Find(c => c.id == eid) == null)
                    pickList[0] = TeamManager.Instance.CreateCard(eid);
    }

    void HandleOvrdPool(List<FCardInfo> cardList)
    {
        var misPreset = GameManager.Instance.SceneManager_TD.currentMission.selectedLevelPreset;
        // waveIndex counts from 1, so the override entry sits at waveIndex - 1 and is read only
        // when waveIndex is between 1 and the list's count.
        bool ovrdCardRwd = misPreset.waveEnemyInfoList.Count >= waveIndex && waveIndex > 0 &&
                            misPreset.waveEnemyInfoList[waveIndex - 1].ovrdCardRwdPool != null;
        if (!ovrdCardRwd) return;

        var ovrdCardRwdPool = misPreset.waveEnemyInfoList[waveIndex - 1].ovrdCardRwdPool;

        // A pool counts as public when none of its ids is a major building, and as team when all
        // of them are; a mixed or empty pool is neither.
        var isOvrdPublic = ovrdCardRwd && ovrdCardRwdPool.Count > 0 &&
                           ovrdCardRwdPool.All(id => !PropManager.IsMajorBd(id));
        var isOvrdTeam = ovrdCardRwd && ovrdCardRwdPool.Count > 0 &&
                         ovrdCardRwdPool.All(id => PropManager.IsMajorBd(id));

        // && binds tighter than ||, so this is true for muted infinity missions, and for encounter
        // missions below advance 3 regardless of the mute flag.
        bool noPublicInIfnt = mutePublicCardBonusForIfnt &&
                               GameManager.Instance.SceneManager_TD.MissionType == EMissionType.infinity
                               || GameManager.Instance.SceneManager_TD.MissionType == EMissionType.encounter &&
                               GameManager.Instance.SceneManager_TD.thisAdvance < 3;

        if (ovrdCardRwdPool.Count > 0)
        {
            // The pool applies only when its kind matches this shop's kind.
            if ((IsPublic && isOvrdPublic) || (IsTeam && isOvrdTeam))
            {
                // startIndex is the number of leading slots to replace; the trailing public bonus
                // card is kept out of that range.
                int startIndex = pickList.Count;
                if (hasPublicCardBonus && !noPublicInIfnt)
                    startIndex -= 1;

                cardList.Clear();
                TeamManager.Instance.CreateCards(ref cardList,
                    misPreset.waveEnemyInfoList[waveIndex - 1].ovrdCardRwdPool);

                // When the pool has enough cards, the first startIndex slots are replaced by
                // startIndex cards taken from it.
                if (cardList.Count >= startIndex)
                {
                    pickList.RemoveRange(0, startIndex);
                    pickList.InsertRange(0, cardList.RandomItems(startIndex, false));
                }
                else
                {
                    // Otherwise, offered cards that share an id with a pool card are dropped, all
                    // pool cards move to the front, and the range between startIndex and the bonus
                    // slot is cut. Example: [A,B,C,P] with bonus P and pool [X,Y] gives startIndex
                    // 3 and the list [X,Y,A,B,C,P]; endIndex is 5, and removing two entries from
                    // index 3 leaves [X,Y,A,P].
                    pickList.RemoveAll(c => cardList.Any(c2 => c2.id == c.id));
                    pickList.InsertRange(0, cardList);
                    int endIndex = pickList.Count;

                    if (hasPublicCardBonus && !noPublicInIfnt)
                        endIndex -= 1;

                    pickList.RemoveRange(startIndex, endIndex - startIndex);
                }
            }
        }
    }

    public List<FCardInfo> GetCardsByWaveRarity(int choiceNum)
    {
        var stm = GameManager.Instance.SceneManager_TD;
        // Without a level preset, these defaults give equal team weights and zero public weights.
        LevelWaveEnemyPreset.MajorShopRarity shopCfg = new LevelWaveEnemyPreset.MajorShopRarity
        {
            rarityWeights = new List<float> { 1, 1, 1 },
            publicRarityWeights = new List<float> { 0, 0, 0 }
        };

        if (stm.currentMission.selectedLevelPreset)
            shopCfg = stm.currentMission.selectedLevelPreset.waveMajorShopRarity.LastAvailItem(waveIndex);

        // ToList copies the lists, so the arithmetic below leaves the preset's stored weights
        // untouched.
        shopCfg.publicRarityWeights = shopCfg.publicRarityWeights.ToList();

        shopCfg.rarityWeights = shopCfg.rarityWeights.ToList();
        var tmi = TeamManager.Instance;
        // A config list with fewer than three entries throws on indexing. The catch pads both
        // lists to three entries with zeros and keeps any weights already changed.
        try
        {
            
        // Example: wave team weights [2,1,0.5] with common 1, rare 0.5 and legend 0 become
        // [2,0.5,0] when multiplied, or [3,1.5,0.5] when added.
        if (multiplyWithMissionSetting)
        {
            shopCfg.publicRarityWeights[0] *= publicCommonWeight;
            shopCfg.publicRarityWeights[1] *= publicRareWeight;
            shopCfg.publicRarityWeights[2] *= publicLegendWeight;
            shopCfg.rarityWeights[0] *= commonWeight;
            shopCfg.rarityWeights[1] *= rareWeight;
            shopCfg.rarityWeights[2] *= legendWeight;
        }
        else
        {
            shopCfg.publicRarityWeights[0] += publicCommonWeight;
            shopCfg.publicRarityWeights[1] += publicRareWeight;
            shopCfg.publicRarityWeights[2] += publicLegendWeight;
            shopCfg.rarityWeights[0] += commonWeight;
            shopCfg.rarityWeights[1] += rareWeight;
            shopCfg.rarityWeights[2] += legendWeight;
        }
        }
        catch (Exception)
        {
            Debug.LogError("Excpetion on calculate rarity weight, may caused by invalid config.");
            while(shopCfg.publicRarityWeights.Count < 3)
                shopCfg.publicRarityWeights.Add(0);
            while(shopCfg.rarityWeights.Count < 3)
                shopCfg.rarityWeights.Add(0);
        }

        bool noPublicInIfnt = mutePublicCardBonusForIfnt &&
                               GameManager.Instance.SceneManager_TD.MissionType == EMissionType.infinity
                               || GameManager.Instance.SceneManager_TD.MissionType == EMissionType.encounter &&
                               GameManager.Instance.SceneManager_TD.thisAdvance < 3;

        // Both branches draw the same way: public-only shops use the public weights, team-only
        // shops use the team weights, and all others call the mixed draw with both lists.
        if (exclusiveTeam != ETeamId.none)
        {
            List<FCardInfo> ret = null;
            if (IsPublic)
                ret = tmi.GetDiffPublicCardsByWeight(choiceNum, shopCfg.publicRarityWeights, null, randomInstance);
            else if (IsTeam)
                ret = tmi.GetDiffTeamCardsByWeight(choiceNum, shopCfg.rarityWeights, randomInstance);
            else
                ret = tmi.GetDiffCardsByWeight(choiceNum, 0.5f, shopCfg.publicRarityWeights, shopCfg.rarityWeights,
                    null, randomInstance);

            //additional public data
            if (hasPublicCardBonus && !noPublicInIfnt)
            {
                // The bonus card uses the preset's own public weights, not the combined ones, and
                // is drawn from the scene's override public pool, so the result holds choiceNum +
                // 1 cards.
                var cfg = stm.currentMission.selectedLevelPreset.waveMajorShopRarity.LastAvailItem(waveIndex);
                ret.AddRange(
                    tmi.GetDiffPublicCardsByWeight(1, cfg.publicRarityWeights, stm.ovrdPublicCardPool, randomInstance)
                );
            }

            return ret;
        }
        else
        {
            List<FCardInfo> ret = null;
            if (IsPublic)
                ret = tmi.GetDiffPublicCardsByWeight(choiceNum, shopCfg.publicRarityWeights, null, randomInstance);
            else if (IsTeam)
                ret = tmi.GetDiffTeamCardsByWeight(choiceNum, shopCfg.rarityWeights, randomInstance);
            else
                ret = tmi.GetDiffCardsByWeight(choiceNum, 0.5f, shopCfg.publicRarityWeights, shopCfg.rarityWeights,
                    null, randomInstance);

            //additional public data
            if (hasPublicCardBonus && !noPublicInIfnt)
            {
                var cfg = stm.currentMission.selectedLevelPreset.waveMajorShopRarity.LastAvailItem(waveIndex);
                ret.AddRange(
                    tmi.GetDiffPublicCardsByWeight(1, cfg.publicRarityWeights, stm.ovrdPublicCardPool, randomInstance)
                );
            }

            return ret;
        }
    }

    public override void OnInteract(Transform btn = null)
    {
        var stm = GameManager.Instance.SceneManager_TD;
        // Every offered id gets a CardSelectRate entry so the indexer below can read it.
        for (int i = 0; i < pickList.Count; i++)
            stm.CardSelectRate.AddOrDiscard(pickList[i].id, default);

        // x counts picks and y counts offers. Example: if [A,B,C] is offered and B is picked, A
        // gains (0,1), B gains (1,1) and C gains (0,1). The picked index is the sibling index of
        // the button's parent.
        for (int i = 0; i < pickList.Count; i++)
            stm.CardSelectRate[pickList[i].id] = new Vector2Int(
                stm.CardSelectRate[pickList[i].id].x + (btn.parent.GetSiblingIndex() == i ? 1 : 0),
                stm.CardSelectRate[pickList[i].id].y + 1);

        OnGetCard?.Invoke();
        // The picked card leaves the list, so later interactions offer only the remaining cards.
        pickList.RemoveAt(btn.parent.GetSiblingIndex());

        skeleAnim.AnimationState.SetAnimation(0, "sell", false);
        base.OnInteract(btn);

        // Once nothing is left to offer, the shop building removes itself; otherwise the open
        // panel redraws.
        if (!CheckInteractable())
            BuildManager.Instance.RemoveBuild(transform, false);
        else
            InteractUIPanel.RefreshPanel(this);

        // Card state is saved only for a passed mission, after the shop has updated.
        if (stm.currentMission.bPassed)
            GameManager.Instance.SaveCardAndTypeInfo(stm.currentMission.missionType, stm.currentMission.advance);
    }

    protected override void AnimationState_Complete(TrackEntry trackEntry)
    {
        // When the one-shot sell animation ends, the idle loop resumes.
        if (trackEntry.Animation.Name == "sell") skeleAnim.AnimationState.SetAnimation(0, "idle", true);
    }

    protected void AnimationState_Event(TrackEntry trackEntry, Spine.Event e)
    {
    }
}
