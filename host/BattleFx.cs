using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The battle's skills, buffs, items, interactables, curses and treasure, as their prefabs and tables hold them.
/// Scenes.cs calls these hooks while it builds the start's assets, the managers' prefabs and the scenes.
/// </summary>
public static class BattleFx
{
    /// <summary>Prefabs and ScriptableObjects registered at the start, at the paths the code loads them by.</summary>
    public static void Register()
    {
        // The land tilemap of a level's land prefabs is a trigger on the Land layer (LandManager.IsOnLand asks the
        // physics for it; a place skill is cast where it overlaps the land).
        var battle = ((GameObject)Engine.LoadAsset(Scenes.BattleManager, typeof(GameObject))).GetComponent<SceneManagerTowerDefense>();
        foreach (var land in battle.LandPrefabsList)
            if (!land.transform.Find("land").GetComponent<Collider2D>())
                land.transform.Find("land").gameObject.AddComponent<UnityEngine.Tilemaps.TilemapCollider2D>().isTrigger = true;
        // A land's second and third blue dots, free for the installations the level puts there (a land marks one dot for
        // its spawner): the wave's own and an enemy installation.
        foreach (var land in battle.LandPrefabsList)
            if (land.BlueDotPosList.Count == 1)
            {
                Child(land.transform.Find("blueDots").gameObject, "dot").transform.localPosition = new Vector3(-1, -1.5f);
                Child(land.transform.Find("blueDots").gameObject, "dot").transform.localPosition = new Vector3(1, -1.5f);
                land.SetupDotPos();
            }

        // The level's wave selection preset (LevelWaveEnemyPreset.waveSelectionPool): the curse offered before each wave
        // and the reward sets offered when a wave is cleared.
        foreach (var presets in battle.LevelWaveEnemyDict.Values)
            foreach (var preset in presets)
            {
                preset.waveSelectionPool = new List<WaveSelectionPreset> { WaveSelection };
                preset.waveFixInstallationDict[2] = EPropId.ist_slotMachine; // the second wave's land carries a slot machine on its free blue dot
                preset.waveFixInstallationDict[3] = EPropId.ist_piggyBank;   // and the third's a piggy bank
                // and each land rising with a wave a war banner on its other free dot (the level's enemy installation)
                (preset.enemyInstallationPool, preset.enemyInstallationPssblt) = (new List<EPropId> { EPropId.ist_landBuff_incDmg }, 1);
            }

        // The skill shelf's panel: one card a pick (the skill's button, the upgrade's name and info, the enchants so
        // far, the pick button), and the give-up button.
        var skillUg = Panel("UISkillUgPanel", UISkillUgPanel.path);
        var cards = Child(skillUg, "cards", typeof(RectTransform));
        var card = Child(cards, "card", typeof(RectTransform));
        var pick = Button(card, "btn", Pick);
        var panel = skillUg.AddComponent<UISkillUgPanel>();
        panel.bWindowUI = panel.bIndie = true;
        panel.cards = (RectTransform)cards.transform;
        panel.giveupBtn = Button(skillUg, "skipBtn", Skip); // not "giveupBtn", the pause panel's give-up button
        UnityEditor.Events.UnityEventTools.AddPersistentListener(panel.giveupBtn.onClick, panel.GiveUp);
        UnityEditor.Events.UnityEventTools.AddObjectPersistentListener<Transform>(pick.onClick, panel.Interact, pick.transform);
        var info = card.AddComponent<SkillUgInfo>();
        info.btn = pick;
        info.refreshBtn = Button(card, "refreshBtn");
        info.skillPrepBtn = Child(card, "skill", typeof(RectTransform), typeof(Image), typeof(SkillPrepBtn)).GetComponent<SkillPrepBtn>();
        info.skillPrepBtn.image = info.skillPrepBtn.GetComponent<Image>();
        info.nameTxt = Child(card, "name", typeof(RectTransform), typeof(Text)).GetComponent<Text>();
        info.infoTxt = Child(card, "info", typeof(RectTransform), typeof(Text)).GetComponent<Text>();
        info.enchantsContent = (RectTransform)Child(Child(Child(card, "enchants", typeof(RectTransform)), "view", typeof(RectTransform)), "content", typeof(RectTransform)).transform;
        Child(info.enchantsContent.gameObject, "enchant", typeof(RectTransform), typeof(Text));
        info.effectUIParticle = Child(card, "effect", typeof(RectTransform), typeof(Coffee.UIExtensions.UIParticle)).GetComponent<Coffee.UIExtensions.UIParticle>();
        info.backEffectUIParticle = Child(card, "backEffect", typeof(RectTransform), typeof(Coffee.UIExtensions.UIParticle)).GetComponent<Coffee.UIExtensions.UIParticle>();

        // The enchant shop's panel: one card an enchant (the card's button, the enchant's name and info, the card's
        // enchants so far, the price, refresh and pick buttons), and the give-up button.
        var enchant = Panel("UIEnchantPanel", UIEnchantPanel.path);
        var enchantPanel = enchant.AddComponent<UIEnchantPanel>();
        enchantPanel.bWindowUI = enchantPanel.bIndie = true;
        enchantPanel.cards = (RectTransform)Child(enchant, "cards", typeof(RectTransform)).transform;
        enchantPanel.giveupBtn = Button(enchant, "skipBtn", Skip);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(enchantPanel.giveupBtn.onClick, enchantPanel.GiveUp);
        var enchantCard = Child(enchantPanel.cards.gameObject, "card", typeof(RectTransform)).AddComponent<EnchantCardInfo>();
        enchantCard.btn = Button(enchantCard.gameObject, "btn", Pick);
        UnityEditor.Events.UnityEventTools.AddObjectPersistentListener<Transform>(enchantCard.btn.onClick, enchantPanel.Interact, enchantCard.btn.transform);
        enchantCard.refreshBtn = Button(enchantCard.gameObject, "refreshBtn");
        UnityEditor.Events.UnityEventTools.AddObjectPersistentListener<Transform>(enchantCard.refreshBtn.onClick, enchantPanel.RefreshCard, enchantCard.refreshBtn.transform);
        enchantCard.buildPrepBtn = CardBtn(enchantCard.gameObject);
        enchantCard.nameTxt = Child(enchantCard.gameObject, "name", typeof(RectTransform), typeof(Text)).GetComponent<Text>();
        enchantCard.infoTxt = Child(enchantCard.gameObject, "info", typeof(RectTransform), typeof(Text), typeof(ScrollableText)).GetComponent<Text>();
        enchantCard.priceText = Child(enchantCard.gameObject, "price", typeof(RectTransform), typeof(Text)).GetComponent<Text>();
        enchantCard.priceImg = Child(enchantCard.gameObject, "priceImg", typeof(RectTransform), typeof(Image)).GetComponent<Image>();
        enchantCard.enchantsContent = (RectTransform)Child(Child(Child(enchantCard.gameObject, "enchants", typeof(RectTransform)), "view", typeof(RectTransform)), "content", typeof(RectTransform)).transform;
        Child(Child(enchantCard.enchantsContent.gameObject, "enchant", typeof(RectTransform), typeof(Text)), "icon", typeof(RectTransform), typeof(Image));
        enchantCard.effectUIParticle = Child(enchantCard.gameObject, "effect", typeof(RectTransform), typeof(Coffee.UIExtensions.UIParticle)).GetComponent<Coffee.UIExtensions.UIParticle>();
        enchantCard.backEffectUIParticle = Child(enchantCard.gameObject, "backEffect", typeof(RectTransform), typeof(Coffee.UIExtensions.UIParticle)).GetComponent<Coffee.UIExtensions.UIParticle>();

        // The enchants a card may get (BuffManager's CardBuffDatas): the team's towers shoot faster or farther.
        var cardBuffs = (CardBuffDatas)Engine.LoadAsset("Assets/Prefabs/Res/ScriptableObject/CardData/CardBuffDatas.asset", typeof(CardBuffDatas));
        foreach (var tower in new[] { EPropId.bd_arrowTower_i, EPropId.bd_artillery_i })
            cardBuffs.cardBuffDataDict[tower] = new List<CardBuffDatas.FCardBuffData>
            {
                new() { weight = 1, ugWeight = 1, maxStack = -1, buffOvrdInfo = new FBuffOvrdInfo { id = EBuffId.bdgbf_atkSpd, ovrdVal = 0.2f },
                    ugBuffOvrdInfo = new FBuffOvrdInfo { id = EBuffId.bdgbf_atkSpd, ovrdVal = 0.4f } },
                new() { weight = 1, ugWeight = 1, maxStack = -1, buffOvrdInfo = new FBuffOvrdInfo { id = EBuffId.bdgbf_atkRange, ovrdVal = 1 },
                    ugBuffOvrdInfo = new FBuffOvrdInfo { id = EBuffId.bdgbf_atkRange, ovrdVal = 2 } },
            };

        // The card shop's panel (UIMajorShopPanel): the title, and one card an offer: [0] name, [1] count, [2] the card's
        // button, [4] price, [6] space, [7] info, [8] the pick button, [9] refresh, [10] bonus and [11] new marks,
        // [12-15] attack, attack speed, HP and range; the give-up button.
        var major = Panel("UIMajorShopPanel", UIMajorShopPanel.path);
        Child(major, "bg", typeof(RectTransform), typeof(Image));
        Child(Child(major, "Title", typeof(RectTransform)), "Text", typeof(RectTransform), typeof(Text));
        var offers = Child(major, "cards", typeof(RectTransform));
        var giveup = Button(major, "giveupBtn", Skip);
        var offer = Child(offers, "card", typeof(RectTransform), typeof(Image));
        foreach (var part in new[] { "name", "num" }) Child(offer, part, typeof(RectTransform), typeof(Text));
        CardBtn(offer);
        Child(offer, "tag", typeof(RectTransform));
        Child(Child(offer, "price", typeof(RectTransform)), "Text", typeof(RectTransform), typeof(Text));
        Child(offer, "frame", typeof(RectTransform));
        Child(offer, "space", typeof(RectTransform), typeof(Image));
        Child(Child(Child(offer, "sim", typeof(RectTransform)), "view", typeof(RectTransform), typeof(ContentSizeFitter)), "info", typeof(RectTransform), typeof(Text), typeof(ScrollableText));
        var pickCard = Button(offer, "pick", Pick);
        var refreshCard = Button(offer, "refreshBtn");
        foreach (var part in new[] { "bonusTag", "newMark" }) Child(offer, part, typeof(RectTransform));
        foreach (var part in new[] { "atk", "atkSpd", "hp", "range" }) Child(Child(offer, part, typeof(RectTransform)), "Text", typeof(RectTransform), typeof(Text));
        var majorPanel = (UIMajorShopPanel)Scenes.Add(major, "UIMajorShopPanel", ("cardContainer", offers.transform),
            ("carBgImgList", Enum.GetNames(typeof(EPropRarity)).Select(r => (Sprite)Engine.Placeholder(typeof(Sprite), "card_bg_" + r)).ToList()));
        majorPanel.bWindowUI = majorPanel.bIndie = true;
        UnityEditor.Events.UnityEventTools.AddPersistentListener(giveup.onClick, majorPanel.GiveUpCard);
        UnityEditor.Events.UnityEventTools.AddObjectPersistentListener<Transform>(pickCard.onClick, majorPanel.PickCard, pickCard.transform);
        UnityEditor.Events.UnityEventTools.AddObjectPersistentListener<Transform>(refreshCard.onClick, majorPanel.RefreshCard, refreshCard.transform);

        // The card remover's panel (UICardRemoverPanel): the deck's cards (a tap shows one in the detail), the card's
        // detail with its use so far (labelled rows) and the remove button (its price: the coins its placed buildings give back).
        var remover = Panel("UICardRemoverPanel", UICardRemoverPanel.path);
        var deck = Child(remover, "cards", typeof(RectTransform));
        Child(CardBtn(deck).gameObject, "outline", typeof(RectTransform)).SetActive(false);
        var removerGiveup = Button(remover, "giveupBtn", Skip);
        var detail = Child(remover, "cardDetail", typeof(RectTransform));
        detail.AddComponent<CardDetail>();
        Child(detail, "name", typeof(RectTransform), typeof(Text));
        Child(detail, "info", typeof(RectTransform), typeof(Text), typeof(ScrollableText));
        CardBtn(detail);
        Child(Child(detail, "cost", typeof(RectTransform)), "Text", typeof(RectTransform), typeof(Text));
        Child(Child(detail, "space", typeof(RectTransform)), "Image", typeof(RectTransform), typeof(Image));
        Child(Child(Child(detail, "enchants", typeof(RectTransform)), "enchant", typeof(RectTransform), typeof(Text)), "icon", typeof(RectTransform), typeof(Image));
        var remove = Button(detail, "btn", "UI/CardRemover/Remove");
        Child(Child(remove.gameObject, "coinIcon", typeof(RectTransform), typeof(Image)), "Text", typeof(RectTransform), typeof(Text));
        Text Stat(string name) // a stat row: its label (an I2 term) and its value
        {
            var row = Child(detail, name + "Row", typeof(RectTransform));
            Child(row, "label", typeof(RectTransform), typeof(Text)).AddComponent<I2.Loc.Localize>().Term = "UI/CardRemover/" + name;
            return Child(row, name, typeof(RectTransform), typeof(Text)).GetComponent<Text>();
        }
        var removerPanel = remover.AddComponent<UICardRemoverPanel>();
        removerPanel.bWindowUI = removerPanel.bIndie = true;
        (removerPanel.cardContainer, removerPanel.cardDetail) = (deck.transform, detail.transform);
        (removerPanel.detailMaxNumTxt, removerPanel.damageTxt, removerPanel.dpsTxt, removerPanel.killTxt, removerPanel.numTxt, removerPanel.removeMaxNumTxt) =
            (Stat("maxNum"), Stat("damage"), Stat("dps"), Stat("kill"), Stat("useNum"), Stat("removeNum"));
        UnityEditor.Events.UnityEventTools.AddPersistentListener(removerGiveup.onClick, removerPanel.GiveUp);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(remove.onClick, removerPanel.OnBtnClick);

        // The treasure supply's panel: the interactive window's rows, one a treasure.
        var tech = Panel("UITechBuffPanel", UITechBuffPanel.path);
        var techPanel = WindowRows<UITechBuffPanel>(tech);
        techPanel.bWindowUI = techPanel.bIndie = true;
    }

    /// <summary>A panel prefab registered at the path the code loads it by.</summary>
    private static GameObject Panel(string name, string path)
    {
        var prefab = Engine.Prefab(name);
        prefab.AddComponent<RectTransform>();
        Engine.RegisterAsset(path, prefab);
        return prefab;
    }

    /// <summary>A card's button (BuildPrepBtn): its frame per rarity, icon, skeleton, level mark, buff marks, remaining count.</summary>
    private static BuildPrepBtn CardBtn(GameObject parent)
    {
        var go = Child(parent, "BuildPrepBtn", typeof(RectTransform), typeof(Image));
        var btn = go.AddComponent<BuildPrepBtn>();
        btn.image = go.GetComponent<Image>();
        btn.btnImage = Child(go, "btnImg", typeof(RectTransform), typeof(Image)).GetComponent<Image>();
        btn.skeleImgSkeletonGraphic = Child(go, "skeleImg", typeof(RectTransform), typeof(Spine.Unity.SkeletonGraphic)).GetComponent<Spine.Unity.SkeletonGraphic>();
        btn.lvImg = (RectTransform)Child(go, "lvImg", typeof(RectTransform)).transform;
        Child(btn.lvImg.gameObject, "lv", typeof(RectTransform), typeof(Image));
        btn.buff = (RectTransform)Child(go, "buff", typeof(RectTransform)).transform;
        btn.remainText = Child(go, "remain", typeof(RectTransform), typeof(Text)).GetComponent<Text>();
        btn.remainText.gameObject.SetActive(false); // a single card's, no count
        for (var i = 0; i < 4; i++) btn.optImgList.Add((Sprite)Engine.Placeholder(typeof(Sprite), "card_frame_" + i));
        return btn;
    }

    private const string Pick = "UI/Interactive/Pick", Skip = "UI/Interactive/Skip"; // the windows' pick and skip buttons' labels

    /// <summary>A button with its label/Text (a term's, if one is given; the refresh buttons' show their price).</summary>
    private static Button Button(GameObject parent, string name, string term = null)
    {
        var go = Child(parent, name, typeof(RectTransform), typeof(Image), typeof(Button));
        var label = Child(Child(go, "label", typeof(RectTransform)), "Text", typeof(RectTransform), typeof(Text));
        if (term != null) label.AddComponent<I2.Loc.Localize>().Term = term;
        var button = go.GetComponent<Button>();
        button.image = go.GetComponent<Image>();
        return button;
    }

    /// <summary>
    /// The interactive window's layout (UIInteractiveWindowPanel.RefreshPanel): [0] background, [1] title/Text, [2] the
    /// rows, the template first: [0] the prop's card, [1] selected mark, [2] name and info texts, [3] free mark, [4] price
    /// button/Text, [5] bird food, [6] lock. The card and the price button pick the row (OnBtnClick(the button)).
    /// </summary>
    private static T WindowRows<T>(GameObject p) where T : UIInteractiveWindowPanel
    {
        Child(p, "bg", typeof(RectTransform), typeof(Image));
        Child(Child(p, "title", typeof(RectTransform)), "Text", typeof(RectTransform), typeof(Text));
        var row = Child(Child(p, "content", typeof(RectTransform)), "row", typeof(RectTransform));
        var prop = Child(row, "InteractiveBtn", typeof(RectTransform), typeof(Image));
        Child(prop, "btnImg", typeof(RectTransform), typeof(Image));
        var card = prop.AddComponent<InteractiveBtn>();
        card.image = prop.GetComponent<Image>();
        for (var i = 0; i <= 10; i++) card.optImgList.Add((Sprite)Engine.Placeholder(typeof(Sprite), "choice_frame_" + i));
        Child(row, "selected", typeof(RectTransform));
        var texts = Child(row, "texts", typeof(RectTransform));
        Child(texts, "name", typeof(RectTransform), typeof(Text));
        Child(texts, "info", typeof(RectTransform), typeof(Text), typeof(ScrollableText));
        Child(row, "free", typeof(RectTransform));
        var price = Child(row, "priceBtn", typeof(RectTransform), typeof(Image), typeof(Button));
        Child(price, "Text", typeof(RectTransform), typeof(Text));
        Child(row, "birdfood", typeof(RectTransform));
        Child(row, "lock", typeof(RectTransform));
        var panel = p.AddComponent<T>();
        foreach (var pick in new[] { card, price.GetComponent<Button>() })
            UnityEditor.Events.UnityEventTools.AddObjectPersistentListener<Transform>(pick.onClick, panel.OnBtnClick, pick.transform);
        return panel;
    }

    private static WaveSelectionPreset _selection;

    /// <summary>The curses (CurseManager.curseDatas, the wave selection's pool): enemies run faster, or have more HP, for a wave.</summary>
    private static readonly List<Curse> Curses = new()
    {
        new Curse { id = 1, lv = 1, waveDuration = 1, weight = 1, curseMods = new List<CurseMod> { new EnemySpdMod { spdMod = 1.5f } } },
        new Curse { id = 2, lv = 1, waveDuration = 1, weight = 1, curseMods = new List<CurseMod> { new EnemyMaxHpMod { maxHpMod = 1.5f } } },
    };

    /// <summary>
    /// The first encounter's wave selection: before the second wave the player picks one of two curses (enemies run
    /// faster for one wave, or have more HP), and after a wave one of two reward sets of interactables.
    /// </summary>
    public static WaveSelectionPreset WaveSelection
    {
        get
        {
            if (_selection) return _selection;
            _selection = ScriptableObject.CreateInstance<WaveSelectionPreset>();
            _selection.bSelectCursePreNextWaveBegin = true;
            _selection.cursePerWaveDict[2] = 99; // offered before the second wave
            _selection.cursePool = Curses;
            RewardSet Set(params EPropId[] ids)
            {
                var set = ScriptableObject.CreateInstance<RewardSet>();
                set.rewards = new List<EPropId>(ids);
                return set;
            }
            AnimationCurve Flat(float value) => new AnimationCurve(new Keyframe(0, value), new Keyframe(100, value));
            _selection.rewardSetPool = new List<RewardSet>
            {
                Set(EPropId.itr_infntSkillShop), Set(EPropId.itr_treasureSupply_infinite), Set(EPropId.itr_homebaseRprShop),
                Set(EPropId.itr_curseShop),
            };
            _selection.bossRewardSetPool = _selection.rewardSetPool;
            _selection.ovrdWaveReward = new Dictionary<int, List<RewardSet>> // after the first wave: a repair shop, a skill shelf, a treasure supply, a curse shop, an enchant shop, a card shop and a card remover
                { [1] = new() { Set(EPropId.itr_homebaseRprShop, EPropId.itr_infntSkillShop, EPropId.itr_treasureSupply_infinite, EPropId.itr_curseShop,
                    EPropId.itr_enchantShop_infinite, EPropId.itr_majorBdShop_infinite, EPropId.itr_majorMinorRemover) } };
            _selection.homebaseRprWeightCurve = _selection.treasureShopWeightCurve = _selection.majorCardShopWeightCurve =
                _selection.cardRemoverWeightCurve = Flat(1);
            return _selection;
        }
    }

    /// <summary>What the persistent managers' prefabs hold (template(name) is the prefab of that manager).</summary>
    public static void Managers(Func<string, GameObject> template)
    {
        var props = template("GameManager").GetComponent<PropManager>();

        // The skill circle a place skill is dragged with (PlayerController.SetupSkillCircle): its range frame and lights.
        var circle = Engine.Prefab("pi_skillCircle");
        var atkRange = Child(circle, "atkRange", typeof(RectTransform));
        foreach (var part in new[] { "border", "lightU", "lightD" }) Child(atkRange, part, typeof(RectTransform), typeof(Image));
        circle.AddComponent<SkillCircle>().id = EPropId.pi_skillCircle;
        props.idPropDict[EPropId.pi_skillCircle] = circle.GetComponent<SkillCircle>();

        // The coin enemies drop and the player collects (ItemManager.SpawnItem, Item.OnAbsorb).
        var coin = Engine.Prefab("misc_coin");
        coin.AddComponent<SpriteRenderer>();
        coin.AddComponent<CircleCollider2D>().isTrigger = true;
        coin.AddComponent<Animator>();
        props.idPropDict[EPropId.misc_coin] = coin.AddComponent<Item>();
        props.idPropDict[EPropId.misc_coin].id = EPropId.misc_coin;

        // The battle's interactables the reward sets bring (UIRewardPanel spawns them after a cleared wave); each opens
        // its window (UIInteractiveWindowPanel, UISkillUgPanel, UITechBuffPanel, UIEnchantPanel, UICurseSelectPanel).
        Interactable<InfntSkillShelf>(props, EPropId.itr_infntSkillShop).choiceNum = 3;
        Body(Child(props.idPropDict[EPropId.itr_infntSkillShop].gameObject, "bot")); // the shelf's bottom half
        Interactable<HomebaseRepairShop>(props, EPropId.itr_homebaseRprShop).rcvHeart = 4;
        Interactable<TreasureBuffShop>(props, EPropId.itr_treasureSupply_infinite).choiceNum = 3;
        Interactable<EnchantShop>(props, EPropId.itr_enchantShop_infinite).choiceNum = 3;
        Interactable<CurseShop>(props, EPropId.itr_curseShop);
        var majorShop = Interactable<MajorShop>(props, EPropId.itr_majorBdShop_infinite); // the team's cards, one to take
        majorShop.choiceNum = 3;
        majorShop.pssbleList.AddRange(BattleLevel.FirstTeamCards);
        // The card shop the code opens as a battle begins with the chosen team's cards to pick from (its name the panel's title).
        Interactable<MajorShop>(props, EPropId.itr_majorBdShop);
        // The card remover: a card's copies in the deck (found by the prop table's baseId) go, with their placed buildings.
        Interactable<MajorMinorRemover>(props, EPropId.itr_majorMinorRemover);

        // The installations a level's land brings on its blue dot (LandGenerator: waveFixInstallationDict, installationPool)
        // with their rows in CraftManager.InstallationDatasDict. The slot machine takes 5 coins a pull and, by chance,
        // pays its bonus pool out of its "coins" spout.
        var slot = Interactable<SlotMachine>(props, EPropId.ist_slotMachine);
        slot.GetComponent<BoxCollider2D>().size = Vector2.one;
        (slot.successAnim, slot.failAnim) = ("success", "fail");
        Child(slot.gameObject, "coins");
        template("CraftManager").GetComponent<CraftManager>().InstallationDatasDict[EPropId.ist_slotMachine] =
            new SlotMachineData { id = EPropId.ist_slotMachine, interactCount = 2, bonusPool = 14, possibility = 0.4f };

        // The piggy bank: a deposit takes 8 coins and saves them with 2 more of interest, a withdrawal gives up to 12 back.
        Interactable<PiggyBank>(props, EPropId.ist_piggyBank).GetComponent<BoxCollider2D>().size = Vector2.one;
        template("CraftManager").GetComponent<CraftManager>().InstallationDatasDict[EPropId.ist_piggyBank] =
            new PiggyBankData { id = EPropId.ist_piggyBank, interactCount = 99, interest = 2 };

        // The war banner (a land buff): while it stands, what is built on its land hits half as hard again (its detector
        // covers the land and buffs the buildings placed from cards that enter it, until they leave).
        var banner = Interactable<LandBuffInstallation>(props, EPropId.ist_landBuff_incDmg);
        banner.GetComponent<BoxCollider2D>().size = Vector2.one;
        (banner.range, banner.bCoverLand, banner.AffectLayers) = (2.5f, true, 1 << BattleLevel.BuildingLayer);
        (banner.idleAnimName, banner.activeAnimName) = ("idle", "show");
        var detector = Child(banner.gameObject, "detector", typeof(BoxCollider2D), typeof(Rigidbody2D), typeof(LandBuffDetector));
        detector.GetComponent<BoxCollider2D>().isTrigger = detector.GetComponent<Rigidbody2D>().isKinematic = true;
        template("CraftManager").GetComponent<CraftManager>().InstallationDatasDict[EPropId.ist_landBuff_incDmg] =
            new LandBuffInstallationData { id = EPropId.ist_landBuff_incDmg, buffInfo = new FBuffOvrdInfo { id = EBuffId.basebf_atkMod, ovrdVal = 1.5f, ovrdDuration = 999 }, stage = EStage.sea }; // the sea's land buff

        template("CurseManager").GetComponent<CurseManager>().curseDatas = Curses;

        // The rally flag its skill places (PlayerSkillPlaceItem) on walkable land, under what walks over it (layer 22): the
        // servants of the barracks following it (BuildManager.RallyFlagDict; a commander's neighbours) gather there.
        var flag = Engine.Prefab(EPropId.pi_rallyFlag.ToString());
        flag.layer = 22;
        flag.AddComponent<BoxCollider2D>().size = new Vector2(0.9f, 0.9f);
        var rally = flag.AddComponent<Building>(); // 1×1
        rally.id = EPropId.pi_rallyFlag;
        props.idPropDict[rally.id] = rally;

        // The pirate boat the infinity level brings (SpawnPirateBoat): it lies off a land, and every 10 s its crew
        // sends a gull out from its fire point (AIActionSpineSummon).
        var boat = Engine.Prefab(EPropId.mt_pirateBoat.ToString());
        boat.layer = BattleLevel.EnemyLayer;
        boat.AddComponent<BoxCollider2D>().isTrigger = true;
        boat.AddComponent<Rigidbody2D>().isKinematic = true;
        props.idPropDict[EPropId.mt_pirateBoat] = boat.AddComponent<Prop>();
        (props.idPropDict[EPropId.mt_pirateBoat].id, props.idPropDict[EPropId.mt_pirateBoat].contains) = (EPropId.mt_pirateBoat, new FPropNum[0]); // nothing aboard to drop when sunk
        var boatHp = boat.AddComponent<HPComponent>();
        (boatHp.MaxHP, boatHp.isEnemy) = (300, true);
        boat.AddComponent<BuffComponent>();
        // A tap on it opens its window: a bribe (20 coins: it turns to the player's side) or a bet (5 coins: the same by
        // chance); a mark and its effect show by its fire point, the deal's or the refusal's.
        var pirate = boat.AddComponent<PirateBoat>();
        GameObject Mark(string name) { var mark = Engine.Prefab(name); mark.AddComponent<Animation>(); return mark; }
        (pirate.confirmVfx, pirate.confirmIcon, pirate.denyVfx, pirate.denyIcon) = (Mark("vfx_pirateConfirm"), Mark("pirateConfirm"), Mark("vfx_pirateDeny"), Mark("pirateDeny"));
        pirate.betBribePsbltCurve = new AnimationCurve(new Keyframe(0, 0.9f), new Keyframe(1, 0.3f)); // the bet's chance: 30% at full HP, more as it sinks
        Child(boat, "firePoint");
        Child(boat, "ikTarget"); // where its summon aims
        props.idPropDict[EPropId.mt_pirateBoat].skeleAnim = BattleLevel.Skeleton(boat); // its body, which a frog spell's end puts back
        BattleLevel.AI(boat, BattleLevel.Row(new AIRequirement[] { new AIRequireHomebaseAlive() },
            new AIActionSpineSummon { AnimationName = "atk", spawnList = { EPropId.mt_gull }, SpawnAt = AIActionSpineSummon.ESpawnPos.firepoint })).BaseAtkSpd = 2;

        // The gull: flies to the home base, steals up to 5 coins there (AIActionStealCoin) and flies back to where it
        // first reached land; shot down it drops what it stole (Gull.HpComp_OnDie).
        var gull = Engine.Prefab(EPropId.mt_gull.ToString());
        gull.layer = 12; // the sky
        gull.AddComponent<Rigidbody2D>().drag = 10;
        gull.AddComponent<CircleCollider2D>().isTrigger = true;
        gull.AddComponent<Pathfinding.Seeker>().graphMask = 1 << 1; // it flies over the lands' walls (graph 1)
        props.idPropDict[EPropId.mt_gull] = gull.AddComponent<Gull>();
        props.idPropDict[EPropId.mt_gull].id = EPropId.mt_gull;
        (gull.GetComponent<Gull>().hpBuffVal, gull.GetComponent<Gull>().spdBuffVal) = (1, 1);
        var gullHp = gull.AddComponent<HPComponent>();
        (gullHp.MaxHP, gullHp.isEnemy) = (20, true);
        gull.AddComponent<BuffComponent>();
        props.idPropDict[EPropId.mt_gull].skeleAnim = BattleLevel.Skeleton(gull); // its body, which a frog spell's end puts back
        BattleLevel.AI(gull, BattleLevel.Row(new AIRequirement[] { new AIRequireGullStealCoin { bOpposite = true }, new AIRequireFarFromRally { range = 1 } }, new AIActionGoRally { refreashPathTime = 1 }),
            BattleLevel.Row(new AIRequirement[] { new AIRequireGullStealCoin { bOpposite = true } }, new AIActionStealCoin()),
            BattleLevel.Row(new AIRequirement[] { new AIRequireGullStealCoin(), new AIRequireFarFromRally { range = 0.5f } }, new AIActionGoRally { refreashPathTime = 1 }));

        // The interactive window's row (the prefab's, cloned per row): its card and its price button pick the row
        // (inspector listeners UIInteractiveWindowPanel.OnBtnClick(the button)).
        var window = ((GameObject)Engine.LoadAsset(UIInteractiveWindowPanel.path, typeof(GameObject))).GetComponent<UIInteractiveWindowPanel>();
        var row = window.transform.GetChild(2).GetChild(0);
        if (row.GetChild(0).GetComponent<Button>().onClick.GetPersistentEventCount() == 0)
            foreach (var index in new[] { 0, 4 })
                UnityEditor.Events.UnityEventTools.AddObjectPersistentListener<Transform>(row.GetChild(index).GetComponent<Button>().onClick,
                    window.OnBtnClick, row.GetChild(index));

        // The treasures (BuffManager): scattered ones the treasure supply offers and one set.
        var buffs = template("BuffManager").GetComponent<BuffManager>();
        buffs.ScatterTreasureBuff.AddRange(new[] { EBuffId.tcbf_decCD, EBuffId.tcbf_rcvHeart, EBuffId.dpct_tcbf_incSkillDmg });
        buffs.TreasureSets.Add(new BuffManager.TreasureSet { contains = { EBuffId.tcbf_decCD, EBuffId.tcbf_rcvHeart }, effect = EBuffId.tcbf_quickStartGetCoin });

        // BuffManager's buff table: what a cast, a weather or a treasure adds (values are each buff's defaults).
        buffs.BuffDict = new Dictionary<EBuffId, FBuff>
        {
            [EBuffId.basebf_moveSpdMod] = new FBuff { id = EBuffId.basebf_moveSpdMod, val = 1, duration = 999 },
            [EBuffId.basebf_sandStorm] = new FBuff { id = EBuffId.basebf_sandStorm, val = 0.05f, duration = 3, interval = 1, stackType = FBuff.StackType.keepLonger },
            [EBuffId.basebf_atkMod] = new FBuff { id = EBuffId.basebf_atkMod, val = 1, duration = 999 },
            [EBuffId.dbf_burn] = new FBuff { id = EBuffId.dbf_burn, val = 0.2f, duration = 3, interval = 1, stackType = FBuff.StackType.keepLonger },
            [EBuffId.skbf_ivsbByFog] = new FBuff { id = EBuffId.skbf_ivsbByFog, val = 1, duration = 5 },
            [EBuffId.dbf_poison] = new FBuff { id = EBuffId.dbf_poison, val = 0.5f, duration = 3, interval = 1, stackType = FBuff.StackType.keepLonger },
            [EBuffId.bf_invincible] = new FBuff { id = EBuffId.bf_invincible, duration = 1 },
            [EBuffId.skdbf_freeze] = new FBuff { id = EBuffId.skdbf_freeze, duration = 3 }, // the freeze's: held still
            [EBuffId.dbf_homebaseRevive] = new FBuff { id = EBuffId.dbf_homebaseRevive, duration = 2 }, // a revived base pushes the enemies back
            [EBuffId.tcbf_decCD] = new FBuff { id = EBuffId.tcbf_decCD, val = 0.8f, duration = 999 },
            [EBuffId.tcbf_rcvHeart] = new FBuff { id = EBuffId.tcbf_rcvHeart, val = 1, duration = 999 },
            [EBuffId.dpct_tcbf_incSkillDmg] = new FBuff { id = EBuffId.dpct_tcbf_incSkillDmg, val = 1.5f, duration = 999 },
            [EBuffId.tcbf_quickStartGetCoin] = new FBuff { id = EBuffId.tcbf_quickStartGetCoin, val = 10, duration = 999 },
            [EBuffId.bdgbf_atkSpd] = new FBuff { id = EBuffId.bdgbf_atkSpd, val = 0.2f, duration = 999 },
            [EBuffId.bdgbf_atkRange] = new FBuff { id = EBuffId.bdgbf_atkRange, val = 1, duration = 999 },
            [EBuffId.bf_commander] = new FBuff { id = EBuffId.bf_commander, val = 1, duration = 999 }, // a commander's on its rally flag's followers
        };
        foreach (var buff in buffs.BuffDict.Values.Where(b => b.id != EBuffId.basebf_moveSpdMod)) // (a wave's speed multiplier shows none)
            buff.icon = (Sprite)Engine.Placeholder(typeof(Sprite), buff.id.ToString());

        // The skills (SkillManager.SkillDict). The first team's skill: a thunder strike placed on the land, hitting and
        // shocking what stands in its 3×3 range (12 magic damage), then cooling down for 4 s of a wave; its upgrades shorten the
        // cooldown, widen the range and strengthen the strike.
        var skills = template("SkillManager").GetComponent<SkillManager>().SkillDict;
        skills[ESkillId.ps_plsThunder] = new PlayerSkillPlaceSkill
        {
            coolDown = new ModableValue { baseValue = 4 }, duration = 1, range = new Vector2(3, 3), interval = 999, bCenterOnly = true,
            activeLayer = 1 << (int)ELayer.Land, // the land tilemaps
            SkillEffects = { new PlayerSkill.PropParamPair { atkProp = Strike("ap_thunder", Shock), atkParam = new FAtkParam { MDamage = 12 } } },
            pssblUpgrades =
            {
                new CDUpgrade { cdMultiplier = 0.8f, valueType = SkillUpgradeOption.UpgradeValType.second },
                new RangeUpgrade { rangeOffset = Vector2.one },
                new AtkPropUpgrade { atkParamOffset = new FAtkParam { MDamage = 10 } },
            },
        };

        // The other skills the code names, each with its own class; a team, a tower or the debug console's AddSkill
        // gives them. The place skills strike where they are dragged like the thunder: the fire column burns, the
        // freeze holds them still, the star drop hits hardest; the orb lightning and the hurricane are what two
        // strikes cast together merge into (SkillManager.SkillMerge), the vapor summons. The tapped ones act on all
        // placed buildings for 5 s (the war master's faster shots, the mist's fog cover, the eagle eyes' longer reach),
        // on the barracks (their fallen revived, reinforced, or fearless) or on the deck (a single-use trap card).
        // The item skills build their item where they are dragged; the rocket bomb and the golem come with their tower.
        PlayerSkillPlaceSkill Place(PlayerSkillPlaceSkill skill, string strike, float damage, FBuffOvrdInfo buff, float cd)
        {
            (skill.coolDown, skill.duration, skill.range, skill.interval, skill.bCenterOnly, skill.activeLayer) =
                (new ModableValue { baseValue = cd }, 1, new Vector2(3, 3), 999, true, 1 << (int)ELayer.Land);
            skill.SkillEffects.Add(new PlayerSkill.PropParamPair { atkProp = Strike(strike, buff), atkParam = new FAtkParam { MDamage = damage } });
            return skill;
        }
        skills[ESkillId.ps_plsFireColumn] = Place(new PlayerSkillPlaceSkill(), "ap_fireColumn", 8, new FBuffOvrdInfo { id = EBuffId.dbf_burn, ovrdVal = 0.2f, ovrdDuration = 3 }, 6);
        skills[ESkillId.crs_plsFreeze] = Place(new PlayerSkillPlaceSkill(), "ap_freeze", 4, new FBuffOvrdInfo { id = EBuffId.skdbf_freeze, ovrdDuration = 3 }, 6);
        skills[ESkillId.ps_plsStarDrop] = Place(new PlayerSkillStarDrop(), "ap_starDrop", 20, Shock, 8);
        skills[ESkillId.crs_orbLightning] = Place(new PlayerSkillPlaceSkill(), "ap_orbLightning", 20, Shock, 6);
        skills[ESkillId.crs_hurricane] = Place(new PlayerSkillPlaceSkill(), "ap_hurricane", 10, Shock, 6);
        skills[ESkillId.crs_vapor] = Place(new PlayerSkillPlaceSummon { summonID = BattleLevel.Warrior, summonInterval = 1 }, "ap_vapor", 2, Shock, 6);
        PlayerSkill All(EBuffId buff, float val) => new PlayerSkillAllBuff { buffId = buff, ovrdVal = val, ovrdDrtn = 5, duration = 5, coolDown = new ModableValue { baseValue = 10 } };
        skills[ESkillId.crs_increaseSpdRange] = All(EBuffId.bdgbf_atkSpd, 0.5f);
        skills[ESkillId.crs_foggyCover] = All(EBuffId.skbf_ivsbByFog, 1);
        skills[ESkillId.crs_increaseAtkRng] = All(EBuffId.bdgbf_atkRange, 1);
        skills[ESkillId.ps_rcvHp] = new PlayerSkillAllRevive { coolDown = new ModableValue { baseValue = 10 } };
        skills[ESkillId.crs_reinforcement] = new PlayerSkillReinforcement { coolDown = new ModableValue { baseValue = 10 }, range = new Vector2(3, 3), activeLayer = 1 << (int)ELayer.Land, maxCount = 1 };
        skills[ESkillId.crs_fearlessSuicide] = new PlayerSkillSuicide { coolDown = new ModableValue { baseValue = 10 }, range = new Vector2(3, 3), activeLayer = 1 << (int)ELayer.Land };
        skills[ESkillId.crs_trapDrawer] = new PlayerSkillTrapDrawer { coolDown = new ModableValue { baseValue = 10 }, pssbleTraps = { EPropId.pi_trapClip_i, EPropId.pi_spike21_i } };
        PlayerSkill Item(PlayerSkillPlaceItem skill, EPropId item)
        {
            (skill.itemId, skill.coolDown) = (item, new ModableValue { baseValue = 10 });
            return skill;
        }
        skills[ESkillId.ps_setRallyFlag] = Item(new PlayerSkillPlaceItem { duration = 999 }, EPropId.pi_rallyFlag); // the flag stands till moved
        skills[ESkillId.ps_setRallyFlagNPC] = Item(new PlayerSkillPlaceItem { duration = 999 }, EPropId.pi_rallyFlagNPC);
        skills[ESkillId.ps_lightningRod] = Item(new PlayerSkillPlaceItem(), EPropId.none); // the torch relay's, whose items no prop names
        skills[ESkillId.ps_windShield] = Item(new PlayerSkillPlaceItem(), EPropId.none);
        skills[ESkillId.ps_torch] = Item(new PlayerSkillPlaceTorch(), EPropId.pi_torch_relay);
        skills[ESkillId.ps_roadBlock] = Item(new PlayerSkillPlaceRoadBlocks(), EPropId.pi_roadBlock_i);
        skills[ESkillId.its_rocketBomb] = new PlayerSkillRocketBomb { coolDown = new ModableValue { baseValue = 10 } };
        skills[ESkillId.ps_summonGolem] = new PlayerSkillSummonGolem { coolDown = new ModableValue { baseValue = 10 }, range = Vector2.one, activeLayer = 1 << (int)ELayer.Land, bCenterOnly = true, interval = 999 }; // its golems stand where it is cast on the land
        foreach (var (id, skill) in skills) skill.img = (Sprite)Engine.Placeholder(typeof(Sprite), id.ToString()); // each skill's icon (blank art)
    }

    /// <summary>What the camp scene holds besides the common set (window is its UIWindowCanvas).</summary>
    public static void Camp(GameObject window) { }

    /// <summary>What the battle scene holds besides the common set (window is its UIWindowCanvas).</summary>
    public static void Battle(GameObject window)
    {
        // The player's own attacker: the owner of skill strikes, hitting the enemies' layer.
        var player = GameObject.Find("PlayerController");
        player.AddComponent<AIController>().HitLayers = GameManager.Instance.EnemyLayers;
        // A tap picks the installations, the towers that are Interactables (the sentry tower: layer 13, 22 turned to a trap)
        // and the enemies that are (the pirate boat, its bribe and bet).
        player.GetComponent<PlayerController>().InteractLayer = (1 << (int)ELayer.PlayerInteract) | (1 << BattleLevel.BuildingLayer) | (1 << 22)
            | (1 << BattleLevel.EnemyLayer);

        // The weather: a sand storm sweeping over the map (scaled to its bound) 20 s into the first level and every 20 s
        // after, wearing down the placed buildings it passes over (5 magic damage).
        var weather = new GameObject("SpawnStorm");
        var storm = Child(weather, "SandStorm", typeof(BoxCollider2D), typeof(Rigidbody2D));
        storm.SetActive(false);
        storm.GetComponent<BoxCollider2D>().isTrigger = true;
        storm.GetComponent<Rigidbody2D>().isKinematic = true;
        storm.AddComponent<AIController>().HitLayers = 1 << BattleLevel.BuildingLayer;
        var sand = storm.AddComponent<SandStorm>();
        sand.duration = new Vector3(3, 3);
        sand.bAttackOnTrigger = true;
        sand.triggerAtkParam = new FAtkParam { MDamage = 5, buffVal = 0.05f, buffDuration = 3 };
        sand.triggerAtkBuff = EBuffId.basebf_sandStorm;
        weather.AddComponent<SpawnStorm>().LevelSandStomIntDict[1] = new Vector3(20, 20);

        // The coin panel a shop's window shows while it is open (the window canvas's register hands it to UIManager).
        typeof(WindowCanvasRegister).GetField("CoinPanel", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .SetValue(window.GetComponent<WindowCanvasRegister>(), Child(window, "CoinPanel", typeof(RectTransform)).AddComponent<UIPanel>());

        // The card shop's panel the deal opens as the battle begins, held by the window canvas as a scene's panel (closed by
        // its Start at the load, as one the scene holds has started long before it opens) and handed to UIManager.
        UIManager.Instance.UIMajorShopPanel = UnityEngine.Object.Instantiate((GameObject)Engine.LoadAsset(UIMajorShopPanel.path, typeof(GameObject)), window.transform).GetComponent<UIMajorShopPanel>();

        // The battle's item manager: coins and items thrown out of a source land and are collected.
        new GameObject("ItemManager").AddComponent<ItemManager>();

        // The skill bar sits in the screen's bottom-right corner (a world-size rect here, as the canvas is not scaled),
        // so the land in the middle of the screen is outside it and a skill can be dragged onto it.
        var bar = (RectTransform)window.transform.Find("UISkillPanel");
        bar.sizeDelta = new Vector2(2, 1);
        bar.position = GameObject.Find("Main Camera").GetComponent<Camera>().ViewportToWorldPoint(new Vector3(0.9f, 0.08f, 0));
    }

    /// <summary>The thunder's shock: it slows what it hits to half its speed for 2 s.</summary>
    private static readonly FBuffOvrdInfo Shock = new() { id = EBuffId.basebf_moveSpdMod, ovrdVal = 0.5f, ovrdDuration = 2 };

    /// <summary>A strike a skill drops: a trigger that hits what it touches once (adding its buff) and goes back to the pool.</summary>
    private static GameObject Strike(string name, FBuffOvrdInfo buff)
    {
        var prefab = Engine.Prefab(name);
        prefab.AddComponent<CircleCollider2D>().isTrigger = true;
        prefab.AddComponent<Rigidbody2D>().isKinematic = true;
        var strike = prefab.AddComponent<AttackProp>();
        strike.AtkPrm = new FAtkParam(1); // the strike passes the skill's values on unscaled
        strike.MoveForce = 0;
        strike.MaxTargetNum = 99;
        strike.bAtkPropChild = false;
        strike.bPointToTarget = false;
        strike.AtkPropBuffInfoList.Add(buff);
        prefab.AddComponent<AutoDespawn>().DespawnAfterSecond = 0.2f;
        return prefab;
    }

    /// <summary>An interactable prop: a building on the interact layer with its shop component.</summary>
    internal static T Interactable<T>(PropManager props, EPropId id) where T : Interactable
    {
        var prefab = Engine.Prefab(id.ToString());
        prefab.layer = (int)ELayer.PlayerInteract;
        prefab.AddComponent<BoxCollider2D>().size = new Vector2(2, 2);
        var building = prefab.AddComponent<Building>();
        (building.id, building.contains) = (id, new FPropNum[0]); // no price (the encyclopedia reads it once met)
        props.idPropDict[id] = building;
        Body(prefab);
        var shop = prefab.AddComponent<T>();
        shop.interactImgs = new List<Sprite> { (Sprite)Engine.Placeholder(typeof(Sprite), id.ToString()) };
        return shop;
    }

    /// <summary>A Spine body (JSON export) with the shops' animations: idle, show, sell, greeting, click, turn-off.</summary>
    private static void Body(GameObject go)
    {
        var body = go.AddComponent<Spine.Unity.SkeletonAnimation>();
        body.skeletonDataAsset = ScriptableObject.CreateInstance<Spine.Unity.SkeletonDataAsset>();
        body.skeletonDataAsset.skeletonJSON = new TextAsset("{\"animations\":{\"idle\":{},\"show\":{},\"sell\":{},\"hi\":{},\"click\":{},\"turnoff\":{},\"success\":{},\"fail\":{}}}");
    }

    private static GameObject Child(GameObject parent, string name, params Type[] components)
    {
        var go = new GameObject(name, components);
        go.transform.SetParent(parent.transform, false);
        return go;
    }
}
