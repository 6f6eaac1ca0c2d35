using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The battle HUD and the battle's panels, as the battle scene and the panel prefabs hold them.
/// Scenes.cs calls these hooks while it builds the start's assets, the managers' prefabs and the scenes.
/// </summary>
public static class BattleHud
{
    /// <summary>A child UI object of parent with the given components (a RectTransform first).</summary>
    static GameObject Ui(GameObject parent, string name, params Type[] types)
    {
        var go = new GameObject(name, new[] { typeof(RectTransform) }.Concat(types).ToArray());
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    static T Ui<T>(GameObject parent, string name) where T : Component => Ui(parent, name, typeof(T)).GetComponent<T>();

    /// <summary>A button with a label (its first child, a Text, showing the term if one is given), as the panels' tabs and buttons are.</summary>
    static Button Btn(GameObject parent, string name, string term = null)
    {
        var btn = Ui(parent, name, typeof(Image), typeof(Button));
        var label = Ui(btn, "Text", typeof(Text));
        if (term != null) label.AddComponent<I2.Loc.Localize>().Term = term;
        var button = btn.GetComponent<Button>();
        button.image = btn.GetComponent<Image>();
        return button;
    }

    static Sprite Blank(string name) => (Sprite)Engine.Placeholder(typeof(Sprite), name);

    /// <summary>A panel prefab registered at the path the code loads it by.</summary>
    static GameObject Panel(string name, string path, Action<GameObject> build)
    {
        var prefab = Engine.Prefab(name);
        prefab.AddComponent<RectTransform>();
        build(prefab);
        Engine.RegisterAsset(path, prefab);
        return prefab;
    }

    /// <summary>Prefabs and ScriptableObjects registered at the start, at the paths the code loads them by.</summary>
    public static void Register()
    {
        Panel("UIGamePausePanel", UIPausePanel.path, PausePanel);
        Panel("UIInteractiveWindowPanel", UIInteractiveWindowPanel.path, InteractiveWindowPanel);
        Panel("UICurseSelectPanel", UICurseSelectPanel.path, CurseSelectPanel);
        // The battle's end: the rewards pop-up, the result banner, the next-level bar and the data panel.
        Panel("UIItemDisplayPanel", UIItemDisplayPanel.path, ItemDisplayPanel);
        Panel("UIGameOverPanel", UIGameOverPanel.path, GameOverPanel);
        Panel("UINextLevelPanel", UINextLevelPanel.path, NextLevelPanel);
        Panel("UIDataPanel", UIDataPanel.path, DataPanel);
        // The screen darkening the win highlights the battlefield under (HightlightPerformance lays it on the window canvas).
        Panel("HightlightPerformance", "Assets/Prefabs/Res/Lands/graphy/HightlightPerformance.prefab", p => p.AddComponent<RawImage>());
        // The post-wave reward pick, the wave selection's enemy pick, a card's detail, the tutorial's darkened screen.
        Panel("UIRewardSelectPanel", UIRewardSelectPanel.path, RewardSelectPanel);
        Panel("UIEnemySelectPanel", UIEnemySelectPanel.path, EnemySelectPanel);
        Panel("UICardDetailPanel", UICardDetailPanel.path, p =>
        {
            Ui(p, "info", typeof(Text));
            var detail = Ui(p, "detail");
            var other = Ui(detail, "otherDetail");
            foreach (var part in new[] { "name", "info" }) Ui(other, part, typeof(Text));
            Ui(other, "btnImg", typeof(Image));
            foreach (var part in new[] { "propertyPanel", "skillUpgradePart", "set" }) Ui(other, part);
            Scenes.Add(p, "UICardDetailPanel", ("cardDetail", CardDetail(detail)), ("otherDetail", Scenes.Add(other, "OtherDetail")), ("bIndie", true));
        });
        Panel("UIBlackScreenPanel", UIBlackScreenPanel.path, p =>
        {
            Ui(p, "info", typeof(Text));
            var row = Ui(Ui(p, "content"), "InteractiveBtn", typeof(Image));
            Ui(row, "btnImg", typeof(Image));
            foreach (var part in new[] { "name", "info", "num" }) Ui(row, part, typeof(Text));
            ((Selectable)Scenes.Add(row, "InteractiveBtn")).image = row.GetComponent<Image>();
            Btn(p, "okBtn");
            Scenes.Add(p, "UIBlackScreenPanel", ("bIndie", true));
        });
        // The click-mode placing panel: confirm, cancel and the two rotate buttons.
        Panel("UIPlacingControlPanel", UIPlacingControlPanel.path, p => Scenes.Add(p, "UIPlacingControlPanel",
            ("confirmBdBtn", Btn(p, "confirmBdBtn")), ("cancelBdBtn", Btn(p, "cancelBdBtn")),
            ("rotateLeftBtn", Btn(p, "rotateLeftBtn")), ("rotateRightBtn", Btn(p, "rotateRightBtn"))));
    }

    /// <summary>An item cell (icon, frame, count, label): the template of the reward and result lists.</summary>
    static ObjectItem Item(GameObject parent)
    {
        var cell = Ui(parent, "ObjectItem", typeof(Image), typeof(Button));
        var item = (ObjectItem)Scenes.Add(cell, "ObjectItem", ("bg", Ui<Image>(cell, "bg")), ("icon", Ui<Image>(cell, "icon")),
            ("mask", Ui<Image>(cell, "mask")), ("frame", Ui<Image>(cell, "frame")), ("skinSign", Ui<Image>(cell, "skin")),
            ("edgeLight", Ui<Image>(cell, "edge")), ("number", Ui<Text>(cell, "num")), ("label", Ui<Text>(cell, "label")),
            ("ownedText", Ui<Text>(cell, "owned")));
        foreach (var f in typeof(ObjectItem).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic))
            if (f.FieldType == typeof(Framework.Resource.Reference<Sprite>)) // the sprites the prefab points at (blank art)
                f.SetValue(item, new Framework.Resource.Reference<Sprite> { path = new Framework.Resource.ReferencePath { path = "Assets/Art/UI/" + f.Name + ".png" } });
        return item;
    }

    /// <summary>
    /// The rewards pop-up: its item list (the cell template first, showing a team with the scale and turn of its mask and
    /// frame: ObjectItem.teamTransformSettings, an Odin-serialized field), the particles it plays; a tap closes it.
    /// </summary>
    static void ItemDisplayPanel(GameObject p)
    {
        var items = Ui(p, "items");
        Ui(p, "particle", typeof(Coffee.UIExtensions.UIParticle));
        var cell = Item(p);
        cell.teamTransformSettings = new ObjectItem.TransformSettings { scale = 1 };
        var panel = (UIItemDisplayPanel)Scenes.Add(p, "UIItemDisplayPanel", ("prefabsObjectItem", cell), ("itemPanel", items.GetComponent<RectTransform>()));
        UnityEditor.Events.UnityEventTools.AddPersistentListener(p.AddComponent<Button>().onClick, panel.ClosePanel);
    }

    /// <summary>The result banner behind the battle's end panels, with its button to the data panel.</summary>
    static void GameOverPanel(GameObject p) => Scenes.Add(p, "UIGameOverPanel", ("dataBtn", Btn(p, "dataBtn")),
        ("clear", Blank("gameover_clear")), ("fail", Blank("gameover_fail")));

    /// <summary>
    /// The next-level bar: next level, last level, retry (with its bird-food cost), back to town, next mission, each
    /// button calling its panel method as the prefab's inspector wires it.
    /// </summary>
    static void NextLevelPanel(GameObject p)
    {
        var retry = Btn(p, "retryBtn");
        Ui(retry.gameObject, "text", typeof(Text));
        Ui<Text>(Ui(retry.gameObject, "birdfood"), "Text");
        var (next, last, town, mission) = (Btn(p, "nextLvBtn"), Btn(p, "lastLvBtn"), Btn(p, "backTownBtn"), Btn(p, "nextMissionBtn"));
        var panel = (UINextLevelPanel)Scenes.Add(p, "UINextLevelPanel", ("nextLvBtn", next.transform), ("lastLvBtn", last.transform),
            ("retryBtn", retry.transform), ("backTownBtn", town.transform), ("nextMissionBtn", mission.transform));
        foreach (var (btn, call) in new (Button, UnityEngine.Events.UnityAction)[] { (next, panel.NextLevel), (last, panel.GoToNext),
            (retry, panel.Retry), (town, panel.BackTown), (mission, panel.OnNextMissionButtonClick) })
            UnityEditor.Events.UnityEventTools.AddPersistentListener(btn.onClick, call);
    }

    /// <summary>
    /// The battle's data panel after a win or a loss: title and stars, the level path, waves, leaked and elite enemies,
    /// time, the stars' tasks, the items earned, the status page, and its next-step, close, retry, back-to-camp buttons.
    /// </summary>
    static void DataPanel(GameObject p)
    {
        var content = Ui(p, "panelContent", typeof(Image));
        RectTransform Rect(GameObject parent, string name, params Type[] types) => Ui(parent, name, types).GetComponent<RectTransform>();
        Text Stat(string name)
        {
            var row = Ui(Ui(Ui(content, name + "Row"), name + "Group"), name);
            return Ui<Text>(row, name + "Txt");
        }
        var stars = Ui(content, "starPanel");
        for (var i = 0; i < 3; i++)
        {
            var star = Ui(stars, "star");
            Ui(star, "bg", typeof(Image));
            Ui(star, "s", typeof(Image));
        }
        var path = Ui(content, "lvPath");
        var node = Ui(path, "node");
        Ui(node, "passed");
        Ui(node, "current");
        Ui(node, "passedLine", typeof(UnityEngine.UI.Extensions.UILineRenderer));
        Ui(node, "failedLine", typeof(UnityEngine.UI.Extensions.UILineRenderer));
        var missions = Ui(content, "missionPanel", typeof(CanvasGroup));
        var group = Ui(missions, "group", typeof(VerticalLayoutGroup));
        var items = Ui(Ui(content, "items"), "itemPanelList");
        var left = Ui(content, "leftBtns");
        var right = Ui(content, "rightBtns");
        var next = Btn(content, "nextStepBtn");
        var win = Ui(content, "winIcon");
        var lose = Ui(content, "loseIcon");
        var time = Stat("time");
        var wave = Stat("wave");
        var cell = Item(p);
        cell.gameObject.SetActive(false); // the template of the earned items
        Scenes.Add(p, "UIDataPanel", ("prefabsObjectItem", cell), ("panelContent", content.GetComponent<RectTransform>()),
            ("panelContentImageTsf", Rect(content, "image")), ("leakEnemyTxt1Txt", Stat("leakEnemy")), ("waveTxtTxt1", wave),
            ("waveTxtNewRecord", Rect(wave.gameObject, "newRecord")), ("eliteEnemyTxt1Txt", Stat("eliteEnemy")),
            ("timeTxtTxt1Txt", time), ("timeTxtNewRecord", Rect(time.gameObject, "newRecord")),
            ("titleTitleTxt", Ui<Text>(content, "title")), ("titleStarPanel", stars.GetComponent<RectTransform>()),
            ("titleLvPath", path.GetComponent<RectTransform>()), ("panelContentMissionPanel", missions.GetComponent<RectTransform>()),
            ("missionPanelPrefab", Rect(group, "task")), ("missionPanelGroupVerticalLayoutGroup", group.GetComponent<VerticalLayoutGroup>()),
            ("itemPanelList", items.GetComponent<RectTransform>()), ("panelContentStatusPanelUIPauseStatus", PauseStatus(content)),
            ("panelContentNextStepBtn", next), ("panelContentCloseBtn", Btn(content, "closeBtn")),
            ("nextMissionBtn", Btn(right, "nextMissionBtn")), ("backCampBtn", Btn(right, "backCampBtn")),
            ("continueBtnNewImg", Ui<Image>(left, "new")), ("retryBtn", Btn(right, "retryBtn")),
            ("gameObjectChallengeBtn", Btn(right, "challengeBtn")), ("leftBtnsContinueBtn", Btn(left, "continueBtn")),
            ("panelContentWinIcon", win.GetComponent<RectTransform>()), ("winIconTitle1Txt", Ui<Text>(win, "title")),
            ("panelContentLoseIcon", lose.GetComponent<RectTransform>()), ("loseIconTitleTxt", Ui<Text>(lose, "title")));
    }

    /// <summary>
    /// An interactable's window (a shop, a repair shop): its backdrop, its title and its choice rows (the row template
    /// first): the choice's button with its icon, a selected mark, name and info, a free mark, the price button, two marks.
    /// Escape closes it.
    /// </summary>
    static void InteractiveWindowPanel(GameObject p)
    {
        Ui(p, "bg", typeof(Image));
        Ui(Ui(p, "title"), "Text", typeof(Text));
        var row = Ui(Ui(p, "content"), "row");
        var btn = Ui(row, "InteractiveBtn", typeof(Image));
        Ui(btn, "btnImg", typeof(Image));
        Ui(btn, "skeleImg", typeof(Spine.Unity.SkeletonGraphic)); // a choice without an icon shows its prop's skeleton (a barracks' servant)
        var interactive = (PropBtn)Scenes.Add(btn, "InteractiveBtn");
        interactive.image = btn.GetComponent<Image>();
        for (var i = 0; i <= 10; i++) interactive.optImgList.Add(Blank("choice_frame_" + i)); // frames by rarity, and the plain one
        Ui(row, "selected");
        var texts = Ui(row, "texts");
        Ui(texts, "name", typeof(Text));
        Ui(texts, "info", typeof(ScrollableText));
        Ui(row, "free");
        Btn(row, "priceBtn");
        Ui(row, "birdfood");
        Ui(row, "lock");
        Scenes.Add(p, "UIInteractiveWindowPanel", ("bWindowUI", true), ("bIndie", true), ("listenEscapeBtnEvent", true));
    }

    /// <summary>
    /// The post-wave reward pick: its options (the template first), each with its marks, a picked mark, the reward icons
    /// (the template first: a mark, the name, the team), and the pick button (the option's sixth child); a layout height.
    /// </summary>
    static void RewardSelectPanel(GameObject p)
    {
        var content = Ui(Ui(p, "content", typeof(LayoutElement)), "options");
        var option = Ui(content, "option", typeof(Image), typeof(Outline));
        Ui(option, "bg");
        Ui(option, "title", typeof(Text));
        Ui(option, "picked");
        Reward(Ui(option, "icons"));
        Ui(option, "frame");
        Btn(option, "pickBtn", "UI/Interactive/Pick");
        Scenes.Add(p, "UIRewardSelectPanel", ("bIndie", true));
    }

    /// <summary>A reward icon of a pick list: a mark, its name and its team's image.</summary>
    static void Reward(GameObject list)
    {
        var icon = Ui(list, "reward", typeof(Image));
        Ui(icon, "mark");
        Ui(icon, "name", typeof(Text));
        Ui(icon, "team", typeof(Image));
    }

    /// <summary>
    /// The wave selection's enemy pick: the title, the options (the template first), each with the enemies' pictures
    /// (a skeleton and its detail button), their info, the rewards, the confirm and reroll buttons and the curse it brings.
    /// </summary>
    static void EnemySelectPanel(GameObject p)
    {
        var title = Ui<Text>(p, "title");
        var content = Ui(p, "content", typeof(LayoutElement));
        var options = Ui(content, "options");
        var option = Ui(options, "option", typeof(Image), typeof(Outline));
        Ui(option, "title", typeof(Text));
        var enemies = Ui(option, "enemies");
        Scenes.Add(Ui(enemies, "enemy", typeof(Image), typeof(Spine.Unity.SkeletonGraphic)), "PropBtn");
        Ui(Ui(option, "info"), "text", typeof(ScrollableText));
        Ui(option, "elite", typeof(Image));
        var rewards = Ui(option, "rewards");
        Reward(rewards);
        Ui(option, "frame");
        Btn(option, "confirmBtn");
        Btn(option, "rerollBtn");
        var curse = Ui(option, "curse");
        Ui(curse, "icon", typeof(Image));
        Ui(curse, "name", typeof(Text));
        Ui(curse, "info", typeof(Text));
        Btn(p, "closeBtn");
        Scenes.Add(p, "UIEnemySelectPanel", ("titleTxt", title), ("content", content.GetComponent<RectTransform>()),
            ("contentPanel", options.GetComponent<RectTransform>()), ("panelBtnInfo", option.GetComponent<RectTransform>()),
            ("btnInfoRewards", rewards.GetComponent<RectTransform>()), ("bIndie", true));
    }

    /// <summary>
    /// The curse shop's choice: its selections (the template first), each with its curses (icon, name, waves, info), the
    /// rewards they bring and the button that takes them.
    /// </summary>
    static void CurseSelectPanel(GameObject p)
    {
        var selection = Ui(Ui(p, "selections"), "selection");
        var curse = Ui(Ui(selection, "curses"), "curse");
        Ui(curse, "icon", typeof(Image));
        foreach (var part in new[] { "name", "wave", "info" }) Ui(curse, part, typeof(Text));
        Item(Ui(selection, "rewards"));
        Btn(selection, "pickBtn", "UI/Interactive/Pick");
        Scenes.Add(p, "UICurseSelectPanel", ("selectionContainer", selection.transform.parent), ("bIndie", true));
    }

    /// <summary>
    /// The pause panel: status and setting tabs, the status page (team, skills, cards and treasures, mission, waves),
    /// the setting page's tabs and pages, and the retry, give-up and save buttons.
    /// </summary>
    static void PausePanel(GameObject p)
    {
        var statusBtn = Btn(p, "statusBtn", "UI/GamePausePanel/Status");
        var settingBtn = Btn(p, "settingBtn", "UI/GamePausePanel/Setting");
        var btns = Ui(p, "btns");
        Btn(btns, "retryBtn", "UI/GamePausePanel/Retry");
        var giveup = Btn(btns, "giveupBtn", "UI/GamePausePanel/Giveup");
        var save = Btn(btns, "saveBtn");

        var statusGo = PauseStatus(p).gameObject;

        // The setting page (its tabs and pages are the settings area's, CampEvents.PauseSettings).
        var settingGo = Ui(p, "setting");
        Scenes.Add(settingGo, "UIPauseSetting");

        // The panel's top bar: its back button resumes the battle (UIPanelTop closes its target panel).
        var bar = Ui(p, "UIPanelTop");
        var back = Btn(bar, "SettingBackBtn");
        var props = Ui(bar, "props");
        Scenes.Add(bar, "UIPanelTop", ("targetPanel", p.transform), ("labelTerm", new I2Term("UI/GamePausePanel/Title")),
            ("backBtn", back), ("backBtnImage", back.image), ("backBtnLbTxt", back.transform.GetChild(0).GetComponent<Text>()),
            ("gameObjectSubNameTxt", Ui<Text>(bar, "subName")),
            ("propComponent", Scenes.Add(props, "PropComponent", ("root", props.transform))));

        Scenes.Add(p, "UIPausePanel", ("statusBtn", statusBtn.transform), ("settingBtn", settingBtn.transform),
            ("backTownBtn", giveup), ("saveBtn", save), ("status", statusGo.GetComponent<UIPauseStatus>()),
            ("setting", settingGo.GetComponent<UIPauseSetting>()), ("btns", btns.transform),
            ("bgLeft", Ui(p, "bgLeft").transform), ("bgRight", Ui(p, "bgRight").transform), ("bIndie", true),
            ("uIPanelTop", bar.GetComponent<UIPanelTop>()));
    }

    /// <summary>The status page (team, skills, cards with their detail, treasures, mission, waves).</summary>
    static UIPauseStatus PauseStatus(GameObject parent)
    {
        var statusGo = Ui(parent, "status");
        var teamTsf = Ui(statusGo, "team");
        var teams = Ui(teamTsf, "teams");
        Ui(Ui(teams, "Team"), "Image", typeof(Image), typeof(Button));
        var skillPanel = Ui(teamTsf, "skills");
        PrepBtn(skillPanel, "SkillPrepBtn");
        var cardPanel = Ui(Ui(statusGo, "cards"), "Content");
        Scenes.Add(PrepBtn(cardPanel, "BuildPrepBtn").gameObject, "Outline"); // the selected card's outline
        var treasurePanel = Ui(Ui(statusGo, "treasures"), "Content");
        Ui<Text>(PrepBtn(treasurePanel, "BuffPrepBtn").gameObject, "count");
        var round = Ui(Ui(statusGo, "round"), "roundNum", typeof(Text));
        var lv = Ui(statusGo, "lv");
        Ui(lv, "Text", typeof(Text));
        var lvGroup = Ui(lv, "progress");
        for (var i = 0; i < 4; i++) Ui(lvGroup, "dot", typeof(Image));
        var mission = Ui(statusGo, "mission");
        var missionInfo = (MissionInfoCmp)Scenes.Add(mission, "MissionInfoCmp", ("missionTxt", Ui<Text>(mission, "missionTxt")),
            ("content", Ui(mission, "content").GetComponent<RectTransform>()));
        return (UIPauseStatus)Scenes.Add(statusGo, "UIPauseStatus", ("cardBtn", Btn(statusGo, "cardBtn", "UI/GamePausePanel/Cards")), ("treasureBtn", Btn(statusGo, "treasureBtn", "UI/GamePausePanel/Treasures")),
            ("cardPanel", cardPanel.transform), ("treasurePanel", treasurePanel.transform),
            ("selectedTeamsList", teams.transform), ("skillPanel", skillPanel.transform),
            ("teamTsf", teamTsf.GetComponent<RectTransform>()), ("teamBg", Ui<Image>(statusGo, "teamBg")),
            ("detailInfo", DetailInfo(statusGo)), ("roundNum", round.GetComponent<Text>()),
            ("lv", lv.transform), ("horizontalGroup", lvGroup.transform), ("missionInfoCmp", missionInfo));
    }

    /// <summary>
    /// A prep button (a card, skill or treasure icon of a list; the list's first child is the template it spawns):
    /// its frame per rarity, icon, skeleton, level mark, cost, remaining count and buff marks.
    /// </summary>
    static PropBtn PrepBtn(GameObject list, string type)
    {
        var go = Ui(list, type, typeof(Image));
        var btnImg = Ui(go, "btnImg", typeof(Image));
        var skele = Ui(go, "skeleImg", typeof(Spine.Unity.SkeletonGraphic));
        var lvImg = Ui(go, "lvImg");
        Ui(lvImg, "lv", typeof(Image));
        var cost = Ui(go, "cost");
        var fields = type != "BuildPrepBtn" ? Array.Empty<(string, object)>() : new (string, object)[] { ("btnImg", btnImg.GetComponent<RectTransform>()),
            ("skeleImgSkeletonGraphic", skele.GetComponent<Spine.Unity.SkeletonGraphic>()),
            ("lvImg", lvImg.GetComponent<RectTransform>()), ("cost", cost.GetComponent<RectTransform>()),
            ("costTextText", Ui<Text>(cost, "Text")), ("buff", Ui(go, "buff").GetComponent<RectTransform>()),
            ("remainText", Ui<Text>(go, "remain")) };
        var btn = (PropBtn)Scenes.Add(go, type, fields);
        btn.image = go.GetComponent<Image>();
        btn.btnImage = btnImg.GetComponent<Image>();
        foreach (var rarity in Enum.GetNames(typeof(ERarity))) btn.optImgList.Add(Blank("card_" + rarity));
        while (btn.optImgList.Count < 4) btn.optImgList.Add(Blank("card_locked"));
        return btn;
    }

    /// <summary>A card's detail: name, info, tag, count, space, cost, enchants, properties and the card itself.</summary>
    static CardDetail CardDetail(GameObject parent)
    {
        var card = Ui(parent, "cardDetail");
        Ui(card, "lv");
        foreach (var part in new[] { "name", "info", "tag", "numTxt" }) Ui(card, part, typeof(Text));
        Ui(Ui(card, "space"), "Image", typeof(Image));
        Ui(Ui(card, "cost"), "Text", typeof(Text));
        Ui(Ui(Ui(card, "enchants"), "enchant", typeof(Text)), "Image", typeof(Image));
        Ui(card, "properties");
        Ui<Image>(card, "spaceImg").sprite = Blank("space");
        ((BuildPrepBtn)PrepBtn(card, "BuildPrepBtn")).remainText.gameObject.SetActive(false); // the card's picture, no count
        return (CardDetail)Scenes.Add(card, "CardDetail");
    }

    /// <summary>
    /// The detail view of a card (the pause panel's status page, the mission panel's team choice), in its card detail
    /// style: the card itself (name, info, tag, count, space, cost, enchants, properties), the other detail of a skill,
    /// team or treasure (name, info, icon, skill upgrades, treasure set), the card type bar, data and dps pages, and the
    /// capacity, intensify and unlock tabs.
    /// </summary>
    public static DetailInfo DetailInfo(GameObject parent)
    {
        var go = Ui(parent, "detailInfo");
        var card = CardDetail(go).gameObject;
        var other = Ui(go, "otherDetail");
        foreach (var part in new[] { "name", "info" }) Ui(other, part, typeof(Text));
        Ui(other, "btnImg", typeof(Image));
        Ui(other, "propertyPanel");
        Ui(Ui(Ui(other, "skillUpgradePart"), "upgrades"), "upgrade", typeof(Text));
        var set = Ui(other, "set");
        Ui(set, "Text", typeof(Text));
        PrepBtn(set, "SetInfoBtn");
        Scenes.Add(other, "OtherDetail");
        var cardType = Ui(go, "cardType", typeof(Image));
        Ui(cardType, "CardType", typeof(Text));
        Ui(go, "numTxt", typeof(Text));
        Ui(go, "costNumTxt", typeof(Text));
        var properties = Ui(go, "properties");
        foreach (var prop in new[] { "hp", "atkSpd", "dmg", "def", "range", "heal" })
            Ui(Ui(Ui(properties, prop + "Row"), prop), "val", typeof(Text));
        RectTransform Rect(string name) => Ui(go, name).GetComponent<RectTransform>();
        var unlock = Ui(go, "unlockPanel"); // what unlocking a team not held takes, and where its cards come from
        return (DetailInfo)Scenes.Add(go, "DetailInfo", ("style", DetailInfoStyle.CardDetail), ("capacityBtn", Btn(go, "capacityBtn")), ("intensifyBtn", Btn(go, "intensifyBtn")),
            ("unlockBtn", Btn(go, "unlockBtn")), ("layoutLeftBtn", Btn(go, "layoutLeftBtn")), ("layoutRightBtn", Btn(go, "layoutRightBtn")),
            ("cardDetail", card.transform), ("otherDetail", other.transform), ("detailPanel", Ui(go, "detailPanel").transform),
            ("birdSign", Rect("birdSign")), ("towerSign", Rect("towerSign")), ("otherSign", Rect("otherSign")),
            ("properties", properties.GetComponent<RectTransform>()), ("enchantPanel", Rect("enchantPanel")),
            ("levelShow", Ui<Image>(go, "levelShow")), ("dataPanel", Ui(go, "dataPanel").transform), ("dpsPanel", Ui(go, "dpsPanel").transform),
            ("damageTxt", Ui<Text>(go, "damageTxt")), ("dpsTxt", Ui<Text>(go, "dpsTxt")), ("killTxt", Ui<Text>(go, "killTxt")),
            ("numTxt", Ui<Text>(go, "useNumTxt")), ("cardTypeParent", cardType.transform),
            ("trainCampDetail", Ui(go, "trainCampDetail").transform), ("unlockPanel", unlock.transform),
            ("capacityPanel", Ui(go, "capacityPanel").transform), ("unlockContent", Ui<Text>(unlock, "unlockContent")),
            ("unlockAccess", Ui<Text>(unlock, "unlockAccess")));
    }

    /// <summary>What the persistent managers' prefabs hold (template(name) is the prefab of that manager).</summary>
    public static void Managers(Func<string, GameObject> template)
    {
        // UIManager's control indicator over a building being placed or checked: its buttons round the building.
        var indicator = Engine.Prefab("ControlIndicator");
        indicator.AddComponent<RectTransform>();
        indicator.AddComponent<Canvas>();
        var names = new[] { "Delete", "Cancel", "Interact", "Detail", "Confirm", "Right", "Up", "Left", "Down", "Clockwise", "Counterclockwise", "Drag" };
        var buttons = names.Select(b => ("layout" + b + "Btn", (object)Btn(indicator, "layout" + b + "Btn"))).ToArray();
        var control = (ControlIndicator)Scenes.Add(indicator, "ControlIndicator", buttons);
        foreach (var (field, btn) in buttons.Take(names.Length - 1)) // each button calls its On<X>ButtonClick, as the inspector wires it
            UnityEditor.Events.UnityEventTools.AddPersistentListener(((Button)btn).onClick, (UnityEngine.Events.UnityAction)Delegate.CreateDelegate(
                typeof(UnityEngine.Events.UnityAction), control, "On" + field.Substring(6, field.Length - 9) + "ButtonClick"));
        template("UIManager").GetComponent<UIManager>().controlIndicatorPrefab = control;

        // The reach round a tower being placed or checked: its range and cross-range cells (blank art, a material its
        // shader reads the tower's own cells from), tinted where the tower may stand and where it may not.
        var range = Engine.Prefab("RangeIndicator");
        foreach (var part in new[] { "atkRange", "atkRangeH" })
        {
            var cells = new GameObject(part, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
            cells.transform.SetParent(range.transform, false);
            (cells.sprite, cells.sharedMaterial) = (Blank("range"), new Material((Shader)null));
        }
        var reach = range.AddComponent<RangeIndicator>();
        (reach.atkRange, reach.atkRangeH) = (range.transform.GetChild(0), range.transform.GetChild(1));
        (reach.availCol, reach.unavailCol) = (new Color(0, 1, 0, 0.3f), new Color(1, 0, 0, 0.3f));
        template("UIManager").GetComponent<UIManager>().rangeIndicatorPrefab = reach;

        // The buff icons over a unit: the icon cell (its count below it) that it copies for each buff shown.
        var buffs = Engine.Prefab("UIBuffIndicator");
        buffs.AddComponent<RectTransform>();
        buffs.AddComponent<CanvasGroup>();
        var icon = Ui(buffs, "icon", typeof(Image));
        Ui(icon, "count", typeof(Text));
        icon.SetActive(false);
        template("UIManager").GetComponent<UIManager>().UIBuffIndicatorPrefab = buffs.AddComponent<UIBuffIndicator>();

        // The removal progress over a building held in remove mode (its time, bar, image and the card it gives back),
        // and the dust each of its cells raises when it comes down.
        var remove = Engine.Prefab("UIRemoveProgress");
        remove.AddComponent<RectTransform>();
        Ui<Text>(remove, "DetailText");
        Ui<Image>(remove, "Bar");
        Ui<Image>(remove, "Image");
        ((BuildPrepBtn)PrepBtn(remove, "BuildPrepBtn")).remainText.gameObject.SetActive(false); // no count over a building
        template("UIManager").GetComponent<UIManager>().UIRemoveProgressPrefab = remove.AddComponent<UICraftProgress>();
        var dust = Engine.Prefab("RemoveBdFx");
        new GameObject("Skeleton", typeof(Spine.Unity.SkeletonAnimation)).transform.SetParent(dust.transform, false);
        template("GameManager").GetComponent<GameManager>().RemoveBdFx = dust;
    }

    /// <summary>What the camp scene holds besides the common set (window is its UIWindowCanvas).</summary>
    public static void Camp(GameObject window) => Spaces(); // a card's detail in the team choice shows its space

    /// <summary>The spaces a card can take on the scene's build manager, each with its footprint sprite (blank art).</summary>
    static void Spaces()
    {
        var spaces = GameObject.Find("BuildManager").GetComponent<BuildManager>().SpaceSpriteDict;
        foreach (ESpace space in Enum.GetValues(typeof(ESpace))) spaces[space] = Blank("space_" + space);
    }

    /// <summary>
    /// The battle HUD on the window canvas: top bar, skill bar (one slot), the hand (three card buttons, the refresh
    /// button with its discard|pile count and free refreshes, the remove button, the coins), pause and speed buttons;
    /// the long-press detail controller and the red screen-edge flash.
    /// </summary>
    public static void Hud(GameObject window)
    {
        var topGo = Ui(window, "UITopPanel");
        var top = Scenes.Add(topGo, "UITopPanel", ("bActive", true), ("coinTxt", Ui<Text>(topGo, "coinTxt")),
            ("curseNumTxt", Ui<Text>(topGo, "curseNumTxt")), ("treasureNumTxt", Ui<Text>(topGo, "treasureNumTxt")));
        Ui<Image>(topGo, "coinIcon").sprite = Blank("icon_coin"); // a long press on it shows the coin's detail
        var pause = Ui(topGo, "UIPauseBtn", typeof(Image), typeof(Button));
        Scenes.Add(pause, "UIPauseBtn");
        var speed = Ui(Ui(window, "UIRightPanel"), "SpeedUpBtn", typeof(Image)); // on the right panel
        Ui(speed, "Image", typeof(Image), typeof(UnityEngine.UI.Extensions.UIFlippable));
        ((Selectable)Scenes.Add(speed, "SpeedUpBtn")).image = speed.GetComponent<Image>();

        var skills = Ui(window, "UISkillPanel");
        var skillBtn = Ui(Ui(skills, "Slot"), "SkillBtn", typeof(Image));
        Ui(Ui(skillBtn, "cost"), "Text", typeof(Text));
        Ui(skillBtn, "num", typeof(Text));
        Ui(skillBtn, "placeNum", typeof(Text));
        Ui(skillBtn, "btnImg", typeof(Image));
        ((Selectable)Scenes.Add(skillBtn, "SkillBtn")).image = skillBtn.GetComponent<Image>();

        var build = Ui(window, "UIBuildPanel", typeof(ScrollRect));
        var content = Ui(build, "Content", typeof(HorizontalLayoutGroup));
        build.GetComponent<ScrollRect>().content = content.GetComponent<RectTransform>();
        for (var slot = 0; slot < 3; slot++) // a hand's worth of card buttons (three cards are dealt)
        {
            var card = Ui(content, "BuildBtn", typeof(Image));
            Ui(Ui(card, "cost"), "Text", typeof(Text));
            Ui(card, "remain", typeof(Text));
            Ui(card, "skeleImg", typeof(Spine.Unity.SkeletonGraphic));
            Ui(card, "btnImg", typeof(Image));
            Ui<Image>(card, "space").sprite = Blank("space"); // the card's footprint (blank art)
            foreach (var part in new[] { "buff", "improve", "rotateBtn" }) Ui(card, part);
            var buildBtn = (BuildBtn)Scenes.Add(card, "BuildBtn");
            buildBtn.image = card.GetComponent<Image>();
            foreach (int rarity in Enum.GetValues(typeof(ERarity))) // the card frame per rarity (blank art), named as the frames a
                buildBtn.optImgList.Add(Blank(Detail.ignores[rarity])); // long press's detail looks through to the card's icon (btnImg)
        }

        // The refresh button: its discard|pile count, its cooldown bar in a mask, its free refreshes left.
        var refresh = Ui(build, "RefreshBdBtn", typeof(Image));
        Ui(refresh, "remain", typeof(Text));
        Ui(Ui(refresh, "mask", typeof(Image)), "bar", typeof(Image));
        Ui(refresh, "freeRefreshText", typeof(Text));
        var refreshBtn = (RefreshBdBtn)Scenes.Add(refresh, "RefreshBdBtn");
        refreshBtn.image = refresh.GetComponent<Image>();
        refreshBtn.optImgList.AddRange(new[] { Blank("refresh_ready"), Blank("refresh_cd") });
        var remove = Ui(build, "BuildRemoveBtn", typeof(Image));
        ((Selectable)Scenes.Add(remove, "BuildRemoveBtn")).image = remove.GetComponent<Image>();
        var coin = Ui(build, "coinText");
        var buildPanel = Scenes.Add(build, "UIBuildPanel", ("bActive", true), ("refreshBdBtn", refreshBtn),
            ("coinText", Scenes.Add(coin, "CoinText", ("text", Ui<Text>(coin, "Text")))));

        // The map panel (its heart counter flashes when the home base is hit, and the wave timer), the bird-food pop-up,
        // the servant and building indicators (each list's first child is the template it spawns), the rewards bar.
        var map = Ui(window, "UIMapPanel");
        var heart = Ui(Ui(map, "top"), "HeartText");
        Ui<Image>(heart, "icon"); // the heart icon, then the count (the tutorial pulses map/top/HeartText's child 1)
        Scenes.Add(heart, "HeartText", ("text", Ui<Text>(heart, "Text")));
        var timer = Ui(map, "TimeText");
        Ui(timer, "Text", typeof(Text));
        Scenes.Add(timer, "TimerText");
        timer.SetActive(false); // shown with the first wave
        // Its wave info (a tap turns it between the waves' progress and the enemies left): the wave text, the slider with
        // its bar, text and boss mark (the template of the marks laid on it), and the next boss's button, whose tap shows
        // its detail (the waves to it, the boss's body, name and info).
        var waveInfo = Ui(map, "WaveInfo", typeof(Image));
        var slider = Ui(waveInfo, "slider");
        var hint = Ui(slider, "bossHint", typeof(Image));
        hint.SetActive(false);
        var boss = Ui(waveInfo, "BossIndicateBtn", typeof(Image));
        Ui(boss, "btnImg", typeof(Image));
        var bossDetail = Ui(boss, "detailPanel", typeof(VerticalLayoutGroup));
        foreach (var (part, type) in new[] { ("wave", typeof(Text)), ("img", typeof(Spine.Unity.SkeletonGraphic)), ("name", typeof(Text)), ("info", typeof(Text)) })
            Ui(bossDetail, part, type);
        bossDetail.SetActive(false);
        var bossBtn = (BossIndicateBtn)Scenes.Add(boss, "BossIndicateBtn", ("bClickShow", true));
        bossBtn.image = boss.GetComponent<Image>();
        boss.SetActive(false); // shown while a boss wave is ahead
        Scenes.Add(waveInfo, "WaveInfo", ("waveText", Ui<Text>(waveInfo, "waveText")), ("slider", slider),
            ("sliderBar", Ui(slider, "bar", typeof(Image)).GetComponent<RectTransform>()), ("sliderBarText", Ui<Text>(slider, "text")),
            ("bossHint", hint.GetComponent<RectTransform>()), ("bossIndicator", bossBtn));
        var mapPanel = Scenes.Add(map, "UIMapPanel", ("bActive", true));
        var birdfood = Ui(window, "UIBirdfoodPanel");
        Ui(birdfood, "count", typeof(Text));
        var birdfoodPanel = Scenes.Add(birdfood, "UIBirdfoodPanel");
        var world = GameObject.Find("UIWorldCanvas_UI");
        var sv = Ui(world, "UISvIndicatorPanel");
        Scenes.Add(Ui(sv, "UIServantIndicator", typeof(Spine.Unity.SkeletonGraphic)), "UIServantIndicator");
        Scenes.Add(sv, "UISvIndicatorPanel", ("bActive", true));
        var bdWorld = Ui(world, "UIBdWorldPanel");
        var bdIndicator = Ui(bdWorld, "UIBdIndicator");
        var range = Ui(bdIndicator, "atkRange", typeof(Image));
        var rangeH = Ui(bdIndicator, "atkRangeH", typeof(Image));
        Scenes.Add(bdIndicator, "UIBdIndicator", ("atkRange", range.transform), ("atkRangeH", rangeH.transform));
        Scenes.Add(bdWorld, "UIBdWorldPanel", ("bActive", true));
        var rewardBtn = Engine.Prefab("RewardBtn");
        rewardBtn.AddComponent<RectTransform>();
        rewardBtn.AddComponent<Image>();
        rewardBtn.AddComponent<Button>();
        foreach (var (part, type) in new[] { ("Text", typeof(Text)), ("Image", typeof(Image)), ("CurseCountDown", typeof(Text)) })
            new GameObject(part, typeof(RectTransform), type).transform.SetParent(rewardBtn.transform, false);
        var rewardPanel = Scenes.Add(Ui(window, "UIRewardPanel"), "UIRewardPanel", ("bActive", true), ("rewardPrefab", rewardBtn));
        // The look-around panel on the world canvas: the point the camera follows, with its virtual camera held in the
        // land's bound (LandManager scales its "Bound" child to the lands).
        var look = Ui(world, "UILookAroundPanel");
        var bound = GameObject.Find("LandManager").transform.Find("Bound").gameObject.AddComponent<BoxCollider2D>();
        bound.isTrigger = true;
        var vcam = Ui(look, "VCam_LookAround");
        Scenes.Add(vcam, "Cinemachine.CinemachineVirtualCamera");
        Scenes.Add(vcam, "Cinemachine.CinemachineConfiner", ("m_BoundingShape2D", bound));
        Scenes.Add(look, "UILookAroundPanel", ("bActive", true));

        // The cancel-drop zone, grown while a card or skill is dragged: a drop on it cancels the card or skill.
        var cancel = Ui(window, "UICancelBuildBtn", typeof(Image));
        Scenes.Add(cancel, "UICancelBuildBtn");

        Scenes.Add(window, "WindowCanvasRegister", ("UICancelBuildBtn", cancel.transform), ("UIMapPanel", mapPanel), ("UIBirdfoodPanel", birdfoodPanel),
            ("UIRewardPanel", rewardPanel), ("UITopPanel", top), ("UISkillPanel", Scenes.Add(skills, "UISkillPanel")),
            ("UIBuildPanel", buildPanel), ("BuildRemoveBtn", remove.GetComponent<BuildRemoveBtn>()),
            ("UIPauseBtn", pause.GetComponent<Button>()));

        Spaces();

        // The long-press detail controller drawing on the window canvas, and the red screen-edge flash it holds.
        // Its detail view: a tap-to-close frame with the title, info and the property rows.
        var view = Engine.Prefab("DetailView");
        view.AddComponent<RectTransform>();
        view.AddComponent<Image>();
        view.AddComponent<Button>();
        var frame = Ui(view, "frame");
        var viewFields = new List<(string, object)>();
        foreach (var f in typeof(DetailView).GetFields())
            if (f.FieldType == typeof(Text)) viewFields.Add((f.Name, Ui<Text>(frame, f.Name)));
            else if (f.FieldType == typeof(RectTransform)) viewFields.Add((f.Name, Ui(frame, f.Name).GetComponent<RectTransform>()));
        Scenes.Add(new GameObject("DetailController"), "DetailController", ("uiCanvas", window.GetComponent<Canvas>()),
            ("detailViewPrefab", Scenes.Add(view, "DetailView", viewFields.ToArray())));
        var flash = Engine.Prefab("SceneHit");
        flash.AddComponent<RectTransform>();
        flash.AddComponent<Image>();
        Engine.RegisterAsset("Assets/Prefabs/Res/Lands/effects/SceneHit.prefab", flash);
    }

    /// <summary>What the battle scene holds besides the common set (window is its UIWindowCanvas).</summary>
    public static void Battle(GameObject window)
    {
        // The layers a touch finds a placed building on (to check or remove it): the towers' own besides the placing one.
        UnityEngine.Object.FindObjectOfType<LandManager>().PlacedBuildLayer |= 1 << BattleLevel.BuildingLayer;
        // BuildManager's removal progress on the world canvas (it hides itself until a building is held in remove mode).
        UnityEngine.Object.FindObjectOfType<BuildManager>().removingProgressBar =
            UnityEngine.Object.Instantiate(UIManager.Instance.UIRemoveProgressPrefab, GameObject.Find("UIWorldCanvas_UI").transform);
    }
}
