using Framework.Language;
using System.Collections.Generic;
using Framework.Resource;
using System;
using System.Linq;
using UnityEngine;

public class TeamManager : LogoutCallbackMono
{
    static TeamManager _instance;
    public static TeamManager Instance
    {
        get
        {
            if (!Application.isPlaying && _instance == null)
            {
                _instance = AssetsLoader.LoadAssetSync<TeamManager>("Assets/Prefabs/Res/Managers/TeamManager.prefab");
            }
            return _instance;
        }
        set => _instance = value;
    }

    public Dictionary<ETeamId, FTeamPreset> TeamPresetDict = new();
    public Dictionary<ETeamId, FTeamInfo> TeamInfoDict
    {
        get
        {
            _teamInfoDict ??= new();
            foreach (var (teamId, preset) in TeamPresetDict)
            {
                if (SdkManager.Player.Exist(teamId)
                    && !_teamInfoDict.ContainsKey(teamId))
                    _teamInfoDict.Add(teamId, new(teamId, preset));
            }
            return _teamInfoDict;
        }
        set => _teamInfoDict = value;
    }
    public bool kvSaveLoaded = false; // 仅client端使用
    [NonSerialized] Dictionary<ETeamId, FTeamInfo> _teamInfoDict;
    public List<Sprite> lvSprites = new();
    public List<List<FPropNum>> lvUpgradeCost = new();
    public class FSkinInfo
    {
        public string name;
        public ETeamSkin skin;
        public Sprite img;
        public int price;
        public int originalPrice;
    }
    public class FTeamPreset
    {
        public Sprite img;
        public int price;
        public ETeamId teamId;
        public string GetTranslatedName() => Lang.T($"{ETranslateType.ETeamId}/{teamId}");
        public string GetTranslatedInfo() => Lang.T($"{ETranslateType.ETeamId}/info/{teamId}");
        public ESkillId skill = ESkillId.none;
        public List<EPropId> cards = new();
        public int challengeLv = 1;
        public List<FSkinInfo> skinList = new();
    }
    public class FTeamInfo
    {
        public ETeamId teamId;
        List<EPropId> _allCards;
        List<FSkinInfo> _allSkins;
        bool _lvHasChanged;
        Dictionary<EPropId, IntNotifier> _cardLvDict;
        bool _skinHasChanged;
        List<string> _skinList;
        List<EPropId> allCards => _allCards ??= TeamManager.Instance.TeamPresetDict[teamId].cards;
        List<FSkinInfo> allSkins => _allSkins ??= TeamManager.Instance.TeamPresetDict[teamId].skinList;

        public string currentSkin = "i";
        public FTeamInfo(ETeamId teamId, FTeamPreset preset)
        {
            this.teamId = teamId;
            _allCards = preset.cards;
            _allSkins = preset.skinList;
        }

        public void Refresh()
        {
            _lvHasChanged = true;
            _skinHasChanged = true;
        }
        public Dictionary<EPropId, IntNotifier> cardLvDict
        {
            get
            {
                if (_cardLvDict is null || _lvHasChanged)
                {
                    _cardLvDict ??= new();
                    foreach (EPropId card in allCards)
                    {
                        ServerItem item = SdkManager.Player.GetItem(card);
                        if (item.Cnt > 0)
                            _cardLvDict.AddOrDiscard(card, new IntNotifier($"{teamId}.{card}", item.Level));
                    }
                    _lvHasChanged = false;
                }
                return _cardLvDict;
            }
        }

        public List<string> skinList
        {
            get
            {
                if (_skinList is null || _skinHasChanged)
                {
                    _skinList ??= new();
                    foreach (FSkinInfo skinInfo in allSkins)
                    {
                        if (SdkManager.Player.Exist(skinInfo.skin))
                            _skinList.AddOrDiscard(skinInfo.name);
                    }
                    _skinHasChanged = true;
                }

                return _skinList;
            }
        }
    }

    [HideInInspector] public List<ETeamId> SelectedTeams = new();
    struct UgRqrMaxAdv
    {
        public int ugLv;
        public int rqrPassAdv;
    }
    /// <summary>
    /// UgLv for target upgrade level
    /// /// </summary>
    [SerializeField, Tooltip("UgLv for target upgrade level")] List<UgRqrMaxAdv> ugRqrAdvData;
    public bool CanUpgrade(int tgtLv, ref int rqrEctAdv)
    {
        int currentAdv = AdvanceManager.maxEncounterAdvanceLv.Value.x;

        int canUpto = lvUpgradeCost.Count + 1; foreach (var i in ugRqrAdvData)
        {
            if (currentAdv <= i.rqrPassAdv)
            {
                canUpto = i.ugLv;
                rqrEctAdv = i.rqrPassAdv;
                break;
            }
        }
        return tgtLv < canUpto;
    }

    public void SetupTeamPreset()
    {
        for (ETeamId i = ETeamId.none; i < ETeamId.count; i++)
        {
            if (!TeamPresetDict.TryGetValue(i, out var preset))
                preset = new FTeamPreset
                {
                    teamId = i
                };
            preset.teamId = i;
            preset.cards = new();
            switch (i)
            {
                case ETeamId.none:
                    preset.cards.AddNew(EPropId.pi_landmine_i);
                    preset.cards.AddNew(EPropId.pi_roadBlock_i);
                    preset.cards.AddNew(EPropId.pi_roadBlock21_i);
                    preset.cards.AddNew(EPropId.pi_spike21_i);
                    preset.cards.AddNew(EPropId.pi_fan12_RT_i);
                    preset.cards.AddNew(EPropId.pi_net21_i);
                    preset.cards.AddNew(EPropId.po_patchLand);
                    preset.cards.AddNew(EPropId.po_patchLand_ii);
                    preset.cards.AddNew(EPropId.bdbf_atkRange_i);
                    preset.cards.AddNew(EPropId.bdbf_hpRvr_i);
                    preset.cards.AddNew(EPropId.bdbf_addSv_i);
                    preset.cards.AddNew(EPropId.bdbf_atkDmg_i);
                    preset.cards.AddNew(EPropId.bdbf_atkSpd_i);
                    preset.cards.AddNew(EPropId.bddbf_decDmg_i);
                    preset.cards.AddNew(EPropId.bddbf_decMovSpd_i);
                    preset.cards.AddNew(EPropId.bddbf_vulnerable_i);
                    preset.cards.AddNew(EPropId.bdbf_burnAndDecDmg_i);
                    preset.cards.AddNew(EPropId.bdbf_poisonAndDecDmg_i);

                    preset.price = 1000;
                    TeamPresetDict.AddOrDiscard(i, preset);
                    continue;
                case ETeamId.warMaster:
                    preset.skill = ESkillId.crs_increaseSpdRange;
                    preset.cards.AddNew(EPropId.pi_assemblyWarrior_i);
                    preset.cards.AddNew(EPropId.pi_assemblyArcher_i);
                    preset.cards.AddNew(EPropId.bd_stoneArtillery_i);
                    preset.cards.AddNew(EPropId.bd_machineGunTower_i);
                    preset.cards.AddNew(EPropId.pi_assemblyArmorMaster_i);
                    preset.cards.AddNew(EPropId.pi_assemblyHammer_i);
                    preset.cards.AddNew(EPropId.bd_artillery_i);
                    preset.cards.AddNew(EPropId.bd_flameTower_i);

                    preset.price = 1000;
                    TeamPresetDict.AddOrDiscard(i, preset);
                    continue;
                case ETeamId.deathSquad:
                    preset.skill = ESkillId.crs_fearlessSuicide;
                    preset.cards.AddNew(EPropId.pi_assemblySwordsman_i);
                    preset.cards.AddNew(EPropId.pi_assemblyFuriousWarrior_i);
                    preset.cards.AddNew(EPropId.pi_assemblyFencer_i);
                    preset.cards.AddNew(EPropId.bd_soulTower12_i);
                    preset.cards.AddNew(EPropId.pi_assemblyRainSwallow_i);
                    preset.cards.AddNew(EPropId.pi_assemblyWarlock_i);
                    preset.cards.AddNew(EPropId.pi_assemblyGladiator_i);
                    preset.cards.AddNew(EPropId.bd_necroTower_i);

                    preset.price = 1000;
                    TeamPresetDict.AddOrDiscard(i, preset);
                    continue;
                case ETeamId.strangeTeam:
                    preset.skill = ESkillId.ps_roadBlock;
                    preset.cards.AddNew(EPropId.bd_crossbowTower21_RT_i);
                    preset.cards.AddNew(EPropId.pi_assemblyBeliever_i);
                    preset.cards.AddNew(EPropId.pi_assemblySRobot_iii);
                    preset.cards.AddNew(EPropId.bd_colossusTower_RT_i);
                    preset.cards.AddNew(EPropId.bd_windTower21_RT_i);
                    preset.cards.AddNew(EPropId.bd_cannon21_RT_i);
                    preset.cards.AddNew(EPropId.pi_assemblyBishop_i);
                    preset.cards.AddNew(EPropId.bd_holyFlameTower21_RT_i);

                    preset.price = 1000;
                    TeamPresetDict.AddOrDiscard(i, preset);
                    continue;
                case ETeamId.mistShadow:
                    preset.skill = ESkillId.crs_foggyCover;
                    preset.cards.AddNew(EPropId.pi_assemblyAssassin_i);
                    preset.cards.AddNew(EPropId.pi_assemblyRedSparrow_i);
                    preset.cards.AddNew(EPropId.pi_assemblyKiller_i);
                    preset.cards.AddNew(EPropId.pi_assemblyHawk_i);
                    preset.cards.AddNew(EPropId.bd_trapTower_i);
                    preset.cards.AddNew(EPropId.pi_assemblyThief_i);
                    preset.cards.AddNew(EPropId.bd_fort_i);
                    preset.cards.AddNew(EPropId.pi_assemblyNinja_i);

                    preset.price = 1000;
                    TeamPresetDict.AddOrDiscard(i, preset);
                    continue;
                case ETeamId.eagleEyes:
                    preset.skill = ESkillId.crs_increaseAtkRng;
                    preset.cards.AddNew(EPropId.bd_flakCannon_i);
                    preset.cards.AddNew(EPropId.pi_assemblyCrossbower_i);
                    preset.cards.AddNew(EPropId.pi_assemblySlingshooter_i);
                    preset.cards.AddNew(EPropId.pi_assemblySentry_i);
                    preset.cards.AddNew(EPropId.bd_bouncyTower_i);
                    preset.cards.AddNew(EPropId.pi_assemblyAirforce_i);
                    preset.cards.AddNew(EPropId.pi_assemblySniper_i);
                    preset.cards.AddNew(EPropId.bd_rocketTower_i);

                    preset.price = 1000;
                    TeamPresetDict.AddOrDiscard(i, preset);
                    continue;
                case ETeamId.magician:
                    preset.skill = ESkillId.ps_plsStarDrop;
                    preset.cards.AddNew(EPropId.pi_assemblyFreezeWizard_i);
                    preset.cards.AddNew(EPropId.bd_fireTower_i);
                    preset.cards.AddNew(EPropId.pi_assemblyFrogWizard_i);
                    preset.cards.AddNew(EPropId.pi_assemblyBlastWizard_i);
                    preset.cards.AddNew(EPropId.bd_danceTower_i);
                    preset.cards.AddNew(EPropId.pi_assemblyTimeWizard_i);
                    preset.cards.AddNew(EPropId.pi_assemblyArchimage_i);
                    preset.cards.AddNew(EPropId.bd_phoenixTower_i);

                    preset.price = 1000;
                    TeamPresetDict.AddOrDiscard(i, preset);
                    continue;
                case ETeamId.trickMaster:
                    preset.skill = ESkillId.crs_trapDrawer;
                    preset.cards.AddNew(EPropId.bd_poisonTower_i);
                    preset.cards.AddNew(EPropId.pi_trapClip_i);
                    preset.cards.AddNew(EPropId.pi_assemblyTrapMaster_i);
                    preset.cards.AddNew(EPropId.pi_poisonToyMine_i);
                    preset.cards.AddNew(EPropId.bd_mineTower_i);
                    preset.cards.AddNew(EPropId.pi_hammerTrap_RT_i);
                    preset.cards.AddNew(EPropId.bd_sentryTower21_i);
                    preset.cards.AddNew(EPropId.bd_blackholeTower_i);

                    preset.price = 1000;
                    TeamPresetDict.AddOrDiscard(i, preset);
                    continue;
                case ETeamId.lightArmy:
                    preset.skill = ESkillId.ps_rcvHp;
                    preset.cards.AddNew(EPropId.bd_magicTower_i);
                    preset.cards.AddNew(EPropId.pi_assemblyGuardian_i);
                    preset.cards.AddNew(EPropId.pi_assemblyHealer_i);
                    preset.cards.AddNew(EPropId.pi_assemblyPastor_i);
                    preset.cards.AddNew(EPropId.pi_assemblyPaladin_i);
                    preset.cards.AddNew(EPropId.bd_Egg_i);
                    preset.cards.AddNew(EPropId.bd_illuminateTower_i);
                    preset.cards.AddNew(EPropId.pi_assemblyCommander_i);

                    preset.price = 1000;
                    TeamPresetDict.AddOrDiscard(i, preset);
                    continue;

                case ETeamId.doveTeam:
                    preset.skill = ESkillId.crs_reinforcement;
                    preset.cards.AddNew(EPropId.sv_pigeonSoldier_i);
                    preset.cards.AddNew(EPropId.bd_mailBox_i);
                    preset.cards.AddNew(EPropId.pi_assemblyPostman_i);
                    preset.cards.AddNew(EPropId.bd_pigeonNest_i);
                    preset.cards.AddNew(EPropId.pi_assemblyPigeonStar_i);
                    preset.cards.AddNew(EPropId.pi_assemblyDarter_i);
                    preset.cards.AddNew(EPropId.bd_unitedStatue_i);
                    preset.cards.AddNew(EPropId.pi_assemblyPigeonMaster_i);

                    preset.price = 1000;
                    TeamPresetDict.AddOrDiscard(i, preset);
                    continue;
            }
        }
    }
    void SetupTeamPresetSkin()
    {
        string[] teamSkin = Enum.GetNames(typeof(ETeamSkin));
        for (ETeamId i = ETeamId.warMaster; i < ETeamId.count; i++)
        {
            if (!TeamPresetDict.TryGetValue(i, out var preset))
                preset = new();

            preset.skinList ??= new();
            foreach (var skin in teamSkin
                .Where(t => t.StartsWith($"{i}")))
            {
                string suffix = skin[$"{i}_".Length..];
                int index = preset.skinList.FindIndex(t => t.name == suffix);
                if (index != -1)
                {
                    preset.skinList[index].skin = (ETeamSkin)Enum.Parse(typeof(ETeamSkin), skin);
                }
                else
                {
                    preset.skinList.Add(new()
                    {
                        name = suffix, skin = (ETeamSkin)Enum.Parse(typeof(ETeamSkin), skin),
                        img = null, price = 0 /** 0 mean cannot be sold */, originalPrice = 0
                    });
                }
            }
        }
    }
    void AddTeamAndSave(ETeamId id)
    {
        AddTeam(id);
        GameManager.Instance.SaveTeamInfo();
    }

    protected override void Awake()
    {
        base.Awake();
        if (_instance)
        {
            Debug.LogError("Has more than one Instance in the scene.");
            Destroy(_instance.gameObject);
        }
        _instance = this;
    }

    public List<EPropId> GetAllCard()
    {
        var lst = new List<EPropId>();
        foreach (var (teamId, preset) in TeamPresetDict)
        {
            foreach (var item in preset.cards)
            {
                EPropId id = item;
                for (int i = 0; i < 4; i++)
                {
                    lst.Add(id);
                    var propTransform = PropManager.GetRotateProp(id);
                    if (!propTransform || propTransform.id == id)
                        break;
                    else
                        id = propTransform.id;
                }
            }
        }

        return lst;
    }
    public void CreateCard(ref List<FCardInfo> list, EPropId id)
    {
        FCardInfo newCard = new(id);
        list.Add(newCard);
    }
    public void CreateCards(ref List<FCardInfo> list, List<EPropId> ids)
    {
        foreach (var id in ids)
            CreateCard(ref list, id);
    }
    public FCardInfo CreateCard(EPropId id)
    {
        FCardInfo newCard = new(id);
        return newCard;
    }
    public List<FCardInfo> GetDiffTeamCardsByWeight(int count, List<float> rarityWeight
#if !TestClient
        , System.Random randomInstance = null
#endif
    )
    {
        var output = new List<FCardInfo>();
        var teams = Instance.SelectedTeams;

        var weight = new List<float>();
        var choice = new List<EPropId>();
        foreach (var teamId in teams)
        {
            var playerInfo = new Dictionary<EPropId, bool>();
            foreach (var card in TeamPresetDict[teamId].cards)
                playerInfo[card] = SdkManager.Player.Exist(card);
            foreach (var (card, _) in TeamInfoDict[teamId].cardLvDict)
            {
                if (!playerInfo[card])
                    continue;
                choice.Add(card);
                float occurTimes = BuildManager.Instance.AllCards
                   .Count(c => PropManager.IsSameKind(c.id, card));
                occurTimes = MathF.Pow(0.5f, occurTimes);
                weight.Add(rarityWeight[PropManager.GetRarity(card)] * occurTimes);
            }
        }

        if (GameManager.Instance?.SceneManager_TD && GameManager.Instance.SceneManager_TD.randomCard != EPropId.none)
        {
            EPropId card = GameManager.Instance.SceneManager_TD.randomCard;

            choice.Add(card);
            float occurTimes = BuildManager.Instance.AllCards
               .Count(c => PropManager.IsSameKind(c.id, card));
            occurTimes = MathF.Pow(0.5f, occurTimes);
            occurTimes *= 2;
            weight.Add(rarityWeight[PropManager.GetRarity(card)] * occurTimes);
        }


        CreateCards(ref output, choice.RandomItemsByWeight(count, weight
#if !TestClient
            , randomInstance
#endif
        ));
        return output;
    }
    public List<FCardInfo> GetDiffPublicCardsByWeight(int count, List<float> rarityWeight
    , List<EPropId> ovrdPublicCards = null
#if !TestClient
        , System.Random randomInstance = null
#endif
    )
    {
        var output = new List<FCardInfo>();

        var weight = new List<float>();
        var choice = new List<EPropId>();
        if (ovrdPublicCards != null && ovrdPublicCards.Count > 0)
        {
            foreach (var card in ovrdPublicCards)
            {
                if (SdkManager.Player.Exist(card))
                {
                    choice.Add(card);
                    float occurTimes = BuildManager.Instance.AllCards
                       .Count(c => PropManager.IsSameKind(c.id, card));
                    occurTimes = MathF.Pow(0.5f, occurTimes);
                    weight.Add(rarityWeight[PropManager.GetRarity(card)] * occurTimes);
                }
            }
        }
        else
            foreach (var card in TeamPresetDict[ETeamId.none].cards)
            {
                if (SdkManager.Player.Exist(card))
                {
                    choice.Add(card);
                    float occurTimes = BuildManager.Instance.AllCards
                       .Count(c => PropManager.IsSameKind(c.id, card));
                    occurTimes = MathF.Pow(0.5f, occurTimes);
                    weight.Add(rarityWeight[PropManager.GetRarity(card)] * occurTimes);
                }
            }

        CreateCards(ref output, choice.RandomItemsByWeight(count, weight
#if !TestClient
            , randomInstance
#endif
        ));
        return output;
    }

    /// <summary>
    /// select by possibility to select public card and rarity weight
    ///  not recommend, cause selected teams have multiple same entries
    ///  recommend GetCardsByWeight(weight = p * w1 + (1 - p) * w2)
    /// </summary>
    /// <param name="count"></param>
    /// <param name="publicPossibility">possibility to get a card for none in [0, 1]</param>
    /// <param name="publicWeight"></param>
    /// <param name="rarityWeight"></param>
    /// <returns></returns>
    public List<FCardInfo> GetDiffCardsByWeight(int count, float publicPossibility, List<float> publicWeight, List<float> rarityWeight, List<EPropId> ovrdPublicCards = null, System.Random randomInstance = null)
    {
        var output = new List<FCardInfo>();
        var teams = Instance.SelectedTeams;

        var weight = new List<float>();
        var choice = new List<EPropId>();
        if (ovrdPublicCards != null && ovrdPublicCards.Count > 0 && publicPossibility > 0)
            foreach (var card in ovrdPublicCards)
            {
                if (SdkManager.Player.Exist(card))
                {
                    choice.Add(card);
                    weight.Add(publicWeight[PropManager.GetRarity(card)]
                        * publicPossibility);
                }
            }
        else if (publicPossibility > 0)
            foreach (var card in TeamPresetDict[ETeamId.none].cards)
            {
                if (SdkManager.Player.Exist(card))
                {
                    choice.Add(card);
                    weight.Add(publicWeight[PropManager.GetRarity(card)]
                        * publicPossibility);
                }
            }

        foreach (var teamId in teams)
        {
            if (publicPossibility >= 1)
                break;
            var playerInfo = new Dictionary<EPropId, bool>();
            foreach (var card in TeamPresetDict[teamId].cards)
                playerInfo[card] = SdkManager.Player.Exist(card);
            foreach (var (card, _) in TeamInfoDict[teamId].cardLvDict)
            {
                if (!playerInfo[card])
                    continue;
                choice.Add(card);
                weight.Add(rarityWeight[PropManager.GetRarity(card)]
                    * (1 - publicPossibility));
            }
        }

        CreateCards(ref output, choice.RandomItemsByWeight(count, weight
#if !TestClient
            , randomInstance
#endif
        ));
        return output;
    }

    /// <summary>
    /// Get cards by single team
    /// </summary>
    /// <param name="count"></param>
    /// <param name="rarityWeight"></param>
    /// <param name="teamId"></param>
    /// <returns></returns>
    public List<FCardInfo> GetDiffTeamCardsByWeight(int count, List<float> rarityWeight, ETeamId teamId)
    {
        var output = new List<FCardInfo>();

        for (int retryLeft = 0; output.Count < count && retryLeft < count * 3; retryLeft++)
        {
            var drawn = GetCardsByWeight(1, rarityWeight, new List<ETeamId> { teamId });
            if (drawn.Count == 0)
                continue;
            var newCard = drawn[0];
            bool duplicated = false;
            foreach (var card in output)
                if (PropManager.IsSameKind(newCard.id, card.id))
                {
                    duplicated = true;
                    break;
                }
            if (!duplicated)
                output.Add(newCard);
        }
        return output;
    }

    /// <summary>
    /// select by rarity weight and return containing multiply same entry(like: 2 assemblyWarrior)
    /// </summary>
    /// <param name="count"></param>
    /// <param name="weights"></param>
    /// <param name="teams"></param>
    /// <returns></returns>
    List<FCardInfo> GetCardsByWeight(int count, List<float> weights, List<ETeamId> teams)
    {
        float sum = weights.Sum();
        var output = new List<FCardInfo>();
        var cardIds = new List<EPropId>();

        if (weights.Count != (int)EPropRarity.count || sum == 0)
        {
            Debug.LogError("parameter wrong");
            return output;
        }

        int failTime = 0;
        while (cardIds.Count < count && failTime < 5 + count - 1)
        {
            float r = UnityEngine.Random.Range(0, sum);
            EPropId card = EPropId.none;
            if (0 < r && r <= weights[0])
            {
                card = GetRandomCard(0, teams);
            }
            else if (weights[0] < r && r <= weights.Take(2).Sum())
            {
                card = GetRandomCard(1, teams);
            }
            else
            {
                card = GetRandomCard(2, teams);
            }

            if (card != EPropId.none)
            {
                cardIds.Add(card);
            }
            else
            {
                failTime++;
                if (failTime >= 5)
                {
                    card = GetRandomCard(0, teams);
                    if (card != EPropId.none)
                    {
                        cardIds.Add(card);
                    }
                    Debug.LogError("fail to get card by rarity weight");
                }
            }
        }
        CreateCards(ref output, cardIds);
        return output;
    }
    List<FCardInfo> GetCardsByWeight(int count, List<float> weights, List<EPropId> cards)
    {
        float sum = weights.Sum();
        var output = new List<FCardInfo>();
        var probabilities = new List<float>();

        if (weights.Count != (int)EPropRarity.count || sum == 0 || cards.Count < count)
        {
            Debug.LogError("parameter wrong");
            return output;
        }

        foreach (var card in cards)
        {
            probabilities.Add(weights[PropManager.GetRarity(card)]);
        }

        CreateCards(ref output, cards.RandomItemsByWeight(count, probabilities));
        return output;
    }

    // randomly select an owned card of specified rarity
    EPropId GetRandomCard(int rarity, List<ETeamId> teams)
    {
        List<EPropId> output = new();
        foreach (var teamId in teams)
        {
            foreach (var item in TeamInfoDict[teamId].cardLvDict)
            {
                if (PropManager.GetRarity(item.Key) == rarity)
                {
                    output.Add(item.Key);
                }
            }
        }
        EPropId result = output.RandomItemExcludeElement(t => !SdkManager.Player.Exist(t));
        if (output.Count > 0)
        {
            if (result != EPropId.none)
            {
                return result;
            }
            else
            {
                return EPropId.none;
            }
        }
        else
        {
            return EPropId.none;
        }
    }
    EPropId GetRandomCard(int rarity, List<EPropId> cards)
    {
        List<EPropId> output = new();
        foreach (var card in cards)
        {
            if (PropManager.GetRarity(card) == rarity)
            {
                output.Add(card);
            }
        }
        EPropId result = output.RandomItemExcludeElement(t => !SdkManager.Player.Exist(t));
        if (output.Count > 0)
        {
            if (result != EPropId.none)
            {
                return result;
            }
            else
            {
                return EPropId.none;
            }
        }
        else
        {
            return EPropId.none;
        }
    }

    List<EPropId> GetRandomCards(int rarity, List<ETeamId> teams, int num)
    {
        List<EPropId> output = new();
        foreach (var teamId in teams)
        {
            foreach (var item in TeamInfoDict[teamId].cardLvDict)
            {
                if (PropManager.GetRarity(item.Key) == rarity)
                {
                    output.Add(item.Key);
                }
            }
        }
        if (output.Count <= num)
            return output;
        return output.RandomItemsExcludeElement(t => !SdkManager.Player.Exist(t), num);
    }
    #region card

    public FTeamPreset GetPresetTeamByTeamId(ETeamId inId)
    {
        return TeamPresetDict.GetValueOrDefault(inId);
    }
    public ETeamId GetTeamByCard(EPropId inId)
    {
        if (PropManager.GetProp(inId).TryGetComponent(out CardData data))
            return data.team;
        return ETeamId.none;
    }
    public ETeamId GetTeamBySkill(ESkillId inId)
    {
        foreach (var item in TeamPresetDict)
        {
            if (item.Value.skill == inId)
                return item.Key;
        }
        return ETeamId.none;
    }
    #endregion
    public void AddTeam(ETeamId teamId)
    {
        TeamInfoDict.AddOrDiscard(teamId, new(teamId, TeamPresetDict[teamId]));
    }

    public void RemoveTeam(ETeamId teamId)
    {
        if (TeamInfoDict.ContainsKey(teamId)) TeamInfoDict.Remove(teamId);
    }

    public static bool IsPropInTeam(EPropId propId, ETeamId teamId)
    {
        var teamPresetDict = Instance.TeamPresetDict;
        if (!teamPresetDict.ContainsKey(teamId))
            return false;
        if (teamPresetDict[teamId].cards.Contains(propId))
            return true;
        var assId = PropManager.GetAssembly(propId);
        if (teamPresetDict[teamId].cards.Contains(assId))
            return true;
        return false;
    }

    /// <summary>
    /// refresh team's lv  
    /// </summary>
    /// <returns>true if list changed</returns>
    public bool RefreshTeamInfo()
    {
        if (!kvSaveLoaded) return false;
        bool changed = false;
        foreach (var (teamId, preset) in TeamPresetDict)
        {
            if (SdkManager.Player.Exist(teamId))
            {
                if (TeamInfoDict.AddOrDiscard(teamId, new(teamId, preset)))
                {
                    changed = true;
                }
                TeamInfoDict[teamId].teamId = teamId;
                TeamInfoDict[teamId].Refresh();
            }
            else
            {
                if (TeamInfoDict.TryRemove(teamId))
                {
                    changed = true;
                }
            }
        }
        return changed;
    }

    public string GetCardAccessDesc(EPropId cardId)
    {
        return Lang.T("UI/DetailInfo/CardAccessDesc");
    }
    public override void OnLogoutCallback(bool result)
    {
        Destroy(gameObject);
    }
}
