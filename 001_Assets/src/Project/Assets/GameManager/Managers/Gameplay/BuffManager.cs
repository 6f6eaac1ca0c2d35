/*
 * Holds the catalogue of buff prototypes and runs the treasure buffs a player collects during a
 * tower-defense stage. AddTreasureBuff stores a clone in OwnedTreasureBuff and grants any set
 * bonus that is now complete. It then applies the effect at once to the cards, buildings and
 * enemies that already exist. After that, InitTreasureBuff subscribes handlers on scene, wave,
 * build, home-base and skill events so that objects created later get the effect too.
 * EndTreasureBuff removes those handlers by id, and OnDestroy runs it for every owned treasure.
 * Handlers read their numbers from BuffDict, or from the owned clone when they need a per-run
 * counter such as activeCount.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Sirenix.OdinInspector;
using Framework.Physics;
using Framework.Resource;
using System.Linq;

public class BuffManager : SerializedMonoBehaviour
{
    /// <summary>
    /// Outside play mode the getter loads the manager prefab synchronously when no instance is set,
    /// so editor code can read BuffDict without a scene. In play mode it only returns what Awake or
    /// the setter stored, which is null until one of them has run.
    /// </summary>
    public static BuffManager Instance { 
        get {
            if (!Application.isPlaying && _instance == null) {
                _instance = AssetsLoader.LoadAssetSync<BuffManager>("Assets/Prefabs/Res/Managers/BuffManager.prefab", "DefaultPackage");
            }
            return _instance;
        }
        set { _instance = value; } }
    /// <summary>
    /// Backing field for Instance. Awake overwrites it, so the most recently awakened manager is
    /// the one every static lookup sees.
    /// </summary>
    public static BuffManager _instance;

    // ! This Dictionary should be copy rather than Reference!
    public Dictionary<EBuffId, FBuff> BuffDict;
    /// <summary>
    /// Source asset for CardBuffsDict, loaded synchronously in Awake when it is not assigned.
    /// </summary>
    public CardBuffDatas cardBuffDatas;
    [HideInInspector]
    public Dictionary<EPropId, List<CardBuffDatas.FCardBuffData>> CardBuffsDict = new Dictionary<EPropId, List<CardBuffDatas.FCardBuffData>>();
    /// <summary>
    /// Clones of the treasures gained in this run, in order of acquisition. Handlers that limit
    /// uses (activeCount against countDuration) read and change these clones, not the BuffDict
    /// prototypes.
    /// </summary>
    public List<FBuff> OwnedTreasureBuff = new List<FBuff>();
    /// <summary>
    /// Treasure ids that AddRandomTreasure draws from, in addition to the members of every set.
    /// </summary>
    public List<EBuffId> ScatterTreasureBuff = new List<EBuffId>();
    /// <summary>
    /// Set bonuses checked after every acquisition in AddTreasureBuff.
    /// </summary>
    public List<TreasureSet> TreasureSets = new List<TreasureSet>(); 
    /// <summary>
    /// A set bonus: when every id in contains is owned, AddTreasureBuff grants effect as another
    /// treasure.
    /// </summary>
    public class TreasureSet
    { 
        public List<EBuffId> contains = new List<EBuffId>();
        public EBuffId effect = EBuffId.none;
    }
    public Dictionary<EBuffId, bool> TreasureUnlockDict = new Dictionary<EBuffId, bool>();
    /// <summary>
    /// Raised by AddTreasureBuff with the new id, after the immediate effects and before
    /// InitTreasureBuff. tcbf_getTreasureRwdCoin hooks AddTreasureGetCoin here, so that handler
    /// pays for treasures gained after it but not for itself.
    /// </summary>
    [HideInInspector]
    public UnityAction<EBuffId> OnGetTreasureBuff;
    private void GetTreasure(EBuffId id) {
        AddTreasureBuff(id);
    }

    /// <summary>
    /// Keeps one manager: a second instance logs an error and destroys the earlier one's
    /// GameObject, so the newest wins. CardBuffsDict is filled from the asset only when nothing was
    /// serialized into it.
    /// </summary>
    private void Awake() {
        if (_instance) {
            Debug.LogError("Has more than one Instance in the scene.");
            Destroy(_instance.gameObject);
        }
        _instance = this;

        // An empty dictionary counts the same as a missing one, so an inspector-empty field still
        // gets the asset data.
        if (CardBuffsDict == null || CardBuffsDict.Count == 0) {
            if (cardBuffDatas == null) {
                cardBuffDatas = AssetsLoader.LoadAssetSync<CardBuffDatas>("Assets/Prefabs/Res/ScriptableObject/CardData/CardBuffDatas.asset", "DefaultPackage");
            }
            CardBuffsDict = cardBuffDatas.cardBuffDataDict;
        }
    }
    /// <summary>
    /// Returns the prototype stored in BuffDict, not a clone, so a caller that changes it (as
    /// LowHeartAddIncAtk does with activeCount) changes the catalogue entry. A missing id returns
    /// null and is logged only in play mode, which keeps editor lookups quiet.
    /// </summary>
    public FBuff GetBuffById(EBuffId id) {
        if (!BuffDict.TryGetValue(id, out FBuff buff)) {
            if (Application.isPlaying) {
                Debug.LogError($"Cannot find target buff: {id}");
            }
            return null;
        }
        return buff;
    }
    /// <summary>
    /// Builds a clone of the prototype and layers the overrides on it. A value override counts only
    /// when it is not approximately zero, and duration and possibility only when above zero, so an
    /// override can never set any of them to zero. For example, ovrdVal 0 with ovrdDuration 5 keeps
    /// the prototype val and sets duration to 5.
    /// </summary>
    public static FBuff GetBuffByInfo(FBuffOvrdInfo buffInfo) {
        FBuff buff = Instance.GetBuffById(buffInfo.id)?.Clone();
        // An unknown id yields null here rather than an exception, because of the null-conditional
        // Clone call.
        if (buff == null) {
            return null;
        }
        if (!Mathf.Approximately(buffInfo.ovrdVal, 0f)) {
            buff.val = buffInfo.ovrdVal;
        }
        if (buffInfo.ovrdDuration > 0) {
            buff.duration = buffInfo.ovrdDuration;
        }
        if (buffInfo.ovrdPossibility > 0) {
            buff.possibility = buffInfo.ovrdPossibility;
        }
        // Sub-buff overrides pair with sub-buffs by position. Entries beyond the clone's subBuffs
        // count are dropped, and an entry whose id is not none also replaces the sub-buff's id.
        if (buff is FMultiBuff && buffInfo is FMultiBuffOvrdInfo) {
            int Indx = 0;
            foreach (var item in (buffInfo as FMultiBuffOvrdInfo).subBuffInfoList) {
                if ((buff as FMultiBuff).subBuffs.Count <= Indx) {
                    break;
                }
                FBuff indexedBuff = (buff as FMultiBuff).subBuffs[Indx];
                if (item.id != EBuffId.none) {
                    indexedBuff.id = item.id;
                }
                // Sub-buff values use an exact non-zero test, unlike the Approximately test used
                // for the top-level value.
                if (item.ovrdVal != 0) {
                    indexedBuff.val = item.ovrdVal;
                }
                if (item.ovrdDuration > 0) {
                    indexedBuff.duration = item.ovrdDuration;
                }
                if (item.ovrdPossibility > 0) {
                    indexedBuff.possibility = item.ovrdPossibility;
                }
                Indx++;
            }
        }
        return buff;
    }
    /// <summary>
    /// Checks the prototype only: true when buffId exists, is an FMultiBuff and one of its
    /// sub-buffs has subBuffId. It is false for a plain FBuff or an unknown id.
    /// </summary>
    public bool HasSubBuff(EBuffId buffId, EBuffId subBuffId) {
        return BuffDict.ContainsKey(buffId) &&
            BuffDict[buffId] is FMultiBuff &&
            (BuffDict[buffId] as FMultiBuff).subBuffs.Any(b => b.id == subBuffId);
    }

    #region Skill Equip 

    /// <summary>
    /// Re-evaluated on every read by calling the extension with true. InitTreasureSlotConfigs makes
    /// the same call.
    /// </summary>
    public TreasureSlotConfig SelectSlotConfig { get { return Extensions.ETreasureBuffIdExtensions.SelectSlotConfig(true); } }
    public List<TreasureSlotConfig> TreasureSlotConfigs = new List<TreasureSlotConfig>() { new TreasureSlotConfig() };
    /// <summary>
    /// A loadout of treasure slots, each slot holding one buff id or none.
    /// </summary>
    [System.Serializable]
    public class TreasureSlotConfig {
        public int index;
        public List<SlotConfig> slots;
        public bool selected;
        /// <summary>
        /// Returns the first TreasureSet whose contains list is non-empty and fully present among
        /// the slot ids, or null. For example, a set {A, B} matches slots B, A, none, none in any
        /// order, while slots A, none, none, none match nothing.
        /// </summary>
        public TreasureSet GetSet() => Instance.TreasureSets.FirstOrDefault(set => set.contains.Count > 0 && set.contains.All(id => slots.Any(s => s.buffId == id)));
    }
    [System.Serializable]
    public class SlotConfig {
        public int index;
        public EBuffId buffId;
    }
    /// <summary>
    /// Replaces the list with a single selected config of four slots, indices 0 to 3, all set to
    /// none, when there is no config or the first one has no slots. Configs that already hold slots
    /// are left as they are.
    /// </summary>
    public void InitTreasureSlotConfigs() {
        if (TreasureSlotConfigs == null || TreasureSlotConfigs.Count == 0 || TreasureSlotConfigs.First().slots.Count == 0) {
            TreasureSlotConfigs = new List<TreasureSlotConfig>() {
                new TreasureSlotConfig() {
                    slots = new List<SlotConfig>() {
                    new SlotConfig { index = 0, buffId = EBuffId.none },
                    new SlotConfig { index = 1, buffId = EBuffId.none },
                    new SlotConfig { index = 2, buffId = EBuffId.none },
                    new SlotConfig { index = 3, buffId = EBuffId.none }},
                    selected = true
                }
            };
        }
        Extensions.ETreasureBuffIdExtensions.SelectSlotConfig(true);
    }
    #endregion

    #region Stage Buff
    /// <summary>
    /// Unsubscribes every owned treasure's handlers so the events of the other managers stop
    /// calling into this destroyed component.
    /// </summary>
    private void OnDestroy() {
        RemoveAllOwnedTreasure();
    }

    public void AddTreasureBuff(EBuffId id) {
        // none and ids missing from BuffDict are ignored without logging and without being
        // recorded.
        if (id == EBuffId.none) {
            return;
        }
        if (!BuffDict.TryGetValue(id, out FBuff buff)) {
            return;
        }
        // The clone is stored before the set check below, so the new id counts towards completing
        // a set.
        OwnedTreasureBuff.Add(buff.Clone());
        // For each set whose members are now all owned and whose effect is not yet owned, the
        // effect is granted through a recursive call. The ownership check stops a completed set
        // from granting it twice. The recursive call runs in full, immediate effects and events
        // included, before this call continues.
        foreach(var set in TreasureSets) {
            if(!OwnedTreasureBuff.Any(bf => bf.id == set.effect)
                && OwnedTreasureBuff.Select(bf => bf.id).ToList().ContainsAllItems(set.contains)) {
                AddTreasureBuff(set.effect);
            }
        }

        float val = GetBuffById(id).val;

        #region not Init&Update
        // Outside a running stage, meaning there is no tower-defense scene or the game is over,
        // the treasure is only recorded. No immediate effect is applied, no event is raised, no
        // handlers are hooked and the UI is not refreshed.
        if (!GameManager.Instance.SceneManager_TD || GameManager.Instance.SceneManager_TD.bGameOver) {
            return;
        }
        // From here on are immediate effects for things that exist now; InitTreasureBuff covers
        // what is created later. Several reuse the same per-object method that is later hooked to
        // an event, for example through AllBuildingAddBuff or AllEnemyAddListener.
        if(id == EBuffId.tcbf_getSkillUg) {
            AddSkillUg();
        }
        if(id == EBuffId.tcbf_strongerHeart) {
            StrongerHomebaseHeart();
        }
        if(id == EBuffId.tcbf_incTowerMaxNum) {
            IncAllTowerMaxNum();
        }
        if(id == EBuffId.tcbf_asmblyAddSv) {
            AllAsmblyAddSv();
        }
        if(id == EBuffId.tcbf_allRotatable) {
            AllCardToRotatable();
            // The card flags changed, so the build panel is redrawn to show them.
            UIManager.Instance.UIBuildPanel.RefreshPanel();
        }
        if (id == EBuffId.tcbf_homeShield) {
            BaseRepairShield();
        }
        // AddRandomTreasure calls back into AddTreasureBuff for each pick, so the picked treasures
        // also get their immediate effects, events and handlers.
        if (id == EBuffId.tcbf_getRandTreasure) {
            AddRandomTreasure();
        }
        if(id == EBuffId.tcbf_getTreasureIncAtkDmg) {
            AllCardIncAtkDmg();
        }
        if(id == EBuffId.tcbf_asmblyDecHpIncAtk) {
            AllAsmblyDecHpIncAtk();
        }
        if(id == EBuffId.tcbf_asmblyReviveMod) {
            AllAsmblyModRevive();
        }
        if (id == EBuffId.tcbf_towerIncAtkSpd) {
            AllTowerIncAtkSpd();
        }
        if (id == EBuffId.tcbf_cardToSpaceOne) {
            AllCardToSpaceOne();
            UIManager.Instance.UIBuildPanel.RefreshPanel();
        }
        if (id == EBuffId.tcbf_spaceOneIncAtk) {
            // Buildings already placed are checked now; new ones get the same method through
            // OnSetNewBuilding.
            AllBuildingAddBuff(SpaceOneIncAtkDmg);
        }
        if (id == EBuffId.tcbf_spaceOneIncAtkSpd) {
            AllBuildingAddBuff(SpaceOneIncAtkSpd);
        }
        if (id == EBuffId.tcbf_spaceOneIncAtkRng) {
            AllBuildingAddBuff(SpaceOneIncAtkRng);
        }
        if (id == EBuffId.tcbf_spaceOneIncHp) {
            AllBuildingAddBuff(SpaceOneIncHp);
        }
        if (id == EBuffId.tcbf_allTowerAtkSlow) {
            AllBuildingAddBuff(AddTowerAtkSlow);
        }
        if (id == EBuffId.tcbf_farTowerIncAtk) {
            // Run over existing buildings, this also hides the territory overlay and creates the
            // territory if needed, then applies the same outside-the-area test used at the end of
            // a build.
            AllBuildingAddBuff(HideHomebaseSurroundGridIncAtk);
        }
        if (id == EBuffId.tcbf_closeTowerIncAtkRng) {
            AllBuildingAddBuff(HideHomebaseSurroundGridIncAtkRng);
        }
        // Besides discounting card types, this refunds the discount for buildings already placed
        // from cards.
        if (id == EBuffId.tcbf_towerPrcDiscount) {
            AllTowerDecPrc();
        }
        if (id == EBuffId.tcbf_asmblyPrcDiscount) {
            AllAsmblyDecPrc();
        }
        if(id == EBuffId.tcbf_asmblyIncAtkSpd) {
            AllAsmblyIncAtkSpd();
        }
        if (id == EBuffId.tcbf_incPoisonDmg) {
            // Enemies already alive get the listener now; InitTreasureBuff hooks the same method
            // to OnSpawnEnemy for later spawns.
            AllEnemyAddListener(AddIncreasePoisonDmgListener);
        }
        if (id == EBuffId.tcbf_poisonSlow) {
            AllEnemyAddListener(AddPoisonSlowListener);
        }
        if (id == EBuffId.tcbf_poisonDropCoin) {
            AllEnemyAddListener(AddPoisonDropCoinListener);
        }
        if (id == EBuffId.tcbf_poisonDieSpread) {
            AllEnemyAddListener(AddPoisonSpreadListener);
        }
        if (id == EBuffId.tcbf_damagePssblePoison) {
            AllCardDmgPssblePoison();
        }
        if (id == EBuffId.tcbf_incBurnDmg) {
            AllEnemyAddListener(AddIncreaseBurnDmgListener);
        }
        if (id == EBuffId.tcbf_burnChaotic) {
            AllEnemyAddListener(AddBurnChaoticListener);
        }
        if (id == EBuffId.tcbf_burnDropCoin) {
            AllEnemyAddListener(AddBurnDropCoinListener);
        }
        if (id == EBuffId.tcbf_burnDieExplode) {
            AllEnemyAddListener(AddBurnExplodeListener);
        }
        if (id == EBuffId.tcbf_damagePssbleBurn) {
            AllCardDmgPssbleBurn();
        }
        if (id == EBuffId.tcbf_towerIncAtkRotatable) {
            AllTowerIncAtkRotatable();
            UIManager.Instance.UIBuildPanel.RefreshPanel();
        }
        #endregion

        // Raised before InitTreasureBuff, so a newly gained coin-reward treasure is not yet
        // listening to its own acquisition.
        OnGetTreasureBuff?.Invoke(id);
        InitTreasureBuff(id);
        UIManager.Instance.UITopPanel.RefreshPanel();
    }
    /// <summary>
    /// Hooks the handlers that keep a treasure working for later events and objects. Each call adds
    /// another subscription, and a C# delegate runs a handler once per subscription.
    /// EndTreasureBuff removes one subscription per call.
    /// </summary>
    public void InitTreasureBuff(EBuffId id) {
        if (!GameManager.Instance.SceneManager_TD || GameManager.Instance.SceneManager_TD.bGameOver) {
            return;
        }
        float val = GetBuffById(id).val;

        if (id == EBuffId.tcbf_getSkillUg) {
            // Deck-initialisation hooks apply the effect again each time the deck is set up.
            // Lv1AddSkillUg only acts on level 1 or below.
            GameManager.Instance.SceneManager_TD.OnInitializeDeck += Lv1AddSkillUg;
        }
        if (id == EBuffId.tcbf_getRandTreasure) {
            GameManager.Instance.SceneManager_TD.OnInitializeDeck += AddRandomTreasure;
        }

        if(id == EBuffId.tcbf_strongerHeart) {
            GameManager.Instance.SceneManager_TD.OnInitializeDeck += StrongerHomebaseHeart;
        }
        if (id == EBuffId.tcbf_freePatch) {
            // Rolled once per card draw.
            GameManager.Instance.SceneManager_TD.OnDrawCard += FreePatch;
        }
        if (id == EBuffId.tcbf_rmvBdStickyBomb) {
            // Fires before a building is removed, while its position is still valid.
            BuildManager.Instance.OnPreRemoveBuilding += BdSpawnStickyBomb;
        }
        if (id == EBuffId.tcbf_enemyStickyBomb) {
            WaveManager.Instance.OnEnemyDie += EnemySpawnStickyBomb;
        }
        if (id == EBuffId.tcbf_rcvHeart) {
            // Called with the wave number once a wave's enemies are cleared.
            WaveManager.Instance.OnClearEnemyOfWave += RecoverHeart;
        }
        if (id == EBuffId.tcbf_quickStartDecCD) {
            // Both quick-start treasures react to the next-wave button.
            WaveManager.Instance.OnClickNextWaveBtn += QuickStartDecCD;
        }
        if (id == EBuffId.tcbf_quickStartGetCoin) {
            WaveManager.Instance.OnClickNextWaveBtn += QuickStartGetCoin;
        }
        if (id == EBuffId.tcbf_lastWaveGetCoin) {
            WaveManager.Instance.OnEnterNight += LastWaveGetCoin;
        }
        if (id == EBuffId.tcbf_decCD) {
            GameManager.Instance.SceneManager_TD.OnInitializeSkill += DecSkillCd;
        }
        if (id == EBuffId.tcbf_multicast) {
            // Every skill start gets a chance to reset its own cooldown.
            SkillManager.Instance.OnSkillBegin += MultiCast;
        }
        if (id == EBuffId.tcbf_incTowerMaxNum) {
            // Card-type hooks give each newly added card type the same card buff that
            // AddTreasureBuff gave to the existing ones.
            GameManager.Instance.SceneManager_TD.OnAddCardType += IncTowerMaxNum;
        }
        if (id == EBuffId.tcbf_incEnemyCoin) {
            WaveManager.Instance.OnEnemyDie += IncEnemyCoin;
        }
        if (id == EBuffId.tcbf_asmblyAddSv) {
            GameManager.Instance.SceneManager_TD.OnAddCardType += AsmblyAddSv;
        }
        if (id == EBuffId.tcbf_allRotatable) {
            // Card hooks receive each individual card as it is added, not its type.
            GameManager.Instance.SceneManager_TD.OnAddCard += CardToRotatable;
        }
        if(id == EBuffId.tcbf_leakEnemyReturnHeart) {
            // OnHeartMod passes the change in hearts, which is negative for losses.
            HomeBaseController.Instance.OnHeartMod += OnHeartDecrease;
        }
        if (id == EBuffId.tcbf_baseGuard) {
            // Spawned once at acquisition. EndTreasureBuff has no matching removal for this id.
            BaseBrokeGuard();
        }
        if (id == EBuffId.tcbf_getTreasureRwdCoin) {
            // Pays val coins, truncated, for every treasure owned at this moment, this one
            // included, and then pays again for each later treasure through OnGetTreasureBuff. For
            // example, val 5 with this as the third treasure gives 15 coins now.
            PlayerController.Instance.AddCoin(OwnedTreasureBuff.Count * (int)val, false);
            OnGetTreasureBuff += AddTreasureGetCoin;
        }
        if(id == EBuffId.tcbf_getTreasureIncAtkDmg) {
            GameManager.Instance.SceneManager_TD.OnAddCardType += IncAtkDmg;
        }
        if (id == EBuffId.tcbf_reviveAsmblyPoison) {
            // Static barrack events cover every barrack, including ones built later.
            CraftBarrack.OnBeginReviveStatic += SpawnPoisonfield;
        }
        if (id == EBuffId.tcbf_reviveAsmblySlow) {
            CraftBarrack.OnBeginReviveStatic += SpawnSlowfield;
        }
        if (id == EBuffId.tcbf_asmblyReviveInvincible) {
            CraftBarrack.OnServantReviveStatic += ServantReviveInvincible;
        }
        if (id == EBuffId.tcbf_asmblyDecHpIncAtk) {
            GameManager.Instance.SceneManager_TD.OnAddCardType += AsmblyDecHpIncAtk;
        }
        if (id == EBuffId.tcbf_asmblyReviveMod) {
            GameManager.Instance.SceneManager_TD.OnAddCardType += AsmblyModRevive;
        }
        if (id == EBuffId.tcbf_energyRefill) {
            // A static event raised by any EnergyComponent whose energy runs out.
            EnergyComponent.OnEnergyEmptyStatic += EnergyRefill;
        }
        if (id == EBuffId.tcbf_towerIncAtkSpd) {
            GameManager.Instance.SceneManager_TD.OnAddCardType += TowerIncAtkSpd;
        }
        if (id == EBuffId.tcbf_cardToSpaceOne) {
            // Card conversion is limited by the owned clone's activeCount against countDuration,
            // which CardToSpaceOneCount advances after each qualifying build.
            GameManager.Instance.SceneManager_TD.OnAddCard += CardToSpaceOne;
            BuildManager.Instance.OnEndBuild += CardToSpaceOneCount;
        }
        if (id == EBuffId.tcbf_spaceOneIncAtk) {
            BuildManager.Instance.OnSetNewBuilding += SpaceOneIncAtkDmg;
        }
        if (id == EBuffId.tcbf_spaceOneIncAtkSpd) {
            BuildManager.Instance.OnSetNewBuilding += SpaceOneIncAtkSpd;
        }
        if (id == EBuffId.tcbf_spaceOneIncAtkRng) {
            BuildManager.Instance.OnSetNewBuilding += SpaceOneIncAtkRng;
        }
        if (id == EBuffId.tcbf_spaceOneIncHp) {
            BuildManager.Instance.OnSetNewBuilding += SpaceOneIncHp;
        }
        if (id == EBuffId.tcbf_rmvBdFreeRotatable) {
            // Each removal may return one card, up to the clone's countDuration.
            BuildManager.Instance.OnRemoveBuild += RemovedCardFreeRotatable;
        }
        if (id == EBuffId.tcbf_allTowerAtkSlow) {
            // The attack hooks are added when a building finishes and removed when it is taken
            // away.
            BuildManager.Instance.OnEndBuild += AddTowerAtkSlow;
            BuildManager.Instance.OnRemoveBuild += RemoveTowerAtkSlow;
        }
        if (id == EBuffId.tcbf_farTowerIncAtk) {
            // The territory is shown while a building is being set and hidden when the build ends.
            // At that point the buff is decided from the building's cells.
            BuildManager.Instance.OnSetNewBuilding += ShowHomebaseSurroundGridIncAtk;
            BuildManager.Instance.OnEndBuild += HideHomebaseSurroundGridIncAtk;
        }
        if (id == EBuffId.tcbf_closeTowerIncAtkRng) {
            BuildManager.Instance.OnSetNewBuilding += ShowHomebaseSurroundGridIncAtkRng;
            BuildManager.Instance.OnEndBuild += HideHomebaseSurroundGridIncAtkRng;
        }

        if (id == EBuffId.tcbf_towerPrcDiscount) {
            GameManager.Instance.SceneManager_TD.OnAddCardType += TowerDecPrc;
        }
        if (id == EBuffId.tcbf_asmblyPrcDiscount) {
            GameManager.Instance.SceneManager_TD.OnAddCardType += AsmblyDecPrc;
        }
        if (id == EBuffId.tcbf_homebaseDecHeartIncAtk) {
            HomeBaseController.Instance.OnHeartMod += DecHeartIncAtk;
        }
        if (id == EBuffId.tcbf_homebaseHeartLowIncAtk) {
            // Heart changes toggle the buff on existing buildings, and buildings set while hearts
            // are low get it directly.
            HomeBaseController.Instance.OnHeartMod += LowHeartAddIncAtk;
            BuildManager.Instance.OnSetNewBuilding += LowHeartAddIncAtkToNewBuilding;
        }
        if (id == EBuffId.tcbf_asmblyIncAtkSpd) {
            GameManager.Instance.SceneManager_TD.OnAddCardType += AsmblyIncAtkSpd;
        }
        if (id == EBuffId.tcbf_incPoisonDmg) {
            // Each enemy spawned later gets its own listeners, which remove themselves when it
            // dies.
            WaveManager.Instance.OnSpawnEnemy += AddIncreasePoisonDmgListener;
        }
        if (id == EBuffId.tcbf_poisonSlow) {
            WaveManager.Instance.OnSpawnEnemy += AddPoisonSlowListener;
        }
        if (id == EBuffId.tcbf_poisonDropCoin) {
            WaveManager.Instance.OnSpawnEnemy += AddPoisonDropCoinListener;
        }
        if (id == EBuffId.tcbf_poisonDieSpread) {
            WaveManager.Instance.OnSpawnEnemy += AddPoisonSpreadListener;
        }
        if (id == EBuffId.tcbf_damagePssblePoison) {
            GameManager.Instance.SceneManager_TD.OnAddCardType += DmgPssblePoison;
        }
        if (id == EBuffId.tcbf_incBurnDmg) {
            WaveManager.Instance.OnSpawnEnemy += AddIncreaseBurnDmgListener;
        }
        if (id == EBuffId.tcbf_burnChaotic) {
            WaveManager.Instance.OnSpawnEnemy += AddBurnChaoticListener;
        }
        if (id == EBuffId.tcbf_burnDropCoin) {
            WaveManager.Instance.OnSpawnEnemy += AddBurnDropCoinListener;
        }
        if (id == EBuffId.tcbf_burnDieExplode) {
            WaveManager.Instance.OnSpawnEnemy += AddBurnExplodeListener;
        }
        if (id == EBuffId.tcbf_damagePssbleBurn) {
            GameManager.Instance.SceneManager_TD.OnAddCardType += DmgPssbleBurn;
        }
        if (id == EBuffId.tcbf_towerIncAtkRotatable) {
            // The card hook makes each added building card rotatable, and the card-type hook adds
            // attack to each new building type.
            GameManager.Instance.SceneManager_TD.OnAddCard += TowerRotatable;
            GameManager.Instance.SceneManager_TD.OnAddCardType += TowerIncAtk;
            
        }
        if (id == EBuffId.tcbf_drawDecPrcRotatable) {
            GameManager.Instance.SceneManager_TD.OnDrawCard += DecPrcRotatable;
        }
        if (id == EBuffId.tcbf_drawPssbleOneSpace) {
            // Rolled once per draw over the whole hand.
            GameManager.Instance.SceneManager_TD.OnDrawCard += PssbleOneSpace;
        }
    }
    /// <summary>
    /// Raises MaxHeart by val times the current maximum, rounded down, and heals by the same amount
    /// so current hearts rise as well. For example, MaxHeart 20 with val 0.25 adds 5, for a maximum
    /// of 25. It runs at acquisition and on every deck initialisation, and each call builds on the
    /// new maximum.
    /// </summary>
    public void StrongerHomebaseHeart() {
        int increasing = Mathf.FloorToInt(HomeBaseController.Instance.MaxHeart * BuffDict[EBuffId.tcbf_strongerHeart].val);
        HomeBaseController.Instance.MaxHeart += increasing;
        HomeBaseController.Instance.RecoverHeart(increasing);
    }
    public void RemoveAllOwnedTreasure() {
        // Walks backwards so removing the current entry cannot shift an entry not yet visited. Set
        // effects are in the list too, so their handlers are removed as well.
        for (int i = OwnedTreasureBuff.Count - 1; i >= 0;i-- ) {
            FBuff buff = OwnedTreasureBuff[i];
            EndTreasureBuff(buff.id);
            OwnedTreasureBuff.TryRemove(buff);
        }
    }
    /// <summary>
    /// Removes the handlers that InitTreasureBuff subscribed for this id. Removing a handler that
    /// is not subscribed leaves a C# delegate unchanged, so an id that was never initialised does
    /// no harm. Card buffs, coins and other effects already granted stay in place. Without a
    /// tower-defense scene nothing is removed.
    /// </summary>
    public void EndTreasureBuff(EBuffId id) {
        if (!GameManager.Instance.SceneManager_TD) {
            return;
        }
        if (id == EBuffId.tcbf_getSkillUg) {
            GameManager.Instance.SceneManager_TD.OnInitializeDeck -= Lv1AddSkillUg;
        }
        if (id == EBuffId.tcbf_getRandTreasure) {
            GameManager.Instance.SceneManager_TD.OnInitializeDeck -= AddRandomTreasure;
        }

        if (id == EBuffId.tcbf_strongerHeart) {
            GameManager.Instance.SceneManager_TD.OnInitializeDeck -= StrongerHomebaseHeart;
        }
        if (id == EBuffId.tcbf_freePatch) {
            GameManager.Instance.SceneManager_TD.OnDrawCard -= FreePatch;
        }
        if (id == EBuffId.tcbf_enemyStickyBomb) {
            WaveManager.Instance.OnEnemyDie -= EnemySpawnStickyBomb;
        }
        if (id == EBuffId.tcbf_rmvBdStickyBomb) {
            BuildManager.Instance.OnPreRemoveBuilding -= BdSpawnStickyBomb;
        }
        if (id == EBuffId.tcbf_rcvHeart) {
            WaveManager.Instance.OnClearEnemyOfWave -= RecoverHeart;
        }
        if (id == EBuffId.tcbf_quickStartDecCD) {
            WaveManager.Instance.OnClickNextWaveBtn -= QuickStartDecCD;
        }
        if (id == EBuffId.tcbf_quickStartGetCoin) {
            WaveManager.Instance.OnClickNextWaveBtn -= QuickStartGetCoin;
        }
        if (id == EBuffId.tcbf_lastWaveGetCoin) {
            WaveManager.Instance.OnEnterNight -= LastWaveGetCoin;
        }
        if (id == EBuffId.tcbf_decCD) {
            GameManager.Instance.SceneManager_TD.OnInitializeSkill -= DecSkillCd;
        }
        if (id == EBuffId.tcbf_multicast) {
            SkillManager.Instance.OnSkillBegin -= MultiCast;
        }
        if (id == EBuffId.tcbf_incTowerMaxNum) {
            GameManager.Instance.SceneManager_TD.OnAddCardType -= IncTowerMaxNum;
        }
        if (id == EBuffId.tcbf_incEnemyCoin) {
            WaveManager.Instance.OnEnemyDie -= IncEnemyCoin;
        }
        if (id == EBuffId.tcbf_asmblyAddSv) {
            GameManager.Instance.SceneManager_TD.OnAddCardType -= AsmblyAddSv;
        }
        if (id == EBuffId.tcbf_allRotatable) {
            GameManager.Instance.SceneManager_TD.OnAddCard -= CardToRotatable;
        }
        if (id == EBuffId.tcbf_leakEnemyReturnHeart) {
            HomeBaseController.Instance.OnHeartMod -= OnHeartDecrease;
        }
        if(id == EBuffId.tcbf_getTreasureRwdCoin) {
            OnGetTreasureBuff -= AddTreasureGetCoin;
        }
        if (id == EBuffId.tcbf_getTreasureIncAtkDmg) {
            GameManager.Instance.SceneManager_TD.OnAddCardType -= IncAtkDmg;
        }
        if (id == EBuffId.tcbf_reviveAsmblyPoison) {
            CraftBarrack.OnBeginReviveStatic -= SpawnPoisonfield;
        }
        if (id == EBuffId.tcbf_reviveAsmblySlow) {
            CraftBarrack.OnBeginReviveStatic -= SpawnSlowfield;
        }
        if (id == EBuffId.tcbf_asmblyReviveInvincible) {
            CraftBarrack.OnServantReviveStatic -= ServantReviveInvincible;
        }
        if (id == EBuffId.tcbf_asmblyDecHpIncAtk) {
            GameManager.Instance.SceneManager_TD.OnAddCardType -= AsmblyDecHpIncAtk;
        }
        if (id == EBuffId.tcbf_asmblyReviveMod) {
            GameManager.Instance.SceneManager_TD.OnAddCardType -= AsmblyModRevive;
        }
        if (id == EBuffId.tcbf_energyRefill) {
            EnergyComponent.OnEnergyEmptyStatic -= EnergyRefill;
        }

        if (id == EBuffId.tcbf_towerIncAtkSpd) {
            GameManager.Instance.SceneManager_TD.OnAddCardType -= TowerIncAtkSpd;
        }
        if (id == EBuffId.tcbf_cardToSpaceOne) {
            GameManager.Instance.SceneManager_TD.OnAddCard -= CardToSpaceOne;
            BuildManager.Instance.OnEndBuild -= CardToSpaceOneCount;
        }
        if (id == EBuffId.tcbf_spaceOneIncAtk) {
            BuildManager.Instance.OnSetNewBuilding -= SpaceOneIncAtkDmg;
        }
        if (id == EBuffId.tcbf_spaceOneIncAtkSpd) {
            BuildManager.Instance.OnSetNewBuilding -= SpaceOneIncAtkSpd;
        }
        if (id == EBuffId.tcbf_spaceOneIncAtkRng) {
            BuildManager.Instance.OnSetNewBuilding -= SpaceOneIncAtkRng;
        }
        if (id == EBuffId.tcbf_spaceOneIncHp) {
            BuildManager.Instance.OnSetNewBuilding -= SpaceOneIncHp;
        }
        if (id == EBuffId.tcbf_rmvBdFreeRotatable) {
            BuildManager.Instance.OnRemoveBuild -= RemovedCardFreeRotatable;
        }
        if (id == EBuffId.tcbf_allTowerAtkSlow) {
            BuildManager.Instance.OnEndBuild -= AddTowerAtkSlow;
            BuildManager.Instance.OnRemoveBuild -= RemoveTowerAtkSlow;
        }
        if (id == EBuffId.tcbf_farTowerIncAtk) {
            BuildManager.Instance.OnSetNewBuilding -= ShowHomebaseSurroundGridIncAtk;
            BuildManager.Instance.OnEndBuild -= HideHomebaseSurroundGridIncAtk;
        }
        if (id == EBuffId.tcbf_closeTowerIncAtkRng) {
            BuildManager.Instance.OnSetNewBuilding -= ShowHomebaseSurroundGridIncAtkRng;
            BuildManager.Instance.OnEndBuild -= HideHomebaseSurroundGridIncAtkRng;
        }

        if (id == EBuffId.tcbf_towerPrcDiscount) {
            GameManager.Instance.SceneManager_TD.OnAddCardType -= TowerDecPrc;
        }
        if (id == EBuffId.tcbf_asmblyPrcDiscount) {
            GameManager.Instance.SceneManager_TD.OnAddCardType -= AsmblyDecPrc;
        }

        if (id == EBuffId.tcbf_homebaseDecHeartIncAtk) {
            HomeBaseController.Instance.OnHeartMod -= DecHeartIncAtk;
        }
        if (id == EBuffId.tcbf_homebaseHeartLowIncAtk) {
            HomeBaseController.Instance.OnHeartMod -= LowHeartAddIncAtk;
            BuildManager.Instance.OnSetNewBuilding -= LowHeartAddIncAtkToNewBuilding;
        }
        if (id == EBuffId.tcbf_asmblyIncAtkSpd) {
            GameManager.Instance.SceneManager_TD.OnAddCardType -= AsmblyIncAtkSpd;
        }
        if (id == EBuffId.tcbf_incPoisonDmg) {
            WaveManager.Instance.OnSpawnEnemy -= AddIncreasePoisonDmgListener;
        }
        if (id == EBuffId.tcbf_poisonSlow) {
            WaveManager.Instance.OnSpawnEnemy -= AddPoisonSlowListener;
        }
        if (id == EBuffId.tcbf_poisonDropCoin) {
            WaveManager.Instance.OnSpawnEnemy -= AddPoisonDropCoinListener;
        }
        if (id == EBuffId.tcbf_poisonDieSpread) {
            WaveManager.Instance.OnSpawnEnemy -= AddPoisonSpreadListener;
        }
        if (id == EBuffId.tcbf_damagePssblePoison) {
            GameManager.Instance.SceneManager_TD.OnAddCardType -= DmgPssblePoison;
        }
        if (id == EBuffId.tcbf_incBurnDmg) {
            WaveManager.Instance.OnSpawnEnemy -= AddIncreaseBurnDmgListener;
        }
        if (id == EBuffId.tcbf_burnChaotic) {
            WaveManager.Instance.OnSpawnEnemy -= AddBurnChaoticListener;
        }
        if (id == EBuffId.tcbf_burnDropCoin) {
            WaveManager.Instance.OnSpawnEnemy -= AddBurnDropCoinListener;
        }
        if (id == EBuffId.tcbf_burnDieExplode) {
            WaveManager.Instance.OnSpawnEnemy -= AddBurnExplodeListener;
        }
        if (id == EBuffId.tcbf_damagePssbleBurn) {
            GameManager.Instance.SceneManager_TD.OnAddCardType -= DmgPssbleBurn;
        }
        if (id == EBuffId.tcbf_towerIncAtkRotatable) {
            GameManager.Instance.SceneManager_TD.OnAddCardType -= TowerIncAtk;
            GameManager.Instance.SceneManager_TD.OnAddCard -= TowerRotatable;
        }
        if (id == EBuffId.tcbf_drawDecPrcRotatable) {
            GameManager.Instance.SceneManager_TD.OnDrawCard -= DecPrcRotatable;
        }
    }
    /// <summary>
    /// From level 2 on, the deck-initialisation hook does nothing.
    /// </summary>
    private void Lv1AddSkillUg() {
        if (GameManager.Instance.SceneManager_TD.thisLv > 1) {
            return;
        }
        AddSkillUg();
    }

    /// <summary>
    /// Attaches a SkillUgPicker to this manager's GameObject with MaxInteractNum 2 and choiceNum 4.
    /// Each call adds another component.
    /// </summary>
    private void AddSkillUg() {
        SkillUgPicker skillUgPicker = gameObject.AddComponent<SkillUgPicker>();
        skillUgPicker.MaxInteractNum = 2;
        skillUgPicker.choiceNum = 4;
    }
    /// <summary>
    /// val is the chance here, so val 0.3 adds a card on about 30% of draws. The card is a
    /// single-use po_patchLand card passed to AddCardToDeck with the arguments 1 and 0.
    /// </summary>
    private void FreePatch() {
        if (UnityEngine.Random.value < GetBuffById(EBuffId.tcbf_freePatch).val) {
            FCardInfo card = new FCardInfo(EPropId.po_patchLand);
            card.bSingleUse = true;
            GameManager.Instance.SceneManager_TD.AddCardToDeck(card, 1, 0);
        }
    }
    /// <summary>
    /// Drops a sticky bomb where a building is about to be removed. Assembly items, neutral
    /// buildings, rally flags and ids for which IsEnemySv is true are excluded.
    /// </summary>
    private void BdSpawnStickyBomb(Building buildComp, bool bReturnMat) {
        if (!PropManager.IsAssemblyItem(buildComp.id) && !PropManager.IsNeutralBuilding(buildComp.id) && !PropManager.IsRallyFlag(buildComp.id) && !PropManager.IsEnemySv(buildComp.id)) {
            GameManager.Instance.Spawn(PropManager.GetPropGO(EPropId.pi_stickyBomb_i), buildComp.transform.position);
        }
    }
    /// <summary>
    /// val is the drop chance for each enemy death.
    /// </summary>
    private void EnemySpawnStickyBomb(Transform tf) {
        if (Random.value < Instance.GetBuffById(EBuffId.tcbf_enemyStickyBomb).val) {
            GameManager.Instance.Spawn(PropManager.GetPropGO(EPropId.pi_stickyBomb_i), tf.position);
        }
    }
    /// <summary>
    /// Unlike FreePatch, this uses possibility as the chance and val, truncated to an int, as the
    /// hearts restored. For example, possibility 0.5 and val 2.7 restore 2 hearts after half of the
    /// cleared waves.
    /// </summary>
    private void RecoverHeart(int wave) {
        FBuff buff = Instance.GetBuffById(EBuffId.tcbf_rcvHeart);
        if (Random.value < buff.possibility) {
            HomeBaseController.Instance.RecoverHeart((int)buff.val);
        }
    }
    /// <summary>
    /// Only losses trigger this, and only while hearts remain above zero, so the loss that empties
    /// the base is never returned. The chance is possibility and the amount is val truncated.
    /// </summary>
    private void OnHeartDecrease(int heartMod) {
        FBuff buff = Instance.GetBuffById(EBuffId.tcbf_leakEnemyReturnHeart);
        if (heartMod < 0 && HomeBaseController.Instance.Heart > 0 && UnityEngine.Random.value < buff.possibility) {
            HomeBaseController.Instance.RecoverHeart((int)buff.val);
        }
    }
    /// <summary>
    /// Moves each skill's lastUseTime back by the unused share of the preparation time times val,
    /// so cooldowns look further along. For example, WavePrepTime 30, portion 0.25 and val 0.5 move
    /// it back 11.25 seconds. The infinite-mode scene supplies its own PortionOfWaveNow.
    /// </summary>
    private void QuickStartDecCD() {
        foreach (var skill in SkillManager.Instance.SkillList) {
            float portion = ((GameManager.Instance.SceneManager_TD as SceneManagerInfinity) ? (GameManager.Instance.SceneManager_TD as SceneManagerInfinity).PortionOfWaveNow : WaveManager.Instance.PortionOfWaveNow);
            skill.lastUseTime -= WaveManager.Instance.WavePrepTime * (1 - portion) * Instance.GetBuffById(EBuffId.tcbf_quickStartDecCD).val;
        }
    }
    /// <summary>
    /// BrokenWave is set to 1 before Repair runs.
    /// </summary>
    private void BaseRepairShield() {
        HomeBaseController.Instance.BrokenWave = 1;
        HomeBaseController.Instance.Repair();
    }
    /// <summary>
    /// Spawns a debuff-immune nsv_techMuzzle at the home base only when nothing on physics layer 20
    /// overlaps a Vector2.one * 3 box at the world origin.
    /// </summary>
    private void BaseBrokeGuard() {
        if(!EasyPhysics.OverlapBox(Vector2.zero, Vector2.one * 3, 0, 1<<20)) {
            Vector3 pos = HomeBaseController.Instance.transform.position;
            GameManager.Instance.Spawn(PropManager.GetPropGO(EPropId.nsv_techMuzzle), pos).GetComponent<BuffComponent>().bImmuneDebuff = true;
        }
    }
    /// <summary>
    /// Spawns coins at the cursor, based on the next wave's totalCoinNum. The amount is 80% of that
    /// total lerped towards 0 by portion. For example, totalCoinNum 50 and portion 0.25 give
    /// Lerp(40, 0, 0.25) = 30 coins. Mathf.Lerp clamps portion to 0..1, so portion 1 gives 0.
    /// </summary>
    private void QuickStartGetCoin() {
        SceneManagerTowerDefense scene_td = GameManager.Instance.SceneManager_TD;
        WaveManager wave_tg = WaveManager.Instance;
        Vector3 pos = Camera.main.ScreenToWorldPoint(UnityEngine.Input.mousePosition);
        // Puts the coins at z 0 instead of the depth that ScreenToWorldPoint returns.
        pos.z = 0;
        float portion = ((scene_td as SceneManagerInfinity) ? (scene_td as SceneManagerInfinity).PortionOfWaveNow : wave_tg.PortionOfWaveNow);
        int coinAmouont = Mathf.RoundToInt(Mathf.Lerp(scene_td.currentMission.selectedLevelPreset.GetEnmWaveInfo(wave_tg.WaveCount + 1).totalCoinNum * 0.8f, 0, portion));
        ItemManager.Instance.SpawnItem(EPropId.misc_coin, pos, Vector3.up, coinAmouont, 30, 1);
    }
    /// <summary>
    /// Pays when night begins once the wave number reaches the mission's TotalWaveCount. The
    /// payment is val rounded to the nearest int, spawned at the home base.
    /// </summary>
    private void LastWaveGetCoin(int wave) {
        if (wave >= GameManager.Instance.SceneManager_TD.currentMission.TotalWaveCount) {
            int coinAmouont = Mathf.RoundToInt(Instance.GetBuffById(EBuffId.tcbf_lastWaveGetCoin).val);
            ItemManager.Instance.SpawnItem(EPropId.misc_coin, HomeBaseController.Instance.transform.position, Vector3.up, coinAmouont, 30, 1);
        }
    }
    /// <summary>
    /// Multiplies the shared CDMod on each skill initialisation; val 0.8 scales it by 0.8.
    /// </summary>
    private void DecSkillCd() {
        SkillManager.Instance.CDMod *= Instance.GetBuffById(EBuffId.tcbf_decCD).val;
    }
    /// <summary>
    /// With chance possibility, sets lastUseTime to val as an absolute value, not as an offset from
    /// the current time.
    /// </summary>
    private void MultiCast(PlayerSkill skill) {
        float timing = Instance.GetBuffById(EBuffId.tcbf_multicast).val;
        float possibility = Instance.GetBuffById(EBuffId.tcbf_multicast).possibility;
        if (UnityEngine.Random.value < possibility) {
            skill.lastUseTime = timing;
        }
    }
    private void IncAllTowerMaxNum() {
        foreach (var pair in BuildManager.Instance.AllCardTypeInfo) {
            IncTowerMaxNum(pair.Value);
        }
    }
    /// <summary>
    /// Only buildings that TeamManager maps to a team get cardbf_MaxNumOffset, with val truncated
    /// to an int, so 1.9 gives 1.
    /// </summary>
    private void IncTowerMaxNum(FCardTypeInfo cardTypeInfo) {
        if (PropManager.IsBuilding(cardTypeInfo.id) && TeamManager.Instance.GetTeamByCard(cardTypeInfo.id)!=ETeamId.none) {
            GameManager.Instance.SceneManager_TD.AddBuffToCard(cardTypeInfo.id, new FBuffOvrdInfo() {
                id = EBuffId.cardbf_MaxNumOffset,
                ovrdVal = (int)Instance.GetBuffById(EBuffId.tcbf_incTowerMaxNum).val,
            });
        }
    }
    /// <summary>
    /// Rounds the scaled coin count randomly so the average drop equals the exact product. For
    /// example, spawnCoin 2 with val 1.15 gives 2.3, paid as 3 with chance 0.3 and as 2 otherwise.
    /// A product of zero or less spawns nothing.
    /// </summary>
    private void IncEnemyCoin(Transform tf) {
        if(tf.GetComponent<Enemy>() ) {
           float coin = tf.GetComponent<Enemy>().spawnCoin * Instance.GetBuffById(EBuffId.tcbf_incEnemyCoin).val;
            if (coin > 0) {
                tf.GetComponent<Enemy>().SpawnCoin(Random.value < coin - Mathf.Floor(coin)? Mathf.CeilToInt(coin) : Mathf.FloorToInt(coin));
            }
        }
    }
    /// <summary>
    /// No overrides are set, so only the id goes to AddBuffToCard.
    /// </summary>
    private void AsmblyAddSv(FCardTypeInfo cardTypeInfo) {
        if (PropManager.IsAssemblyItem(cardTypeInfo.id)) {
            FBuffOvrdInfo buffInfo = new FBuffOvrdInfo() {
                id = EBuffId.cardbf_addSv,
            };
            GameManager.Instance.SceneManager_TD.AddBuffToCard(cardTypeInfo.id, buffInfo);
        }
    }
    private void AllAsmblyAddSv() {
        foreach (var pair in BuildManager.Instance.AllCardTypeInfo) {
            AsmblyAddSv(pair.Value);
        }
    }
    /// <summary>
    /// Applied to every card type without a building or assembly filter, as basebf_atkModOffset
    /// with val and a duration of 999.
    /// </summary>
    private void IncAtkDmg(FCardTypeInfo cardTypeInfo) {
        FBuffOvrdInfo buffInfo = new FBuffOvrdInfo() {
            id = EBuffId.basebf_atkModOffset,
            ovrdVal =Instance.GetBuffById(EBuffId.tcbf_getTreasureIncAtkDmg).val,
            ovrdDuration = 999f
        };
        GameManager.Instance.SceneManager_TD.AddBuffToCard(cardTypeInfo.id, buffInfo);
    }
    private void AllCardIncAtkDmg() {
        foreach (var pair in BuildManager.Instance.AllCardTypeInfo) {
            IncAtkDmg(pair.Value);
        }
    }
    // Buff for Assembly
    private void AsmblyDecHpIncAtk(FCardTypeInfo cardTypeInfo) {
        // Each sub-buff of the treasure's FMultiBuff prototype becomes its own card buff with that
        // sub-buff's id, val and duration. A plain FBuff adds nothing.
        if (PropManager.IsAssemblyItem(cardTypeInfo.id)) {
            if(BuffDict.TryGetValue(EBuffId.tcbf_asmblyDecHpIncAtk, out FBuff fBuff)) {
                if(fBuff is FMultiBuff) {
                    foreach (var info in (fBuff as FMultiBuff).subBuffs) {
                        FBuffOvrdInfo buffInfo = new FBuffOvrdInfo() {
                            id = info.id,
                            ovrdVal = info.val,
                            ovrdDuration = info.duration

                        };
                        GameManager.Instance.SceneManager_TD.AddBuffToCard(cardTypeInfo.id, buffInfo);
                    }
                }
            }
        }
    }
    private void AllAsmblyDecHpIncAtk() {
        foreach (var pair in BuildManager.Instance.AllCardTypeInfo) {
            AsmblyDecHpIncAtk(pair.Value);
        }
    }
    /// <summary>
    /// Turns the treasure's val and duration into a cardbf_reviveMod on assembly cards. An id
    /// absent from BuffDict is skipped.
    /// </summary>
    private void AsmblyModRevive(FCardTypeInfo cardTypeInfo) {
        if (PropManager.IsAssemblyItem(cardTypeInfo.id)) {
            if (BuffDict.TryGetValue(EBuffId.tcbf_asmblyReviveMod, out FBuff inFBuff)) {
                FBuffOvrdInfo buffInfo = new FBuffOvrdInfo() {
                    id = EBuffId.cardbf_reviveMod,
                    ovrdVal = inFBuff.val,
                    ovrdDuration = inFBuff.duration
                };
                GameManager.Instance.SceneManager_TD.AddBuffToCard(cardTypeInfo.id, buffInfo);
            }
        }
    }
    private void AllAsmblyModRevive() {
        foreach (var pair in BuildManager.Instance.AllCardTypeInfo) {
            AsmblyModRevive(pair.Value);
        }
    }
    /// <summary>
    /// Building card types get basebf_atkSpdMod from this treasure's val and duration;
    /// AsmblyIncAtkSpd does the same for assembly items from its own treasure.
    /// </summary>
    private void TowerIncAtkSpd(FCardTypeInfo cardTypeInfo) {
        if (PropManager.IsBuilding(cardTypeInfo.id)) {
            if (BuffDict.TryGetValue(EBuffId.tcbf_towerIncAtkSpd, out FBuff fbuff)) {
                FBuffOvrdInfo buffInfo = new FBuffOvrdInfo() {
                    id = EBuffId.basebf_atkSpdMod,
                    ovrdVal = fbuff.val,
                    ovrdDuration = fbuff.duration
                };
                GameManager.Instance.SceneManager_TD.AddBuffToCard(cardTypeInfo.id, buffInfo);
            }
        }
    }
    private void AllTowerIncAtkSpd() {
        foreach (var pair in BuildManager.Instance.AllCardTypeInfo) {
            TowerIncAtkSpd(pair.Value);
        }
    }
    private void AsmblyIncAtkSpd(FCardTypeInfo cardTypeInfo) {
        if (PropManager.IsAssemblyItem(cardTypeInfo.id)) {
            if (BuffDict.TryGetValue(EBuffId.tcbf_asmblyIncAtkSpd, out FBuff fbuff)) {
                FBuffOvrdInfo buffInfo = new FBuffOvrdInfo() {
                    id = EBuffId.basebf_atkSpdMod,
                    ovrdVal = fbuff.val,
                    ovrdDuration = fbuff.duration
                };
                GameManager.Instance.SceneManager_TD.AddBuffToCard(cardTypeInfo.id, buffInfo);
            }
        }
    }
    private void AllAsmblyIncAtkSpd() {
        foreach (var pair in BuildManager.Instance.AllCardTypeInfo) {
            AsmblyIncAtkSpd(pair.Value);
        }
    }
    /// <summary>
    /// Runs for every card added to the deck, forcing it to be rotatable.
    /// </summary>
    private void CardToRotatable(FCardInfo card) {
        card.bForceRotatable = true;
    }
    private void AllCardToRotatable() {
        foreach (var card in BuildManager.Instance.AllCards) {
            CardToRotatable(card);
        }
    }
    /// <summary>
    /// Reads the use counter from the owned clone, so the treasure must be in OwnedTreasureBuff.
    /// Once activeCount reaches countDuration, new cards keep their size. Only assembly items and
    /// props with a child named bdBase are shrunk to oneOne.
    /// </summary>
    private void CardToSpaceOne(FCardInfo card) {
        FBuff buff = OwnedTreasureBuff.Find(bf => bf.id == EBuffId.tcbf_cardToSpaceOne);
        if (buff.activeCount >= buff.countDuration) {
            return;
        }
        if (PropManager.IsAssemblyItem(card.id) || PropManager.GetPropGO(card.id).transform.FindDeepChild("bdBase")) {
            card.space = ESpace.oneOne;
        }
    }
    private void AllCardToSpaceOne() {
        foreach (var card in BuildManager.Instance.AllCards) {
            CardToSpaceOne(card);
        }
    }
    private void CardToSpaceOneCount(Building buildComp) {
        // Counts a use only when the built object stands as oneOne while its prefab's Building is
        // not oneOne, which means this treasure converted it.
        if (buildComp && buildComp.space == ESpace.oneOne && PropManager.GetProp(buildComp.id).GetComponent<Building>().space != ESpace.oneOne) {
            FBuff buff = OwnedTreasureBuff.Find(bf => bf.id == EBuffId.tcbf_cardToSpaceOne);
            buff.activeCount++;
            // On the use that reaches countDuration, cards in the pile and in the hand get the
            // prefab's space back. For example, countDuration 3 restores them on the third
            // converted build.
            if (buff.activeCount >= buff.countDuration) {
                foreach (var card1 in BuildManager.Instance.InPileCards) {
                    card1.space = PropManager.GetProp(card1.id).GetComponent<Building>().space;
                }
                foreach (var card2 in BuildManager.Instance.InHandCards) {
                    card2.space = PropManager.GetProp(card2.id).GetComponent<Building>().space;
                }
            }
            UIManager.Instance.UITopPanel.RefreshPanel();
        }
    }
    /// <summary>
    /// Only oneOne buildings with a BuffComponent get basebf_atkModOffset. Unlike the three
    /// handlers below, this one does not require inCard.
    /// </summary>
    private void SpaceOneIncAtkDmg(Building buildComp) {
        if(buildComp && buildComp.space == ESpace.oneOne && buildComp.TryGetComponent<BuffComponent>(out var buffComp)) {
            FBuffOvrdInfo buffInfo = new FBuffOvrdInfo() {
                id = EBuffId.basebf_atkModOffset,
                ovrdVal = Instance.GetBuffById(EBuffId.tcbf_spaceOneIncAtk).val,
                ovrdDuration = 999f
            };
            buffComp.AddBuff(buffInfo);
        }
    }
    /// <summary>
    /// Runs the handler on each placed building so a newly gained treasure also reaches buildings
    /// already on the map.
    /// </summary>
    private void AllBuildingAddBuff(UnityAction<Building> Action) {
        foreach (var bd in BuildManager.Instance.PlacedBuildingsList) {
            Action(bd);
        }
    }
    /// <summary>
    /// Attack speed is added as a percentage offset. Range and max HP below follow the same oneOne
    /// and card checks.
    /// </summary>
    private void SpaceOneIncAtkSpd(Building buildComp) {
        if (buildComp &&buildComp.inCard != null && buildComp.space == ESpace.oneOne && buildComp.TryGetComponent<BuffComponent>(out var buffComp)) {
            FBuffOvrdInfo buffInfo = new FBuffOvrdInfo() {
                id = EBuffId.basebf_atkSpdPctgOffset,
                ovrdVal = Instance.GetBuffById(EBuffId.tcbf_spaceOneIncAtkSpd).val,
                ovrdDuration = 999f
            };
            buffComp.AddBuff(buffInfo);
        }
    }
    private void SpaceOneIncAtkRng(Building buildComp) {
        if (buildComp && buildComp.inCard != null && buildComp.space == ESpace.oneOne && buildComp.TryGetComponent<BuffComponent>(out var buffComp)) {
            FBuffOvrdInfo buffInfo = new FBuffOvrdInfo() {
                id = EBuffId.basebf_atkRangeOffset,
                ovrdVal = Instance.GetBuffById(EBuffId.tcbf_spaceOneIncAtkRng).val,
                ovrdDuration = 999f
            };
            buffComp.AddBuff(buffInfo);
        }
    }
    private void SpaceOneIncHp(Building buildComp) {
        if (buildComp != null && buildComp.inCard != null && buildComp.space == ESpace.oneOne && buildComp.TryGetComponent<BuffComponent>(out var buffComp)) {
            FBuffOvrdInfo buffInfo = new FBuffOvrdInfo() {
                id = EBuffId.basebf_maxHpPctgOffset,
                ovrdVal = Instance.GetBuffById(EBuffId.tcbf_spaceOneIncHp).val,
                ovrdDuration = 999f
            };
            buffComp.AddBuff(buffInfo);
        }
    }
    /// <summary>
    /// Removes itself from OnRemoveBuild when the treasure is no longer owned.
    /// </summary>
    private void RemovedCardFreeRotatable(Building bd, bool returnMat) {
        FBuff buff = OwnedTreasureBuff.Find(bf => bf.id == EBuffId.tcbf_rmvBdFreeRotatable);
        if(buff == null) {
            BuildManager.Instance.OnRemoveBuild -= RemovedCardFreeRotatable;
            return;
        }
        // While uses remain and the removed building came from a card, that card is made free
        // (priceOffset -999) and rotatable, and is moved from the pile to the hand.
        if (buff.activeCount < buff.countDuration && bd.inCard != null) {
            // A card that is already free and rotatable is skipped and uses no charge. With
            // countDuration 2, two removed buildings return their cards this way.
            if (bd.inCard.priceOffset > -999 || !bd.inCard.bForceRotatable)
            {
                bd.inCard.priceOffset = -999;
                bd.inCard.bForceRotatable = true;
                BuildManager.Instance.InPileCards.TryRemove(bd.inCard);
                BuildManager.Instance.InHandCards.Add(bd.inCard);
                UIManager.Instance.UIBuildPanel.RefreshPanel();
                buff.activeCount++;
                UIManager.Instance.UITopPanel.RefreshPanel();
            }
        }
    }
    /// <summary>
    /// Picks (int)val ids at random from the scatter treasures and set members that are not yet
    /// owned, then adds each one. When this runs from AddTreasureBuff, tcbf_getRandTreasure is
    /// already owned, so it cannot pick itself. Each pick goes through AddTreasureBuff and may
    /// complete a set.
    /// </summary>
    private void AddRandomTreasure() {
        List<EBuffId> candidate = new List<EBuffId>();
        candidate.AddRange(ScatterTreasureBuff);
        foreach(var s in TreasureSets) {
            foreach(var id in s.contains) {
                candidate.AddNew(id);
            }
        }
        candidate = candidate
            .FindAll(id => !OwnedTreasureBuff.Any(bf => bf.id == id))
            .RandomItems((int)GetBuffById(EBuffId.tcbf_getRandTreasure).val);
        foreach(var c in candidate) {
            AddTreasureBuff(c);
        }
    }
    /// <summary>
    /// Pays val coins on every later acquisition, including set effects and random picks, because
    /// each one raises OnGetTreasureBuff.
    /// </summary>
    private void AddTreasureGetCoin(EBuffId buffId) {
        if(BuffDict.TryGetValue(EBuffId.tcbf_getTreasureRwdCoin, out FBuff fBuff)) { 
            PlayerController.Instance.AddCoin((int)fBuff.val, false);
        }
    }
    /// <summary>
    /// When a servant begins reviving and its barrack is not already marked as reviving, a copy of
    /// the treasure's atkProp is spawned on every grid of the barrack's building. Each copy deals
    /// the servant's ModedAtk and is tied to the barrack through AutoDespawnByRevive and the
    /// OnServantRivive event.
    /// </summary>
    private void SpawnPoisonfield(Servant sv) {
        FBuff fBuff;
        if (sv.barrack && !sv.barrack.revivingSv && BuffDict.TryGetValue(EBuffId.tcbf_reviveAsmblyPoison, out fBuff)) {
            foreach (var pos in sv.barrack.thisBuilding.GetGridsPosition()) {
                var atkProp = GameManager.Instance.Spawn(fBuff.atkProp.gameObject, pos).GetComponent<AttackProp>();
                atkProp.SetupAllProp(sv.transform, new FAtkParam() { MDamage = sv.GetComponent<AIController>().ModedAtk });
                var autoDespawn = atkProp.GetComponent<AutoDespawnByRevive>();
                autoDespawn.barrack = sv.barrack;
                sv.barrack.OnServantRivive += autoDespawn.OnServantRevive;
            }
        }
    }
    private void SpawnSlowfield(Servant sv) {
        FBuff fBuff;
        if (sv.barrack && !sv.barrack.revivingSv && BuffDict.TryGetValue(EBuffId.tcbf_reviveAsmblySlow, out fBuff)) {
            foreach (var pos in sv.barrack.thisBuilding.GetGridsPosition()) {
                var atkProp = GameManager.Instance.Spawn(fBuff.atkProp.gameObject, pos).GetComponent<AttackProp>();
                // Uses fixed parameters instead of treasure values: MDamage 0.1, buffDuration 0.5
                // and buffVal 0.75.
                atkProp.SetupAllProp(sv.transform, new FAtkParam { MDamage = 0.1f, buffDuration = 0.5f, buffVal = 0.75f });
                var autoDespawn = atkProp.GetComponent<AutoDespawnByRevive>();
                autoDespawn.barrack = sv.barrack;
                sv.barrack.OnServantRivive += autoDespawn.OnServantRevive;
            }
        }
    }
    /// <summary>
    /// Gives the revived servant bf_invincible with a duration of 999 and countDuration set to val
    /// truncated. Without a BuffComponent nothing is added.
    /// </summary>
    private void ServantReviveInvincible(Servant sv) {
        if(sv && sv.transform && BuffDict.TryGetValue(EBuffId.tcbf_asmblyReviveInvincible, out FBuff buff)) {
            var newBuff = sv.GetComponent<BuffComponent>()?.AddBuff(EBuffId.bf_invincible, ovrdDuration: 999);
            if(newBuff != null) {
                newBuff.countDuration = (int)buff.val;
            }
        }
    }
    /// <summary>
    /// Skips objects on layers 12, 19 and 27. With chance val (the negated &gt;= test means
    /// Random.value &lt; val), a component at or below zero energy is refilled to MaxEnergy and
    /// recieverFX is spawned as its child.
    /// </summary>
    private void EnergyRefill(EnergyComponent energyComp) {
        FBuff fBuff;
        if(energyComp.gameObject.layer != 12 && energyComp.gameObject.layer != 19 && energyComp.gameObject.layer != 27 && energyComp.Energy <= 0 && BuffDict.TryGetValue(EBuffId.tcbf_energyRefill, out fBuff) && !(Random.value >= fBuff.val)) {
            energyComp.RecoverEnergy(energyComp.MaxEnergy, false);
            GameManager.Instance.Spawn(fBuff.recieverFX, energyComp.transform.position, energyComp.transform);
        }
    }
    /// <summary>
    /// Hooks the slow onto every non-special AIActionBaseAttack of a card-placed building's
    /// AIController. RemoveTowerAtkSlow unhooks it when the building is removed.
    /// </summary>
    private void AddTowerAtkSlow(Building bd) {
        if (bd && bd.inCard != null && PropManager.IsBuilding(bd.id) && bd.TryGetComponent<AIController>(out var aIController)) {
            foreach (var requireInfo in aIController.ActionRequirementList) {
                foreach (var action in requireInfo.actions) {
                    if (action is AIActionBaseAttack && !(action as AIActionBaseAttack).bSpecialAtk) {
                        (action as AIActionBaseAttack).OnSpawnAtkProp += OnTowerAtkAddSlowBuff;
                    }
                }
            }
        }
    }
    private void RemoveTowerAtkSlow(Building bd, bool returnMat) {
        if (PropManager.IsBuilding(bd.id) && bd.TryGetComponent<AIController>(out var aIController)) {
            foreach (var requireInfo in aIController.ActionRequirementList) {
                foreach (var action in requireInfo.actions) {
                    if (action is AIActionBaseAttack && !(action as AIActionBaseAttack).bSpecialAtk) {
                        (action as AIActionBaseAttack).OnSpawnAtkProp -= OnTowerAtkAddSlowBuff;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Each spawned attack prop carries dbf_slow50 with the treasure's val as an extra buff.
    /// </summary>
    private void OnTowerAtkAddSlowBuff(AttackProp atkProp) {
        if(BuffDict.TryGetValue(EBuffId.tcbf_allTowerAtkSlow, out FBuff fBuff)) {
            atkProp.ExtraAtkPropBuffInfoList.Add(new FBuffOvrdInfo() { id = EBuffId.dbf_slow50, ovrdVal = fBuff.val });
        }
    }
    /// <summary>
    /// Finds the territory named after buffId, creating it on first use from the home base cell
    /// plus the cells that CellGetNeighboursWithinRange returns for 0 to 9. Later calls find it by
    /// name. Creating it also sets a green visible border and a grid-wide frontier thickness of
    /// 5000.
    /// </summary>
    private TGS.Territory GetTerritory(EBuffId buffId) {
        TGS.Territory territory = LandManager.Instance.TGS.territories.Find(t => t.name == buffId.ToString());
        if (territory == null) {
            TGS.Cell centreCell = LandManager.Instance.TGS.CellGetAtPosition(HomeBaseController.Instance.transform.position);
            List<int> cells = LandManager.Instance.TGS.CellGetNeighboursWithinRange(centreCell.index, 0, 9);
            cells.AddNew(centreCell.index);
            var newt = LandManager.Instance.TGS.TerritoryCreate(cells);
            newt.name = buffId.ToString();
            newt.frontierColor = Color.green;
            newt.borderVisible = true;
            LandManager.Instance.TGS.territoryFrontiersThickness = 5000f;
            return newt;
        }
        return territory;
    }
    /// <summary>
    /// Shows the territories while a building is being set. GetTerritory makes sure the area exists
    /// first.
    /// </summary>
    private void ShowHomebaseSurroundGridIncAtk(Building bd) {
        if(!PropManager.IsBuilding(bd.id)) { 
            return;
        }
        TGS.Territory territory = GetTerritory(EBuffId.tcbf_farTowerIncAtk);
        LandManager.Instance.TGS.showTerritories = true;
    }
    /// <summary>
    /// Hides the overlay for any building. It then gives basebf_atkModOffset only to buildings with
    /// no grid inside the area, since a single cell inside returns early.
    /// </summary>
    private void HideHomebaseSurroundGridIncAtk(Building bd) {
        LandManager.Instance.TGS.showTerritories = false;
        if(bd && PropManager.IsBuilding(bd.id) && bd.TryGetComponent<BuffComponent>(out var buffComp)) {
            var territory = GetTerritory(EBuffId.tcbf_farTowerIncAtk);
            foreach (Vector2 grid in bd.GetGridsPosition()) {
                if(territory.cells.Contains(LandManager.Instance.TGS.CellGetAtWorldPosition(grid))) {
                    return;
                }
            }
            FBuffOvrdInfo buffInfo = new FBuffOvrdInfo() {
                id = EBuffId.basebf_atkModOffset,
                ovrdVal = Instance.GetBuffById(EBuffId.tcbf_farTowerIncAtk).val,
                ovrdDuration = 999f
            };
            buffComp.AddBuff(buffInfo);
        }
    }
    private void ShowHomebaseSurroundGridIncAtkRng(Building bd) {
        if (!PropManager.IsBuilding(bd.id)) {
            return;
        }
        TGS.Territory territory = GetTerritory(EBuffId.tcbf_closeTowerIncAtkRng);
        LandManager.Instance.TGS.showTerritories = true;
    }
    /// <summary>
    /// The range counterpart works the other way: basebf_atkRangeOffset goes to buildings with at
    /// least one grid inside, and the break stops it from being added once per matching cell.
    /// </summary>
    private void HideHomebaseSurroundGridIncAtkRng(Building bd) {
        LandManager.Instance.TGS.showTerritories = false;
        if (bd && PropManager.IsBuilding(bd.id) && bd.TryGetComponent<BuffComponent>(out var buffComp)) {
            var territory = GetTerritory(EBuffId.tcbf_closeTowerIncAtkRng);
            foreach (Vector2 grid in bd.GetGridsPosition()) {
                if (territory.cells.Contains(LandManager.Instance.TGS.CellGetAtWorldPosition(grid))) {
                    FBuffOvrdInfo buffInfo = new FBuffOvrdInfo() {
                        id = EBuffId.basebf_atkRangeOffset,
                        ovrdVal = Instance.GetBuffById(EBuffId.tcbf_closeTowerIncAtkRng).val,
                        ovrdDuration = 999f
                    };
                    buffComp.AddBuff(buffInfo);
                    break;
                }
            }
        }
    }
    /// <summary>
    /// The refund for each card building already placed is val times the prefab price, truncated.
    /// For example, val 0.2 and price 55 refund 11 coins.
    /// </summary>
    private void AllTowerDecPrc() {
        foreach (var pair in BuildManager.Instance.AllCardTypeInfo) {
           TowerDecPrc(pair.Value);
        }
        foreach (var bd in BuildManager.Instance.PlacedBuildingsList) {
            if (bd.inCard != null && PropManager.IsBuilding(bd.id)) {
                float offset = BuffDict[EBuffId.tcbf_towerPrcDiscount].val * PropManager.GetProp(bd.id).GetPrice();
                PlayerController.Instance.AddCoin((int)offset, false);
            }
        }
    }
    /// <summary>
    /// The card discount is the same product rounded down and applied as a negative
    /// cardbf_priceOffset, so val 0.2 and price 55 give -11.
    /// </summary>
    private void TowerDecPrc(FCardTypeInfo cardTypeInfo) {
        if (PropManager.IsBuilding(cardTypeInfo.id)) {
            int priceCut = Mathf.FloorToInt(BuffDict[EBuffId.tcbf_towerPrcDiscount].val * PropManager.GetProp(cardTypeInfo.id).GetPrice());
            FBuffOvrdInfo buffInfo = new FBuffOvrdInfo() {
                id = EBuffId.cardbf_priceOffset,
                ovrdVal = -priceCut
            };
            GameManager.Instance.SceneManager_TD.AddBuffToCard(cardTypeInfo.id, buffInfo);
        }
    }
    /// <summary>
    /// Assembly counterpart of AllTowerDecPrc, with the same refund rule for placed assembly items.
    /// </summary>
    private void AllAsmblyDecPrc() {
        foreach (var pair in BuildManager.Instance.AllCardTypeInfo) {
            AsmblyDecPrc(pair.Value);
        }
        foreach (var bd in BuildManager.Instance.PlacedBuildingsList) {
            if (bd.inCard != null && PropManager.IsAssemblyItem(bd.id)) {
                float offset = BuffDict[EBuffId.tcbf_asmblyPrcDiscount].val * PropManager.GetProp(bd.id).GetPrice();
                PlayerController.Instance.AddCoin((int)offset, false);
            }
        }
    }
    private void AsmblyDecPrc(FCardTypeInfo cardTypeInfo) {
        if (PropManager.IsAssemblyItem(cardTypeInfo.id)) {
            int priceCut = Mathf.FloorToInt(BuffDict[EBuffId.tcbf_asmblyPrcDiscount].val * PropManager.GetProp(cardTypeInfo.id).GetPrice());
            FBuffOvrdInfo buffInfo = new FBuffOvrdInfo() {
                id = EBuffId.cardbf_priceOffset,
                ovrdVal = -priceCut
            };
            GameManager.Instance.SceneManager_TD.AddBuffToCard(cardTypeInfo.id, buffInfo);
        }
    }
    /// <summary>
    /// Adds the hearts lost to the owned clone's activeCount and grants one stack per MaxHeart *
    /// val hearts, keeping the remainder. For example, MaxHeart 20 and val 0.1 set a 2-heart
    /// threshold, so losing 5 hearts gives 2 stacks and leaves 1. Each stack adds every sub-buff to
    /// every card-placed building with a BuffComponent.
    /// </summary>
    private void DecHeartIncAtk(int heartMod) {
        FBuff buff = OwnedTreasureBuff.Find(bf => bf.id == EBuffId.tcbf_homebaseDecHeartIncAtk);
        if (heartMod < 0 && buff != null) {
            buff.activeCount -= heartMod;
            int stack = Mathf.FloorToInt(buff.activeCount / (HomeBaseController.Instance.MaxHeart * buff.val));
            buff.activeCount -= Mathf.RoundToInt(stack * HomeBaseController.Instance.MaxHeart * buff.val);
            for (int i = 0; i < stack; i++) {
                foreach (var bd in BuildManager.Instance.PlacedBuildingsList) {
                    if (bd.inCard != null && bd.TryGetComponent<BuffComponent>(out BuffComponent buffComp)) {
                        foreach (var subBuff in (buff as FMultiBuff).subBuffs) {
                            buffComp.AddBuff(subBuff.id, subBuff.val, subBuff.duration);
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Buildings set while hearts are at or below val of the maximum get the sub-buffs at once.
    /// This check ignores the on/off counter that LowHeartAddIncAtk keeps.
    /// </summary>
    private void LowHeartAddIncAtkToNewBuilding(Building bd) {
        if(bd && BuffDict.TryGetValue(EBuffId.tcbf_homebaseHeartLowIncAtk, out FBuff fBuff)) {
            if (HomeBaseController.Instance.Heart / (float)HomeBaseController.Instance.MaxHeart <= fBuff.val && bd.TryGetComponent<BuffComponent>(out BuffComponent buffComp)) {
                foreach (var subBuff in (fBuff as FMultiBuff).subBuffs) {
                    buffComp.AddBuff(subBuff);
                }
            }
        }
    }
    /// <summary>
    /// Uses activeCount on the BuffDict entry as an on/off flag, so the sub-buffs are added or
    /// removed once per crossing. With MaxHeart 20 and val 0.3, falling to 6 hearts (0.3) turns
    /// them on, and rising to 7 (0.35) removes them. The heart argument is not read; the ratio
    /// comes from HomeBaseController.
    /// </summary>
    private void LowHeartAddIncAtk(int heart) {
        FBuff fBuff;
        if(BuffDict.TryGetValue(EBuffId.tcbf_homebaseHeartLowIncAtk, out fBuff)) {
            if(HomeBaseController.Instance.Heart / (float)HomeBaseController.Instance.MaxHeart <= fBuff.val && fBuff.activeCount <= 0) {
                foreach (var bd in BuildManager.Instance.PlacedBuildingsList) {
                    if(bd.TryGetComponent<BuffComponent>(out BuffComponent buffComp)) {
                        foreach (var subBuff in (fBuff as FMultiBuff).subBuffs) {
                            buffComp.AddBuff(subBuff);
                        }
                    }
                }
                fBuff.activeCount++;
                return;
            }
            else if (HomeBaseController.Instance.Heart / (float)HomeBaseController.Instance.MaxHeart > fBuff.val && fBuff.activeCount > 0) {
                foreach (var bd in BuildManager.Instance.PlacedBuildingsList) {
                    if (bd.TryGetComponent<BuffComponent>(out BuffComponent buffComp)) {
                        foreach (var subBuff in (fBuff as FMultiBuff).subBuffs) {
                            buffComp.RemoveBuff(subBuff);
                        }
                    }
                }
                fBuff.activeCount--;
                return;
            }
        }
    }
    /// <summary>
    /// Walks every wave's enemy list and calls Listener once per enemy, even when an enemy appears
    /// in several lists. Without a WaveManager nothing happens.
    /// </summary>
    private void AllEnemyAddListener(UnityAction<Transform> Listener) {
        if (!WaveManager.Instance) {
            return;
        }
        List<Transform> listed = new List<Transform>();
        foreach(var pair in WaveManager.Instance.WaveEnemyDict) {
            foreach(var enemy in pair.Value) {
                if(!listed.Contains(enemy)) {
                    listed.Add(enemy);
                    Listener(enemy);
                }
            }
        }
    }
    /// <summary>
    /// Each Add and Remove pair below follows one pattern. The Add half attaches to the enemy's
    /// BuffComponent and HPComponent; the Remove half detaches on death, so the dead enemy no
    /// longer holds this manager's handlers. Enemies missing either component are skipped.
    /// </summary>
    private void AddIncreasePoisonDmgListener(Transform enemy) {
        if (enemy.TryGetComponent(out BuffComponent buffComp) && enemy.TryGetComponent(out HPComponent hpComp)) {
            buffComp.OnPoisonBurnAdd += IncreasePoisonDmg;
            hpComp.OnDie += RemoveIncreasePoisonDmgListener;
        }
    }
    private void RemoveIncreasePoisonDmgListener(FHitInfo hitInfo) {
        var buffComp = hitInfo.reciever.GetComponent<BuffComponent>();
        buffComp.OnPoisonBurnAdd -= IncreasePoisonDmg;
        var hpComp = hitInfo.reciever.GetComponent<HPComponent>();
        hpComp.OnDie -= RemoveIncreasePoisonDmgListener;
    }
    /// <summary>
    /// Scales MDamage in a newly added poison's hit parameters by val, so val 1.5 makes it 50%
    /// stronger. The burn version below scales Damage instead.
    /// </summary>
    private void IncreasePoisonDmg(FBuff buff, BuffComponent buffComp) {
        if (buff.id == EBuffId.dbf_poison || buff.id == EBuffId.dbf_thiefPoison) {
            buff.hitInfo.atkParam.MDamage *= BuffDict[EBuffId.tcbf_incPoisonDmg].val;
        }
    }
    private void AddPoisonSlowListener(Transform enemy) {
        if (enemy.TryGetComponent(out BuffComponent buffComp) && enemy.TryGetComponent(out HPComponent hpComp)) {
            buffComp.OnPoisonBurnAdd += PoisonSlow;
            hpComp.OnDie += RemovePoisonSlowListener;
        }
    }
    private void RemovePoisonSlowListener(FHitInfo hitInfo) {
        var buffComp = hitInfo.reciever.GetComponent<BuffComponent>();
        buffComp.OnPoisonBurnAdd -= PoisonSlow;
        var hpComp = hitInfo.reciever.GetComponent<HPComponent>();
        hpComp.OnDie -= RemovePoisonSlowListener;
    }
    /// <summary>
    /// Adds a slow of strength val that lasts as long as the poison and carries the poison's
    /// hitInfo.
    /// </summary>
    private void PoisonSlow(FBuff buff, BuffComponent buffComp) {
        if (buff.id == EBuffId.dbf_poison || buff.id == EBuffId.dbf_thiefPoison) {
            buffComp.AddBuff(EBuffId.dbf_slow50, BuffDict[EBuffId.tcbf_poisonSlow].val, buff.duration, 0, buff.hitInfo);
        }
    }
    private void AddPoisonDropCoinListener(Transform enemy) {
        if (enemy.TryGetComponent(out BuffComponent buffComp) && enemy.TryGetComponent(out HPComponent hpComp)) {
            hpComp.OnDie += RemovePoisonDropCoinListener;
        }
    }
    /// <summary>
    /// Pays spawnCoin times val, rounded down or up with even odds, so spawnCoin 3 and val 0.5 pay
    /// 1 or 2.
    /// </summary>
    private void RemovePoisonDropCoinListener(FHitInfo hitInfo) {
        if (hitInfo.reciever.TryGetComponent(out BuffComponent buffComp) && buffComp.TryGetComponent(out Enemy eny)) {
            int coin = UnityEngine.Random.value < 0.5f? Mathf.FloorToInt(eny.spawnCoin * BuffDict[EBuffId.tcbf_poisonDropCoin].val) : Mathf.CeilToInt(eny.spawnCoin * BuffDict[EBuffId.tcbf_poisonDropCoin].val);
            eny.SpawnCoin(coin);
        }
        var hpComp = hitInfo.reciever.GetComponent<HPComponent>();
        hpComp.OnDie -= RemovePoisonDropCoinListener;
    }
    private void AddPoisonSpreadListener(Transform enemy) {
        if (enemy.TryGetComponent(out BuffComponent buffComp) && enemy.TryGetComponent(out HPComponent hpComp)) {
            hpComp.OnDie += RemovePoisonSpreadDieListener;
        }
    }
    /// <summary>
    /// On death, the first poison found on the enemy spreads through the treasure's atkProp, using
    /// the original sender and attack parameters. activeCount is raised before the spawn, and
    /// spreading stops once it reaches 2.
    /// </summary>
    private void RemovePoisonSpreadDieListener(FHitInfo hitInfo) {
        if (hitInfo.reciever.TryGetComponent(out BuffComponent buffComp)) {
            FBuff buff = buffComp.InBuff.Find(bf => bf.id == EBuffId.dbf_poison || bf.id == EBuffId.dbf_thiefPoison);
            if (buff != null && buff.activeCount < 2) { // in this case activeCount = stack number
                buff.activeCount++;
                var atkProp = GameManager.Instance.Spawn(BuffDict[EBuffId.tcbf_poisonDieSpread].atkProp.gameObject, buffComp.transform.position).GetComponent<AttackProp>();
                atkProp.AtkPropModBuffList.Add(buff);
                atkProp.SetupAllProp(buff.hitInfo.sender, buff.hitInfo.atkParam);
            }
        }
        var hpComp = hitInfo.reciever.GetComponent<HPComponent>();
        hpComp.OnDie -= RemovePoisonSpreadDieListener;
    }
    /// <summary>
    /// Every card type, without a filter, gets bdgdbf_poisonAndDecDmg with val and a duration of
    /// 999.
    /// </summary>
    private void DmgPssblePoison(FCardTypeInfo cardTypeInfo) {
        FBuffOvrdInfo buffInfo = new FBuffOvrdInfo() {
            id = EBuffId.bdgdbf_poisonAndDecDmg,
            ovrdVal = Instance.GetBuffById(EBuffId.tcbf_damagePssblePoison).val,
            ovrdDuration = 999f
        };
        GameManager.Instance.SceneManager_TD.AddBuffToCard(cardTypeInfo.id, buffInfo);
    }
    private void AllCardDmgPssblePoison() {
        foreach (var pair in BuildManager.Instance.AllCardTypeInfo) {
            DmgPssblePoison(pair.Value);
        }
    }
    private void AddIncreaseBurnDmgListener(Transform enemy) {
        if (enemy.TryGetComponent(out BuffComponent buffComp) && enemy.TryGetComponent(out HPComponent hpComp)) {
            buffComp.OnPoisonBurnAdd += IncreaseBurnDmg;
            hpComp.OnDie += RemoveIncreaseBurnDmgListener;
        }
    }
    private void RemoveIncreaseBurnDmgListener(FHitInfo hitInfo) {
        var buffComp = hitInfo.reciever.GetComponent<BuffComponent>();
        buffComp.OnPoisonBurnAdd -= IncreaseBurnDmg;
        var hpComp = hitInfo.reciever.GetComponent<HPComponent>();
        hpComp.OnDie -= RemoveIncreaseBurnDmgListener;
    }
    private void IncreaseBurnDmg(FBuff buff, BuffComponent buffComp) {
        if (buff.id == EBuffId.dbf_burn || buff.id == EBuffId.dbf_iceBurn) {
            buff.hitInfo.atkParam.Damage *= BuffDict[EBuffId.tcbf_incBurnDmg].val;
        }
    }
    private void AddBurnChaoticListener(Transform enemy) {
        if (enemy.TryGetComponent(out BuffComponent buffComp) && enemy.TryGetComponent(out HPComponent hpComp)) {
            buffComp.OnPoisonBurnAdd += BurnChaotic;
            hpComp.OnDie += RemoveBurnChaoticwListener;
        }
    }
    private void RemoveBurnChaoticwListener(FHitInfo hitInfo) {
        var buffComp = hitInfo.reciever.GetComponent<BuffComponent>();
        buffComp.OnPoisonBurnAdd -= BurnChaotic;
        var hpComp = hitInfo.reciever.GetComponent<HPComponent>();
        hpComp.OnDie -= RemoveBurnChaoticwListener;
    }
    /// <summary>
    /// possibility is rolled first for any added buff. After that, only burn and iceBurn cause
    /// dbf_chaotic for the burn's duration.
    /// </summary>
    private void BurnChaotic(FBuff buff, BuffComponent buffComp) {
        if (UnityEngine.Random.value > BuffDict[EBuffId.tcbf_burnChaotic].possibility) {
            return;
        }
        if (buff.id == EBuffId.dbf_burn || buff.id == EBuffId.dbf_iceBurn) {
            buffComp.AddBuff(EBuffId.dbf_chaotic, 0, buff.duration, 0, buff.hitInfo);
        }
    }
    private void AddBurnDropCoinListener(Transform enemy) {
        if (enemy.TryGetComponent(out BuffComponent buffComp) && enemy.TryGetComponent(out HPComponent hpComp)) {
            hpComp.OnDie += RemoveBurnDropCoinListener;
        }
    }
    private void RemoveBurnDropCoinListener(FHitInfo hitInfo) {
        if (hitInfo.reciever.TryGetComponent(out BuffComponent buffComp) && buffComp.TryGetComponent(out Enemy eny)) {
            int coin = Random.value < 0.5f ? Mathf.FloorToInt(eny.spawnCoin * BuffDict[EBuffId.tcbf_burnDropCoin].val) : Mathf.CeilToInt(eny.spawnCoin * BuffDict[EBuffId.tcbf_burnDropCoin].val);
            eny.SpawnCoin(coin);
        }
        var hpComp = hitInfo.reciever.GetComponent<HPComponent>();
        hpComp.OnDie -= RemoveBurnDropCoinListener;
    }
    private void AddBurnExplodeListener(Transform enemy) {
        if (enemy.TryGetComponent(out BuffComponent buffComp) && enemy.TryGetComponent(out HPComponent hpComp)) {
            hpComp.OnDie += RemoveBurnExplodeDieListener;
        }
    }
    /// <summary>
    /// A dying enemy that still carries burn or iceBurn explodes for val times its ModedMaxHP. For
    /// example, val 0.2 and 500 max HP give 100 damage, credited to the sender in the hit that
    /// triggered OnDie.
    /// </summary>
    private void RemoveBurnExplodeDieListener(FHitInfo hitInfo) {
        if (hitInfo.reciever.TryGetComponent(out BuffComponent buffComp)) {
            if (buffComp.InBuff.Any(bf => bf.id == EBuffId.dbf_burn || bf.id == EBuffId.dbf_iceBurn)) {
                FAtkParam param = new FAtkParam();
                float enyHp = buffComp.GetComponent<HPComponent>().ModedMaxHP;
                param.Damage = BuffDict[EBuffId.tcbf_burnDieExplode].val * enyHp;
                var atkProp = GameManager.Instance.Spawn(BuffDict[EBuffId.tcbf_burnDieExplode].atkProp.gameObject, buffComp.transform.position).GetComponent<AttackProp>();
                atkProp.SetupAllProp(hitInfo.sender, param);
            }
        }
        var hpComp = hitInfo.reciever.GetComponent<HPComponent>();
        hpComp.OnDie -= RemoveBurnExplodeDieListener;
    }
    /// <summary>
    /// Burn counterpart of DmgPssblePoison, for every card type.
    /// </summary>
    private void DmgPssbleBurn(FCardTypeInfo cardTypeInfo) {
        FBuffOvrdInfo buffInfo = new FBuffOvrdInfo() {
            id = EBuffId.bdgdbf_burnAndDecDmg,
            ovrdVal = Instance.GetBuffById(EBuffId.tcbf_damagePssbleBurn).val,
            ovrdDuration = 999f
        };
        GameManager.Instance.SceneManager_TD.AddBuffToCard(cardTypeInfo.id, buffInfo);
    }
    private void AllCardDmgPssbleBurn() {
        foreach (var pair in BuildManager.Instance.AllCardTypeInfo) {
            DmgPssbleBurn(pair.Value);
        }
    }
    /// <summary>
    /// Both halves need the id in BuffDict. TowerIncAtk adds attack to building card types, and
    /// TowerRotatable makes each added building card rotatable.
    /// </summary>
    private void TowerIncAtk(FCardTypeInfo cardTypeInfo) {
        if(PropManager.IsBuilding(cardTypeInfo.id) && BuffDict.TryGetValue(EBuffId.tcbf_towerIncAtkRotatable, out FBuff buff)) {
            GameManager.Instance.SceneManager_TD.AddBuffToCard(cardTypeInfo.id, new FBuffOvrdInfo() {
                id = EBuffId.basebf_atkModOffset,
                ovrdVal = buff.val,
                ovrdDuration = buff.duration
            });
        }
    }
    private void TowerRotatable(FCardInfo card) {
        if (PropManager.IsBuilding(card.id) && BuffDict.TryGetValue(EBuffId.tcbf_towerIncAtkRotatable, out FBuff buff)) {
            card.bForceRotatable = true;
        }
    }
    private void AllTowerIncAtkRotatable() {
        foreach (var pair in BuildManager.Instance.AllCardTypeInfo) {
            TowerIncAtk(pair.Value);
        }
        foreach (var card in BuildManager.Instance.AllCards) {
            TowerRotatable(card);
        }
    }
    /// <summary>
    /// Each hand card is rolled separately against possibility. A hit lowers priceOffset by the
    /// price times val, rounded up, and makes the card temporarily rotatable. For example, price 40
    /// and val 0.25 cut 10, and later draws can cut the same card again.
    /// </summary>
    private void DecPrcRotatable() {
        foreach (var card in BuildManager.Instance.InHandCards) {
            if (Random.value < GetBuffById(EBuffId.tcbf_drawDecPrcRotatable).possibility) {
                card.priceOffset -= Mathf.CeilToInt(PropManager.GetProp(card.id).GetPrice() * BuffDict[EBuffId.tcbf_drawDecPrcRotatable].val);
                card.bTempRotatable = true;
            }
        }
        UIManager.Instance.UIBuildPanel.RefreshPanel();
    }
    /// <summary>
    /// Cards that shrink keep their previous space in tempSpace. The eligibility test is the same
    /// as in CardToSpaceOne.
    /// </summary>
    private void PssbleOneSpace() {
        foreach (var card in BuildManager.Instance.InHandCards) {
            if (Random.value < GetBuffById(EBuffId.tcbf_drawPssbleOneSpace).possibility) {
                if(PropManager.IsAssemblyItem(card.id) || PropManager.GetPropGO(card.id).transform.FindDeepChild("bdBase")) {
                    card.tempSpace = card.space;
                    card.space = ESpace.oneOne;
                }
            }
        }
        UIManager.Instance.UIBuildPanel.RefreshPanel();
    }
    #endregion
}
