using System.Linq;
using HedgehogTeam.EasyTouch;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// The first battle as a player plays it from the camp: the team's cards dealt, a card dragged onto the land and built
// at its price (a cell of the home land refused), the next-wave button, enemies walking from their land to the home
// base past the road blocks their lands carry (no card built on them), towers shooting them, leaks costing hearts, the level lost at no hearts and won (with its stars) when the last wave is cleared.
[Collection("Game 4 battle")]
public class BattleTests
{
    readonly Game _game;
    public BattleTests(Game game) => _game = game;

    [Fact]
    public void TheTeamsCardsAreDealtAndADraggedCardIsBuiltAtItsPriceButNotOnTheHomeLand()
    {
        _game.ToBattle();
        var bm = BuildManager.Instance;
        Assert.All(bm.InHandCards, c => Assert.Contains(c.id, Scenes.FirstTeamCards));
        var nothing = 0;
        foreach (var refused in new[] { new Vector3(1, 1), new Vector3(30, 30) }) // the home land (the player's own ground), the sea
        {
            DragCard(EPropId.bd_arrowTower_i, refused, out nothing);
            Assert.Empty(bm.PlacedBuildingsList);
            Assert.Equal(0, nothing);
        }

        var tower = DragCard(EPropId.bd_arrowTower_i, BuildLand().CenterPos, out var paid);
        Assert.Equal(EPropId.bd_arrowTower_i, tower.id);
        Assert.Equal(5, paid);
        Assert.True(tower.bEstablished);
        // Another card dropped on the tower is refused for nothing; beside it, it is built
        Assert.Null(DragCard(EPropId.bd_artillery_i, BuildLand().CenterPos, out nothing));
        Assert.Equal(0, nothing);
        Assert.Equal(EPropId.bd_artillery_i, DragCard(EPropId.bd_artillery_i, BuildLand().CenterPos + Vector3.right).id);
        _game.ToCamp();

        // A level whose scene names its starting cards puts each of them in the deck once, not once per starting pick
        var left = GameManager.Instance.SceneManager_TD;
        Scenes.ChooseFirstMission();
        Assert.True(_game.Until(() => GameManager.Instance is { loading: true, SceneManager_TD: { } td } && td != left), "the level loads");
        var level = GameManager.Instance.SceneManager_TD;
        level.ovrdInitCard = Scenes.FirstTeamCards.ToList();
        TakeDeal(_game);
        Assert.All(level.ovrdInitCard, id => Assert.Equal(1, BuildManager.Instance.AllCardTypeInfo[id].getTimes));
        _game.ToCamp();
    }

    [Fact]
    public void TheNextWaveButtonSendsEnemiesToTheHomeBaseWhereLeaksCostHeartsAndTheNextWaveCountsDown()
    {
        _game.ToBattle();
        var wm = WaveManager.Instance;
        var hb = HomeBaseController.Instance;
        PressNextWave();
        Assert.True(_game.Until(() => !PickCurse() && wm.WaveCount == 1 && wm.WaveEnemyDict.ContainsKey(1)), "wave 1 began");
        var land = LandManager.Instance.posLandDict.Values.Single(l => l.spawnWave == 1);
        Assert.True(_game.Until(() => FindEnemies().Length > 0), "an enemy came out of its spawner");
        Assert.True(Vector2.Distance(FindEnemies()[0].transform.position, land.CenterPos) < 4);

        Assert.True(_game.Until(() => hb.Heart < 10, 900), "a crab reached the base: " + State());
        Assert.Equal(Enumerable.Repeat(BattleLevel.Enemy, 10 - hb.Heart), hb.LeakEnemy);
        Assert.True(_game.Until(() => wm.PortionOfWaveNow > 0, 600), "the next wave counts down");
        Assert.True(_game.Until(() => !PickCurse() && wm.WaveCount == 2, 1800), "and begins on its own");
        // the road blocks the wave lands carry (the third wave's as it is called, when the first two carry none; placed at
        // random, so a level whose lands hold none is left for another) hold all their cells: closed to the crabs' way,
        // and a tower dropped on the last of the biggest one's cells is refused
        bool Blocked() => _game.Until(() => RoadBlocks().Any(), 60) || _game.Until(() =>
        {
            if (!PickCurse() && WaveManager.Instance.WaveCount < 3) PressNextWave();
            return WaveManager.Instance.WaveCount == 3;
        }, 1800) && _game.Until(() => RoadBlocks().Any(), 120);
        for (var tries = 1; !Blocked() && tries < 4; tries++) _game.ToBattle();
        Assert.True(RoadBlocks().Any(), "a wave land's road block: " + State());
        var block = RoadBlocks().OrderByDescending(b => b.GetGridsCount()).First();
        var cells = block.GetGridsPosition().Select(c => (Vector3)c + new Vector3(0, 0.5f)).ToList();
        Assert.All(cells, c => Assert.False(AstarPath.active.GetNearest(c).node.Walkable, $"{block.id}'s cell {c} open"));
        DragCard(EPropId.bd_arrowTower_i, cells.Last());
        Assert.DoesNotContain(BuildManager.Instance.PlacedBuildingsList, b => b.id == EPropId.bd_arrowTower_i);
        _game.ToCamp();
    }

    static System.Collections.Generic.IEnumerable<Building> RoadBlocks() =>
        BuildManager.Instance.PlacedBuildingsList.Where(b => b.id.ToString().StartsWith("pi_roadBlock") && b.bEstablished);

    [Fact]
    public void TowersShootTheEnemiesAndClearingTheLastWaveWinsTheLevel()
    {
        _game.ToBattle();
        _game.NoNewErrors();
        var land = BuildLand();
        var ai = DragCard(EPropId.bd_arrowTower_i, land.CenterPos + new Vector3(-1, 0)).GetComponent<AIController>();
        var away = 0; // arrows leaving away from their target (their aim bone missing, towards the world's origin)
        ((AIActionSpineAttack)ai.GetActionOfType<AIActionSpineAttack>()).OnSpawnAtkProp += p => away += ai.aiInfo.target // (none when it fell as the arrow left)
            && Vector2.Dot(p.GetComponent<Rigidbody2D>().velocity, ai.aiInfo.target.transform.position - p.transform.position) < 0 ? 1 : 0;
        DragCard(EPropId.bd_artillery_i, land.CenterPos + new Vector3(1, 0));
        var scene = GameManager.Instance.SceneManager_TD;
        var wm = WaveManager.Instance;
        PressNextWave();
        // the barracks as soon as the wave's coins pay for it
        Assert.True(_game.Until(() => !PickCurse() && Object.FindObjectsOfType<BuildBtn>().Any(b => b.id == BattleLevel.Barracks && b.interactable), 60 * 60));
        DragCard(BattleLevel.Barracks, land.CenterPos + new Vector3(0, 1));
        var killed = 0;
        wm.OnEnemyDie += _ => killed++;
        Assert.True(_game.Until(() => !PickCurse() && scene.bGameOver, 60 * 150), State());
        Assert.True(killed > 0);
        Assert.Equal(0, away);
        Assert.True(HomeBaseController.Instance.Heart > 0);
        Assert.Equal(3, wm.WaveCount);
        // its stars: cleared (the first), no crab leaked (the second) when none did, as the level's star rules (encounter 0's) read this clear
        var stars = AdvanceManager.Instance.encounterStarRequirementList[0];
        Assert.True(stars[0].IsSatisfy());
        Assert.Equal(HomeBaseController.Instance.LeakEnemy.Count == 0, stars[1].IsSatisfy());
        // The clear's rewards (its time's bird food, by the team's card levels) pop up, then the level's end panels
        var ui = UIManager.Instance;
        Assert.True(_game.Until(() => ui.UIItemDisplayPanel.bActive, 600), State());
        // what its tap should call (the pop-up prefab's button calls UIPanel.Close, which is empty), once it has shown
        Assert.True(_game.Until(() => { ui.UIItemDisplayPanel.ClosePanel(); return !ui.UIItemDisplayPanel.bActive; }, 300));
        Assert.True(_game.Until(() => ui.UIGameOverPanel.bActive && ui.UIDataPanel.bActive, 300), State());
        _game.NoNewErrors();
        _game.ToCamp();
    }

    // At no hearts the first encounter offers a free revive (a heart back); the next time the level is lost.
    [Fact]
    public void WithNoHeartsLeftTheBaseRevivesOnceThenTheLevelIsLost()
    {
        _game.ToBattle();
        var scene = GameManager.Instance.SceneManager_TD;
        var wm = WaveManager.Instance;
        var pressed = 1;
        bool Play()
        {
            if (!PickCurse() && wm.WaveCount == pressed - 1 && PressNextWave()) pressed++; // each wave as soon as its button shows
            return scene.bGameOver || GameObject.Find("ConfirmBtn") is { activeInHierarchy: true };
        }
        Assert.True(_game.Until(Play, 60 * 100), State());
        Assert.Equal(0, HomeBaseController.Instance.Heart);
        Assert.True(_game.Press("ConfirmBtn"));
        Assert.True(_game.Until(() => Play() && scene.bGameOver, 60 * 60), State());
        Assert.True(scene.bGameOver);
        Assert.Equal(0, HomeBaseController.Instance.Heart);
        _game.ToCamp();
    }

    // Auto-next: the infinity mode on the mission panel's mode switch, locked (a tip names the encounter that unlocks
    // it) until the player holds it (its mode and first advance sent by mail and claimed in the mail panel); its first wave starts on its own button, the next
    // counts down and begins by itself. Given up through the pause panel and its confirm dialog.
    [Fact]
    public void TheInfinityModeFromTheMissionPanelBeginsItsNextWaveOnItsOwn()
    {
        var scene = ToInfinityBattle(_game);
        Assert.Equal(EMissionType.infinity, scene.MissionType);
        var wm = WaveManager.Instance;
        Assert.True(_game.Until(() => scene.nextWaveBtn.gameObject.activeInHierarchy, 120));
        _game.Step(100); // the button takes one tap in 1.5 s
        scene.nextWaveBtn.onClick.Invoke();
        Assert.True(_game.Until(() => wm.WaveCount == 1 && FindEnemies().Length > 0), "wave 1 began on the button");
        Assert.True(_game.Until(() => scene.PortionOfWaveNow > 0, 600), "the next wave counts down");
        Assert.True(_game.Until(() => !PickCurse() && wm.WaveCount == 2, 60 * 40), "and begins on its own: " + State());
        _game.NoNewErrors();
        GiveUpInfinity(_game);
    }

    /// <summary>
    /// From the camp into the infinity mode's battle (of its first advance unless told), as a player gets there: the mode on the mission panel's
    /// switch, locked until held (its mode and first advance mailed and claimed), Infinity 0 with the war masters,
    /// its deal taken.
    /// </summary>
    internal static SceneManagerInfinity ToInfinityBattle(Game game, int advance = 0)
    {
        game.ToCamp();
        var panel = UIMissionPanel.instance;
        void Settle() => game.Until(() => !panel.advanceOptionsListCurveLayout.animating && panel.advanceOptionsListCurveLayout.interactable, 600);
        void OpenMissions()
        {
            CampPanels.Tap(game.Find("MissionHub"));
            game.Step(30);
            Settle();
            Assert.True(CampPanels.Press(panel.advanceSwitchBtn));
            Assert.True(CampPanels.Press(panel.switchPanelInfinitySwitchBtn));
            game.Step(30);
            Settle();
        }
        if (!SdkManager.Player.Exist(EMissionType.infinity))
        {
            OpenMissions(); // locked: a tip names the encounter that unlocks it (the server table's advance reward)
            Assert.Contains(Object.FindObjectsOfType<UITips>(), t => t.bActive && t.infoTxt.text.StartsWith("Clear encounter ") && t.infoTxt.text.Contains("to unlock"));
            Assert.True(CampPanels.Press(panel.backBtn));
            game.Step(30);
            var mode = EnumDataTable.GetServerItem(EMissionType.infinity);
            var first = EnumDataTable.GetServerItem(EInfinityAdvanceLv.Lv0);
            ClaimMail(game, "Infinity", EMissionType.infinity, ($"{mode.Tid}_{mode.Key}", 1), ($"{first.Tid}_{first.Key}", 1));
        }
        OpenMissions();
        Assert.True(CampPanels.Press(panel.advanceOptionsList.GetComponentsInChildren<AdvanceOption>().First(o => o.nameMaskNameTxt.text == $"Infinity {advance}").GetComponent<Button>()));
        Settle();
        Assert.True(CampPanels.Press(panel.bottomChangeTeamBtn));
        game.Step(10);
        Assert.True(CampPanels.Press(panel.teamList.GetComponentsInChildren<MissionTeamContainer>().First(c => c.teamId == ETeamId.warMaster).actualContent));
        game.Step(10);
        Assert.StartsWith("Contract level ", panel.titleLevelText.text); // the team's level reads its term
        Assert.True(CampPanels.Press(panel.bottomSelectedBtn));
        Settle();
        Assert.True(CampPanels.Press(panel.confirmBtn));
        TakeDeal(game);
        return Assert.IsType<SceneManagerInfinity>(GameManager.Instance.SceneManager_TD);
    }

    /// <summary>Into a battle confirmed on the mission panel: the deal it opens as it begins (picks of two of the chosen
    /// team's cards) taken as a player takes it, each pick tapped once it has shown 30 frames (a card wanted, else one not
    /// yet taken, a tower first), until the hand is dealt.</summary>
    internal static void TakeDeal(Game game, params EPropId[] wanted)
    {
        while (game.Until(() => Scenes.BattleReady() || DealShows(), 1500) && !Scenes.BattleReady())
        {
            var deal = UIManager.Instance.UIMajorShopPanel;
            game.Step(30); // the player reads the offers
            Assert.True(deal.bActive, "the deal waits for the tap");
            EPropId Id(Transform offer) => offer.GetComponentInChildren<BuildPrepBtn>().id;
            var held = BuildManager.Instance.AllCards.Select(c => c.id).ToList();
            var pick = deal.transform.GetChild(2).Cast<Transform>().Where(o => o.gameObject.activeSelf)
                .OrderBy(o => held.Contains(Id(o)) ? 2 : wanted.Contains(Id(o)) ? 0 : 1).ThenBy(o => !Id(o).ToString().StartsWith("bd_")).First().GetChild(8).GetComponent<Button>();
            pick.onClick.Invoke();
            Assert.True(game.Until(() => !deal.bActive || pick.interactable, 300), "the pick taken"); // closed, or its next offers shown
        }
        Assert.True(game.Until(() => Scenes.BattleReady() && !UIManager.Instance.UIMajorShopPanel.gameObject.activeSelf, 120), "the deal taken into the hand"); // (gone: the game resumed)
    }

    internal static bool DealShows() => GameManager.Instance is { SceneManager_TD: { } td, loading: false } && td && UIManager.Instance.UIMajorShopPanel.bActive;

    /// <summary>The operator's mail of the items opened in the camp's mail box and claimed (held once the given one is).</summary>
    internal static void ClaimMail(Game game, string title, System.Enum held, params (string, long)[] items)
    {
        game.Server.AddMail(SdkManager.userState.User.Id, title, items);
        CampPanels.Tap(game.Find("CampMail"));
        var mails = game.Find("UIMailPanel").GetComponent<UIMailPanel>();
        MailCell Mail() => mails.contentEmailsMailTableView.GetComponentsInChildren<MailCell>().FirstOrDefault(c => c.bgTitleTxt.text == title);
        Assert.True(game.Until(() => Mail()));
        Assert.True(CampPanels.Press(Mail().bgBtn));
        game.Step(30);
        Assert.True(CampPanels.Press(mails.showClaimBtn));
        Assert.True(game.Until(() => SdkManager.Player.Exist(held)));
        game.Step(60);
        Assert.True(CampPanels.Press(mails.transform.Find("backBtn").GetComponent<Button>()));
        game.Step(30);
    }

    /// <summary>The infinity run given up through the pause panel and its confirm dialog, back to the camp.</summary>
    internal static void GiveUpInfinity(Game game)
    {
        Assert.True(game.Press("UIPauseBtn") && game.Press("giveupBtn"));
        game.Step(10);
        Assert.Equal("Leave the battle", Object.FindObjectOfType<DialogView>().topTitleTxt.text); // the give-up dialog reads its terms
        Assert.True(game.Press("ConfirmBtn")); // the infinity run's "give up" dialog
        Assert.True(game.Until(Scenes.CampReady, 1500));
    }

    static string State() => $"wave {WaveManager.Instance.WaveCount} hearts {HomeBaseController.Instance.Heart} time {Time.timeScale} over {GameManager.Instance.SceneManager_TD.bGameOver} enemies {FindEnemies().Length} buttons {string.Join(",", Object.FindObjectsOfType<Button>().Where(b => b.gameObject.activeInHierarchy).Select(b => b.name))}";

    static Enemy[] FindEnemies() => Object.FindObjectsOfType<Enemy>();

    /// <summary>The land beside the home land the level starts with, to build on.</summary>
    static FLandInfo BuildLand() => LandManager.Instance.posLandDict.Values.First(l => l.id != 0 && l.spawnWave == 0);

    // The artillery's own behaviour (its Artillery class) hooks its special attack: with full energy the stone it
    // fires sends a rock push of the artillery's along its way.
    [Fact]
    public void TheArtillerysBehaviourSendsARockPushWithItsSpecialStone()
    {
        _game.ToBattle();
        PressNextWave();
        Assert.True(_game.Until(() => !PickCurse() && WaveManager.Instance.WaveCount == 1), "wave 1 began");
        var spawnLand = LandManager.Instance.posLandDict.Values.Single(l => l.spawnWave == 1); // by the crabs' way out
        var artillery = new[] { new Vector3(-2, 2), new Vector3(2, -2), new Vector3(-2, -2), new Vector3(2, 2) } // a corner free of the way
            .Select(corner => DragCard(EPropId.bd_artillery_i, spawnLand.CenterPos + corner)).First(built => built);
        Assert.True(_game.Until(() => !PickCurse() && artillery.GetComponentsInChildren<AttackProp>().Any(p => p.name.StartsWith("rockPush")), 60 * 30), State());
        _game.ToCamp();
    }

    // The barracks card built (by the first wave's crabs' way out) keeps its two warriors, who walk to
    // their rally points beside it and fight the crabs; one that falls to a crab's bite is revived at the barracks once
    // its time has passed; a tap on the barracks opens its window with its warrior.
    [Fact]
    public void TheBarracksSpawnsItsWarriorsWhoRallyAndRevivesOneThatFalls() => new CardsTests(_game).OverBattles(BarracksBattle); // in a fresh battle again when no warrior fell: in
    // some battles the warriors are still on their way to their rally points by the barracks, looking for no crab, as the first wave's crabs pass

    void BarracksBattle()
    {
        _game.ToBattle();
        _game.NoNewErrors();
        DebugCommands.HomeHeartValue(99); // the crabs of the later waves' ways, which may pass no warrior, leak without ending the level first
        PressNextWave();
        Assert.True(_game.Until(() => !PickCurse() && WaveManager.Instance.WaveCount == 1 && FindEnemies().Length > 0), "wave 1 began"); // the way from where its first crab came out
        var way = WayHome(FindEnemies()[0].transform.position).Select(p => new Vector3(Mathf.Floor(p.x) + 0.5f, Mathf.Floor(p.y) + 0.5f)).Distinct().ToList();
        var lm = LandManager.Instance;
        var barracks = way.Skip(1).SelectMany(w => new[] { Vector3.up, Vector3.down, Vector3.left, Vector3.right }.SelectMany(d => new[] { w + d, w + 2 * d }) // beside the crabs' way out (ahead of them, not behind their spawner),
                .Where(c => lm.GetLandByPos(c) is { id: not 0 } land && land == lm.GetLandByPos(w)).Select(c => (w, c)))                    // on its land (not the home land)
            .Where(p => !way.Contains(p.c) && lm.GetCellTag(p.c) == (int)ELayer.Land                                                         // away from the installations
                && Object.FindObjectsOfType<Interactable>().All(i => Vector2.Distance(i.transform.position, p.c) > 1.6f))
            // where a warrior rallies on the way past the spawner (its rally points: the cells above and right of it), then nearest
            .OrderBy(p => !way.Skip(1).Any(w => w == p.c + Vector3.up || w == p.c + Vector3.right)).ThenBy(p => Vector2.Distance(p.w, p.c)).Select(p => DragCard(BattleLevel.Barracks, p.c)).First(built => built).GetComponent<CraftBarrack>();
        Assert.Equal(2, barracks.containServants.Count);
        Assert.True(_game.Until(() => !PickCurse() && barracks.containServants.Select(s => s.GetComponent<AIController>()) // (a crab met on the way fought first)
            .Any(ai => Vector2.Distance(ai.transform.position, ai.GetRallyPoint()) < 0.6f), 60 * 30), "a warrior rallied");
        Servant warrior = null;
        foreach (var w in barracks.containServants)
        {
            w.GetComponent<HPComponent>().HP = 1; // worn down (the first wave's crabs, alone on this way, may all fall to them otherwise)
            w.GetComponent<HPComponent>().OnDie += hit => warrior ??= hit.sender && hit.sender.GetComponent<Enemy>() ? w : null;
        }
        Assert.True(_game.Until(() => !PickCurse() && (FindEnemies().Length > 0 || !PressNextWave()) && warrior && !warrior.gameObject.activeSelf, 60 * 60), // the next wave called once the field is clear
            "a warrior fell to a crab: " + State() + " leaks " + HomeBaseController.Instance.LeakEnemy.Count);
        Assert.True(_game.Until(() => !PickCurse() && warrior.gameObject.activeSelf, 60 * 8), "and was revived: " + State());
        var hp = warrior.GetComponent<HPComponent>();
        Assert.Equal(hp.MaxHP, hp.HP);
        var window = UIManager.Instance.UIInteractiveWindowPanel;
        var spots = new[] { 0, 0.5f, 0.9f }.Select(y => barracks.transform.position + new Vector3(0, y)) // its parts, farthest from a war banner risen beside it since first
            .OrderByDescending(p => Object.FindObjectsOfType<Interactable>().Where(i => i != barracks).Select(i => Vector2.Distance(i.transform.position, p)).DefaultIfEmpty(9).Min()).ToList();
        var taps = 0;
        bool ShowsWarrior() => window.bActive && window.transform.GetChild(2).GetChild(0).GetComponentInChildren<InteractiveBtn>()?.id == BattleLevel.Warrior;
        Assert.True(_game.Until(() => // a tap opens its window showing its warrior (tapped again once a curse offered meanwhile is taken; another's window closed, on its next part)
        {
            if (PickCurse()) return false;
            if (window.bActive) { PlayerController.Instance.Interact(); _game.Step(30); }
            var spot = spots[taps++ % spots.Count];
            Touch(EasyTouch.EvtType.On_TouchStart, spot);
            _game.Step(3);
            Touch(EasyTouch.EvtType.On_TouchUp, spot);
            return _game.Until(ShowsWarrior, 30);
        }, 30), "its window shows its warrior: " + window.transform.GetChild(1).GetChild(0).GetComponent<Text>().text + " " + State());
        _game.NoNewErrors();
        _game.ToCamp();
    }

    /// <summary>Drags the card id of the hand from the card bar to the world point, as a finger would (paid: the
    /// coins the release cost).</summary>
    Building DragCard(EPropId id, Vector3 world) => DragCard(id, world, out _);
    Building DragCard(EPropId id, Vector3 world, out int paid)
    {
        var bm = BuildManager.Instance;
        var placed = bm.PlacedBuildingsList.Count;
        var card = Object.FindObjectsOfType<BuildBtn>().First(b => b.gameObject.activeInHierarchy && b.interactable && b.id == id);
        var cost = 0;
        UnityEngine.Events.UnityAction<int> pay = amount => cost += amount;
        Drag(_game, card, world, () => PlayerController.Instance.OnCostCoin += pay);
        _game.Step(10);
        PlayerController.Instance.OnCostCoin -= pay;
        paid = cost;
        return bm.PlacedBuildingsList.Count > placed ? bm.PlacedBuildingsList.Last() : null;
    }

    /// <summary>A finger takes the card out of the bar, moves it to the world point and lets go (beforeRelease runs just before).</summary>
    /// <summary>The way a crab walks from the point to the home base (the level's path search).</summary>
    internal static System.Collections.Generic.List<Vector3> WayHome(Vector3 from)
    {
        var path = Pathfinding.ABPath.Construct(from, HomeBaseController.Instance.transform.position);
        AstarPath.StartPath(path);
        path.BlockUntilCalculated();
        return path.vectorPath;
    }

    internal static void Drag(Game game, BuildBtn card, Vector3 world, System.Action beforeRelease = null)
    {
        var drag = new PointerEventData(EventSystem.current) { position = new Vector2(0, 100000) }; // out of the bar
        card.OnBeginDrag(drag);
        card.OnDrag(drag);
        Touch(EasyTouch.EvtType.On_TouchStart, card.transform.position, card.gameObject);
        for (var f = 0; f <= 20; f++)
        {
            Touch(EasyTouch.EvtType.On_TouchDown, Vector3.Lerp(Vector3.zero, world, f / 20f));
            game.Step();
        }
        game.Step(20);
        beforeRelease?.Invoke();
        Touch(EasyTouch.EvtType.On_TouchUp, world);
        card.OnEndDrag(drag);
    }

    static void Touch(EasyTouch.EvtType evt, Vector3 world, GameObject ui = null) =>
        EasyTouch.Raise(evt, new Gesture { fingerIndex = 0, position = Camera.main.WorldToScreenPoint(world), pickedUIElement = ui });

    static bool PressNextWave()
    {
        var btn = Object.FindObjectsOfType<NextWaveBtn>().FirstOrDefault(b => b.gameObject.activeInHierarchy);
        if (btn == null) return false;
        var data = new PointerEventData(EventSystem.current);
        ExecuteEvents.Execute(btn.gameObject, data, ExecuteEvents.pointerDownHandler);
        ExecuteEvents.Execute(btn.gameObject, data, ExecuteEvents.pointerUpHandler);
        return true;
    }

    /// <summary>Takes the first curse when the level offers one before a wave; true when one was offered.</summary>
    static bool PickCurse()
    {
        var panel = Object.FindObjectOfType<UICurseSelectPanel>();
        if (!panel || !panel.gameObject.activeInHierarchy || !panel.bActive) return false; // shown, not closing
        panel.selectionContainer.GetChild(0).GetChild(2).GetComponent<Button>().onClick.Invoke();
        return true;
    }
}
