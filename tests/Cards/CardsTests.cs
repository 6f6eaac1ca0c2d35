using System.Collections.Generic;
using System.Linq;
using HedgehogTeam.EasyTouch;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// The battle's other cards as a player gets them in the host's first battle: the card giver on the first wave's land
// (it rises with the first wave; a tap opens its window, a card's row puts the card in the hand), the card dragged
// onto the land and built; with the waves' crabs each tower's class acts, each barracks keeps its servants.
[Collection("Game")]
public class CardsTests
{
    readonly Game _game;
    public CardsTests(Game game) => _game = game;

    // Each tower's class hooked to its attack: the energy towers' special attacks (the machine gun's bullets get
    // their splash from its class), the other towers' shots (the colossus's narrowed by its class) (the electric tower's field kept at its elecPoint besides);
    // the rocket tower, built, gives the player the rocket bomb skill and is ready to fire it;
    // the tesla towers, the second built in reach of the first, linked by their TeslaTowers with a beam (over two battles: a battle's coins pay for about half).
    // The mine tower lays mines around it, the mail box's blades bounce, the united statue's big stone counts its friends, a bishop's
    // decoy is its Bishop's; a building torn down swaps the robots for the next level, and their spent energy fills the trap tower's (its big trap when full).
    // The soul tower's beams get its reflection, the fort takes in an archer of a barracks built beside it (gaining its HP), the bouncy tower's drones get its buffs, a tap turns the sentry tower to a trap.
    [Fact]
    public void EachTowerOfTheCardGiverIsBuiltAndItsClassActs()
    {
        var classes = new[] { typeof(FlameTower), typeof(MachineGunTower), typeof(StoneArtillery), typeof(CrossbowTower), typeof(Cannon), typeof(WindTower), typeof(FlakCannon), typeof(ElectricTower),
            typeof(ColossusTower), typeof(HolyFlame), typeof(RocketTower), typeof(NecroTower),
            typeof(MineTower), typeof(MailBox), typeof(UnitedStatue), typeof(Bishop), typeof(SRobot), typeof(TrapTower),
            typeof(SoulTower), typeof(Fort), typeof(BouncyTower), typeof(SentryTower),
            typeof(FireTower), typeof(DanceTower), typeof(PhoenixTower), typeof(GolemTower) };

        static bool Fires(EPropId card) => card is not (EPropId.bd_rocketTower_i or EPropId.bd_mineTower_i or EPropId.pi_assemblyBishop_i or EPropId.pi_assemblySRobot_iii or EPropId.bd_trapTower_i or EPropId.bd_stoneGolemTower_i);
        foreach (var part in BattleCards.Towers.Zip(classes).Chunk(6).Take(3).Concat(BattleCards.Towers.Zip(classes).Skip(18).Chunk(5))) // a battle's coins pay for six of them and the teslas, or five of the later (with the fort's archers, the circles' other towers); a circle has a battle's crabs with one other circle at most
        OverBattles(() =>
        {
            var errors = ToCardGiver();
            BattleHudTest.Tap(_game.Find("SpeedUpBtn")); // at the battle's faster speed
            // with magic circles, played as a player who lets the towers work: the waves after the circles' drawing, called one by one, give them their shots
            // (the other parts call each wave at once, so its land comes before the robots: a road block it removes later would raise them a level)
            Pace = part.Any(p => BattleCards.Circles.Contains(p.First)) ? Calm : Play;
            var fired = new HashSet<EPropId>();
            var built = new List<Building>();
            List<Servant> archers = null;
            var circles = new Dictionary<EPropId, List<MagicCircleDot>>();
            foreach (var (card, _) in part)
            {
                if (card == EPropId.bd_trapTower_i) Beside(built.First(b => b.id == EPropId.pi_assemblySRobot_iii)); // the robots' swaps spend the energy it takes in
                var tower = Build(card);
                built.Add(tower);
                if (card == EPropId.bd_fort_i) // an archers' barracks beside it
                {
                    Beside(tower);
                    archers = Build(EPropId.pi_assemblyArcher_i).GetComponent<CraftBarrack>().containServants;
                }
                if (card == EPropId.bd_bouncyTower_i) // its drones, given its buffs (the card giver's reach offset)
                    tower.GetComponent<Master>().OnSpawnSSV += d => { if (d.GetComponent<BuffComponent>().InBuff.Any(b => b.id == EBuffId.basebf_atkRangeOffset)) fired.Add(card); };
                if (BattleCards.Circles.Contains(card)) circles[card] = Circle(tower);
                var ai = tower.GetComponent<AIController>();
                if (!ai || card is EPropId.bd_rocketTower_i or EPropId.bd_mineTower_i or EPropId.bd_bouncyTower_i or EPropId.bd_stoneGolemTower_i) continue; // the rocket and the golem tower act by their skills; the bouncy tower by its drones
                var energy = tower.GetComponent<EnergyComponent>() && !tower.GetComponent<MagicCircleDot>(); // a magic circle's energy fills by its shots
                ((AIActionSpineAttack)(energy ? ai.GetAtkAction(true) : ai.GetActionOfType<AIActionSpineAttack>())).OnSpawnAtkProp += p =>
                {
                    if (card switch { EPropId.bd_machineGunTower_i => p.AtkPropModBuffList.Any(b => b.id == EBuffId.atkprpbf_attenuOffset),
                            EPropId.bd_colossusTower_RT_i => p.AtkPropModBuffList.Any(b => b.id == EBuffId.atkprpbf_laserWidthOffset),
                            EPropId.bd_mailBox_i => p.AtkPropModBuffList.Any(b => b.id == EBuffId.basebf_modAtkPropBounceNumOffset),
                            EPropId.bd_unitedStatue_i => tower.GetComponent<UnitedStatue>().friendInRangeUnitCount > 1,
                            EPropId.bd_soulTower12_i => p.AtkPropModBuffList.Any(b => b.id == EBuffId.atkprpbf_laserReflectCountOffset), _ => true })
                        fired.Add(card);
                };
            }
            if (part[0].First == BattleCards.Towers[0])
            {
                var teslas = new List<TeslaTower> { Build(EPropId.bd_teslaTower_i).GetComponent<TeslaTower>() };
                Beside(teslas[0].GetComponent<Building>()); // the nearest free cell
                teslas.Add(Build(EPropId.bd_teslaTower_i).GetComponent<TeslaTower>());
                _game.Step(5);
                Assert.True(teslas[0].cnntTeslaDict.TryGetValue(teslas[1], out var link) && teslas[1].cnntTeslaDict.ContainsKey(teslas[0]));
                Assert.Equal(3, link.childCount); // its ends and its beam, kept in the link
            }
            Assert.True(_game.Until(() => Pace() && part.All(p => !Fires(p.First) || fired.Contains(p.First)), 60 * 120), "fired: " + string.Join(",", fired));
            Assert.All(built.Zip(part), t => Assert.True(t.First.GetComponent(t.Second.Second) || t.First.GetComponent<CraftBarrack>().containServants.Any(s => s.GetComponent(t.Second.Second))));
            if (built.SingleOrDefault(b => b.GetComponent<ElectricTower>()) is { } electric)
                Assert.True(electric.transform.Find("elecPoint").childCount > 0, "the electric tower's spark at its elecPoint");
            if (built.SingleOrDefault(b => b.GetComponent<RocketTower>()) is { } rocket)
            {
                Assert.Contains(SkillManager.Instance.SkillDict[ESkillId.its_rocketBomb], SkillManager.Instance.SkillList);
                Assert.True(_game.Until(() => Pace() && SkillManager.Instance.ReadyRocketTowerList.Contains(rocket.GetComponent<RocketTower>()), 60 * 30),
                    $"the rocket tower ready ({rocket.GetComponent<RocketTower>().lastUseTime} s, fired {SkillManager.Instance.FiredRocketTowerList.Count})");
            }
            if (built.SingleOrDefault(b => b.GetComponent<MineTower>()) is { } mines)
                Assert.True(_game.Until(() => Pace() && mines.GetComponent<MineTower>().sservants.Count > 0, 60 * 10), "the mine tower's mines on the free cells of its reach");
            if (built.SingleOrDefault(b => b.id == EPropId.pi_assemblyBishop_i) is { } bishops)
            {
                var barrack = bishops.GetComponent<CraftBarrack>();
                Assert.True(_game.Until(() => Pace() && barrack.containServants.Any(s => s.id == EPropId.ssv_bishopDecoy_i), 60 * 120), "a bishop's decoy");
                Assert.Contains(barrack.containServants.First(s => s.id == EPropId.ssv_bishopDecoy_i).GetComponent<HPComponent>().OnDie.GetInvocationList(), d => d.Target is Bishop);
            }
            if (built.SingleOrDefault(b => b.id == EPropId.pi_assemblySRobot_iii) is { } robots)
            {
                Assert.True(_game.Until(() => Pace() && robots.GetComponent<CraftBarrack>().containServants.All(s => s.GetComponent<HPComponent>().IsAlive()), 60 * 30), "the robots up"); // a fallen one gets nothing
                Remove(built.First(b => !b.GetComponent<CraftBarrack>() && !b.GetComponent<TrapTower>()));
                Assert.True(_game.Until(() => Pace() && robots.GetComponent<CraftBarrack>().containServants.Count(s => s.id == EPropId.sv_sRobot_ii) == 2, 60), "the robots swapped");
                if (built.Any(b => b.id == EPropId.bd_trapTower_i)) // their swaps' energy fill the trap tower's
                    Assert.True(_game.Until(() => Pace() && fired.Contains(EPropId.bd_trapTower_i) || built.First(b => b.id == EPropId.bd_trapTower_i).GetComponent<EnergyComponent>().Energy > 0, 60 * 10), "the trap tower's energy");
            }
            if (built.SingleOrDefault(b => b.GetComponent<Fort>()) is { } fort)
                Assert.True(_game.Until(() => Pace() && archers.Any(a => !a.gameObject.activeSelf) && fort.GetComponent<BuffComponent>().InBuff.Any(b => b.id == EBuffId.basebf_maxHpOffset), 60 * 30), "an archer in the fort");
            if (built.SingleOrDefault(b => b.GetComponent<SentryTower>()) is { } sentry) // a tap turns it into a trap (its SentryTower)
            {
                var body = sentry.transform.position + Vector3.up * 0.5f; // on its cell, above its foot
                Touch(EasyTouch.EvtType.On_TouchStart, body);
                _game.Step(2);
                Touch(EasyTouch.EvtType.On_TouchUp, body);
                Assert.True(_game.Until(() => Pace() && sentry.gameObject.layer == 22, 60 * 5), "the sentry tower turned to a trap");
            }
            Assert.All(circles.Values, c => Assert.True(c.All(d => d.activatingDot.Count == 3 && d.magicCircle), "the magic circle of " + c[0].name));
            if (built.SingleOrDefault(b => b.GetComponent<GolemTower>()) is { } golem) // ready (no wave called: its five seconds while the battle is on), its summon cast in the phoenix towers' circle fills their energy
            {
                Assert.Contains(SkillManager.Instance.SkillDict[ESkillId.ps_summonGolem], SkillManager.Instance.SkillList);
                Assert.True(_game.Until(() => !PickCurse() && SkillManager.Instance.ReadyGolemTowerList.Contains(golem.GetComponent<GolemTower>()), 60 * 30), "the golem tower ready");
                Cast(ESkillId.ps_summonGolem, circles[EPropId.bd_phoenixTower_i][0].magicCircle.position);
            }
            // each circle's energy, filled by ten a shot of its towers once drawn (the waves after its drawing called one by one: their crabs give it its shots) or by
            // a skill cast in it, full, the lead's next row takes its special: the fire towers burn tiles, the dance towers strike the circle, the phoenix towers call a phoenix
            var struck = !circles.ContainsKey(EPropId.bd_danceTower_i);
            foreach (var d in circles.GetValueOrDefault(EPropId.bd_danceTower_i, new()))
                ((AIActionBaseAttack)d.GetComponent<AIController>().GetActionById(0)).OnSpawnAtkProp += p => struck |= p.transform.position == d.magicCircle.position;
            bool burnt = !circles.ContainsKey(EPropId.bd_fireTower_i), phoenix = !circles.ContainsKey(EPropId.bd_phoenixTower_i);
            Assert.True(_game.Until(() => Calm() & (burnt |= Object.FindObjectsOfType<AttackProp>().Any(p => p.name.StartsWith("burnTile")))
                & (phoenix |= Object.FindObjectsOfType<Servant>().Any(s => s.id == EPropId.sv_phoenix_i)) && struck, 60 * 60), $"burnt {burnt}, struck {struck}, phoenix {phoenix}, game over {GameManager.Instance.SceneManager_TD.bGameOver}, hearts {HomeBaseController.Instance.Heart}");
            Assert.True(_game.Errors.Count == errors, string.Join("\n", _game.Errors.Skip(errors)));
        });
        _game.ToCamp();
    }

    // Each barracks keeps its two servants, with their classes (or its own: sentries, commanders, archimages); the ninjas' gives its card attack for good, the
    // hawks' (no other barracks near) gives itself attack; with the waves' crabs the snipers fear, the airforces bomb, the blast wizards blast, the
    // slingshooters sling, the pigeon stars summon their fans and the rain swallows call their rain.
    [Fact]
    public void EachBarracksOfTheCardGiverKeepsItsServants()
    {
        var classes = new[] { typeof(ServantArcher), typeof(ServantHammer), typeof(Ninja), typeof(Hawk), typeof(Crossbower), typeof(ArmorMaster),
            typeof(ServantKiller), typeof(ServantAssasin), typeof(Warlock), typeof(Thief), typeof(Fencer), typeof(FuriousWarrior), typeof(Gladiator),
            typeof(SwordsMan), typeof(Believer), typeof(RedSparrow), typeof(Darter), typeof(Postman), typeof(AssemblySentry), typeof(Commander), typeof(AssemblyArchimage),
            typeof(ServantSniper), typeof(ServantAirforce), typeof(BlastWizard), typeof(ServantSlingshooter), typeof(PigeonStar), typeof(TrapMaster), typeof(RainSwallow) };
                var specials = new Dictionary<System.Type, int> { [typeof(ServantSniper)] = 3, [typeof(ServantAirforce)] = 4, [typeof(BlastWizard)] = 2 }; // (the slingshooter's heavy stone is a chance that falls with the distance: not waited for)
        foreach (var half in BattleCards.Barracks.Zip(classes).Chunk(10)) // a battle's coins pay for about a third of them
        OverBattles(() =>
        {
            var errors = ToCardGiver();
            Pace = Calm; // as a player who lets the barracks work: each next wave called once the crabs before it are gone
            var home = HomeBaseController.Instance.transform.position; // the barracks on the land's cells nearest the home base, which every wave's crabs make for
            _spots = new Queue<Vector3>(_spots.OrderBy(s => LandManager.Instance.GetLandByPos(s).id == 0).ThenBy(s => Vector3.Distance(s, home)));
            var built = new Dictionary<EPropId, Building>();
            foreach (var ((barracks, _), _) in half)
            {
                if (barracks == EPropId.pi_assemblyRainSwallow_i) Beside(built[EPropId.pi_assemblyAirforce_i]); // its rain wants an ally short of energy: the airforce's bombs spend it
                built[barracks] = Build(barracks);
            }
            _game.Step(5);
            var acted = new HashSet<System.Type>();
            foreach (var ((barracks, _), type) in half)
            {
                var servants = built[barracks].GetComponent<CraftBarrack>().containServants;
                Assert.Equal(2, servants.Count);
                Assert.True(built[barracks].GetComponent(type) || servants.All(a => a.GetComponent(type)), $"{barracks}: its {type}");
                foreach (var ai in servants.Select(s => s.GetComponent<AIController>()))
                {
                    if (specials.TryGetValue(type, out var id)) ai.OnSetNewAction += a => { if (a.actionId == id) acted.Add(type); };
                    if (ai.GetComponent<PigeonStar>()) ai.GetComponent<Master>().OnSpawnSSV += _ => acted.Add(type); // its pigeon fans summoned
                }
            }
            var expected = half.Select(h => h.Second).Where(t => specials.ContainsKey(t) || t == typeof(RainSwallow) || t == typeof(PigeonStar)).ToList();
            Assert.True(_game.Until(() => Calm() && expected.All(t => acted.Contains(t) || t == typeof(RainSwallow) && Object.FindObjectsOfType<AttackProp>().Any(p => p.name.StartsWith("rain")) && acted.Add(t)), 60 * 120), $"acted: {string.Join(",", acted)}, wave {WaveManager.Instance.WaveCount}, game over {GameManager.Instance.SceneManager_TD.bGameOver}");
            if (built.TryGetValue(EPropId.pi_assemblyHawk_i, out var hawks))
            {
                Assert.True(BuildManager.Instance.GetCardTypeInfo(EPropId.pi_assemblyNinja_i, out var ninjas));
                Assert.Contains(ninjas.buffInfos, b => b.id == EBuffId.basebf_atkOffsetPermanent && b.ovrdVal == 3);
                Assert.Contains(hawks.GetComponent<BuffComponent>().InBuff, b => b.id == EBuffId.basebf_atkPctgOffset && b.val == 0.2f);
            }
            Assert.True(_game.Errors.Count == errors, string.Join("\n", _game.Errors.Skip(errors)));
        });
        _game.ToCamp();
    }

    // Rotate: the crossbow tower's card (2×1, facing right) tapped in the hand turns a quarter clockwise, to the
    // prop table's next of its ring (1×2, facing down); dragged onto the land, the turned tower stands there.
    [Fact]
    public void TheCrossbowsCardTurnsAtATapAndItsTurnedTowerStands()
    {
        var errors = ToCardGiver();
        Take(_giver, BattleCards.Crossbow);
        var card = CardButton(BattleCards.Crossbow);
        var data = new PointerEventData(EventSystem.current);
        ExecuteEvents.Execute(card.gameObject, data, ExecuteEvents.pointerDownHandler);
        ExecuteEvents.Execute(card.gameObject, data, ExecuteEvents.pointerUpHandler);
        Assert.Equal(EPropId.bd_crossbowTower12_DN_i, card.id);
        var tower = Place(card.id);
        Assert.Equal((ESpace.oneTwo, EDir.DN), (tower.space, tower.dir));
        Assert.NotNull(tower.GetComponent<CrossbowTower>());
        Assert.True(_game.Errors.Count == errors, string.Join("\n", _game.Errors.Skip(errors)));
        _game.ToCamp();
    }

    internal CardGiving _giver;
    FLandInfo _land;
    internal Queue<Vector3> _spots;

    /// <summary>A fresh battle, its first wave called: the card giver its land brings; answers the errors logged so far.</summary>
    internal int ToCardGiver()
    {
        _game.ToBattle();
        var errors = _game.Errors.Count;
        PressNextWave();
        Assert.True(_game.Until(() => !PickCurse() && Object.FindObjectOfType<CardGiving>()), "the card giver came with the first wave's land");
        _giver = Object.FindObjectOfType<CardGiving>();
        _land = LandManager.Instance.posLandDict.Values.First(l => l.id != 0 && l.spawnWave == 0);
        _spots = new Queue<Vector3>(LandManager.Instance.posLandDict.Values.Distinct().Where(l => l.spawnWave == 0).OrderBy(l => l != _land)
            .SelectMany(l => Enumerable.Range(0, 25).Select(i => l.CenterPos + new Vector3(i % 5 - 2, i / 5 - 2)))
            .Where(p => Vector3.Distance(p, _giver.transform.position) > 0.5f)); // the cells of the lands (a road's are refused)
        return errors;
    }

    /// <summary>The card taken from the giver and built.</summary>
    internal Building Build(EPropId card)
    {
        Take(_giver, card);
        Assert.Contains(BuildManager.Instance.InHandCards, c => c.id == card);
        return Place(card);
    }

    /// <summary>A part of a test played in a fresh battle, and again (twice at most) when not all it waits for was seen: a
    /// battle has three waves of crabs, and where they walk and the classes' chances vary from one battle to the next.</summary>
    internal void OverBattles(System.Action part)
    {
        for (var tries = 0; ; tries++)
            try { part(); return; }
            catch (Xunit.Sdk.XunitException) when (tries < 2) { }
    }

    /// <summary>How the test plays on while the coins don't pay for its next card: Play unless a test sets another.</summary>
    internal System.Func<bool> Pace = Play;

    /// <summary>The next cards built on the free cells nearest the building.</summary>
    void Beside(Building building) => _spots = new Queue<Vector3>(_spots.OrderBy(s => Vector3.Distance(s, building.transform.position)));

    /// <summary>Two more of the magicians' tower built beside it, off its row: the three draw their magic circle.</summary>
    internal List<MagicCircleDot> Circle(Building first)
    {
        var p = first.transform.position;
        Beside(first); // the nearest free cells
        var second = Build(first.id).transform.position;
        _spots = new Queue<Vector3>(_spots.OrderBy(s => Mathf.Abs(Vector3.Cross(second - p, s - p).z) < 0.5f).ThenBy(s => Vector3.Distance(s, p)));
        Build(first.id);
        return BuildManager.Instance.PlacedBuildingsList.Where(b => b.id == first.id).Select(b => b.GetComponent<MagicCircleDot>()).ToList();
    }

    /// <summary>The card of the hand built on a free cell of the land, as soon as the coins pay for it.</summary>
    Building Place(EPropId card)
    {
        Building building = null;
        while (!building && _spots.Count > 0)
        {
            Assert.True(_game.Until(() => Pace() && CardButton(card) is { interactable: true }, 60 * 60), $"{card} affordable ({PlayerController.Instance.Coin.Value} coins, wave {WaveManager.Instance.WaveCount})");
            if (card == EPropId.bd_sentryTower21_i && _game.Until(() => Pace() && Object.FindObjectOfType<Enemy>(), 60 * 60)) // its SentryTower's short reach (9×9): the free cells by a crab's way in first, early on it
            {
                var home = HomeBaseController.Instance.transform.position;
                var way = BattleTests.WayHome(Object.FindObjectsOfType<Enemy>().Select(e => e.transform.position).OrderBy(e => -Vector3.Distance(e, home)).First());
                var lm = LandManager.Instance; // (off the way: its cells are a road's)
                _spots = new Queue<Vector3>(_spots.OrderBy(s => lm.GetCellTag(s) != (int)ELayer.Land || lm.GetCellTag(s + Vector3.right) != (int)ELayer.Land)
                    .ThenBy(s => way.FindIndex(w => Vector3.Distance(w, s) < 2) is var i and >= 0 ? i : int.MaxValue));
            }
            building = DragCard(card, _spots.Dequeue());
        }
        Assert.True(building && building.bEstablished, $"{card} built");
        return building;
    }

    /// <summary>Taps the card giver and the row of card in its window.</summary>
    internal void Take(CardGiving giver, EPropId card)
    {
        var window = UIManager.Instance.UIInteractiveWindowPanel;
        Assert.True(_game.Until(() => giver.canInteract, 300));
        Touch(EasyTouch.EvtType.On_TouchStart, giver.transform.position);
        _game.Step(2);
        Touch(EasyTouch.EvtType.On_TouchUp, giver.transform.position);
        Assert.True(_game.Until(() => window.bActive, 60), "its window");
        var row = window.transform.GetChild(2).GetChild(giver.availCardList.IndexOf(card));
        row.GetChild(0).GetComponent<Button>().onClick.Invoke();
        Assert.True(_game.Until(() => !window.bActive, 300), string.Join("\n", _game.Errors.TakeLast(3)));
    }

    /// <summary>Tears the building down as a player does: the remove button on, a finger held on it, the button off.</summary>
    void Remove(Building building)
    {
        BattleHudTest.Tap(_game.Find("BuildRemoveBtn"));
        Touch(EasyTouch.EvtType.On_TouchStart, building.transform.position);
        Assert.True(_game.Until(() => !BuildManager.Instance.PlacedBuildingsList.Contains(building), 120), "torn down");
        Touch(EasyTouch.EvtType.On_TouchUp, building.transform.position);
        _game.Step(70);
        BattleHudTest.Tap(_game.Find("BuildRemoveBtn"));
    }

    internal static BuildBtn CardButton(EPropId id) => Object.FindObjectsOfType<BuildBtn>().FirstOrDefault(b => b.gameObject.activeInHierarchy && b.id == id);

    /// <summary>Drags the card id of the hand from the card bar to the world point, as a finger would.</summary>
    internal Building DragCard(EPropId id, Vector3 world)
    {
        var bm = BuildManager.Instance;
        var placed = bm.PlacedBuildingsList.Count(b => b.id == id);
        var card = CardButton(id);
        BattleTests.Drag(_game, card, world);
        _game.Until(() => bm.PlacedBuildingsList.Count(b => b.id == id) > placed, 30);
        return bm.PlacedBuildingsList.LastOrDefault(b => b.id == id && bm.PlacedBuildingsList.Count(p => p.id == id) > placed);
    }

    /// <summary>Drags the skill's button of the skill bar onto the world point, as a finger would.</summary>
    internal void Cast(ESkillId id, Vector3 world)
    {
        var button = UIManager.Instance.UISkillPanel.transform.GetChild(SkillManager.Instance.SkillList.IndexOf(SkillManager.Instance.SkillDict[id])).GetComponentInChildren<SkillBtn>();
        var screen = (Vector2)Camera.main.WorldToScreenPoint(world);
        button.OnDrag(new PointerEventData(EventSystem.current) { position = screen });
        EasyTouch.Raise(EasyTouch.EvtType.On_TouchDown, new Gesture { fingerIndex = 0, position = screen });
        _game.Step(3);
        EasyTouch.Raise(EasyTouch.EvtType.On_TouchUp, new Gesture { fingerIndex = 0, position = screen });
        _game.Step(5);
    }

    static void Touch(EasyTouch.EvtType evt, Vector3 world, GameObject ui = null) =>
        EasyTouch.Raise(evt, new Gesture { fingerIndex = 0, position = Camera.main.WorldToScreenPoint(world), pickedUIElement = ui });

    /// <summary>Presses the next wave's button if one shows.</summary>
    internal static bool PressNextWave()
    {
        var btn = Object.FindObjectsOfType<NextWaveBtn>().FirstOrDefault(b => b.gameObject.activeInHierarchy);
        if (!btn) return false;
        var data = new PointerEventData(EventSystem.current);
        ExecuteEvents.Execute(btn.gameObject, data, ExecuteEvents.pointerDownHandler);
        ExecuteEvents.Execute(btn.gameObject, data, ExecuteEvents.pointerUpHandler);
        return true;
    }

    /// <summary>Plays on: a curse taken when offered, the next wave called as soon as its button shows; false while either shows.</summary>
    internal static bool Play() => !PickCurse() && !PressNextWave();

    /// <summary>Plays on as Play does, but calls the next wave only once the crabs before it are gone and the towers whose energy fills with time have it full.</summary>
    internal static bool Calm() => !PickCurse() && (Object.FindObjectOfType<Enemy>()
        || BuildManager.Instance.PlacedBuildingsList.Any(b => b.GetComponent<EnergyComponent>() is { EnergyRecoverSpeed: > 0 } e && e.Energy < e.MaxEnergy) || !PressNextWave());

    /// <summary>Takes the first curse when the level offers one before a wave; true when one was offered.</summary>
    internal static bool PickCurse()
    {
        var panel = Object.FindObjectOfType<UICurseSelectPanel>();
        if (!panel || !panel.gameObject.activeInHierarchy || !panel.bActive) return false;
        panel.selectionContainer.GetChild(0).GetChild(2).GetComponent<Button>().onClick.Invoke();
        return true;
    }
}

// The card classes' enchant branches on the program's card prefabs, in the host's battle.
[Collection("Game")]
public class CardRuleTests
{
    readonly Game _game;
    public CardRuleTests(Game game) => _game = game;

    // StoneArtillery: an enchant that slows (its value below 1) turns its special attack's fire stone into the ice
    // stone; one that does not slow keeps the fire stone; the ice enchant gone, the fire stone is back.
    [Fact]
    public void TheStoneArtillerysIceEnchantSwapsItsSpecialStoneWhileItSlows()
    {
        _game.ToBattle();
        var errors = _game.Errors.Count;
        var tower = GameManager.Instance.Spawn(PropManager.GetPropGO(EPropId.bd_stoneArtillery_i), new Vector3(60, 60)).GetComponent<StoneArtillery>();
        var special = (AIActionSpineAttack)tower.GetComponent<AIController>().GetActionById(tower.specialAtkActionId);
        var buffs = tower.GetComponent<BuffComponent>();
        var fire = special.AtkProp;
        var none = buffs.AddBuff(new FBuff { id = EBuffId.cardbf_stoneArtiIceStone, val = 1, duration = 999 });
        Assert.Same(fire, special.AtkProp);
        buffs.RemoveBuff(none);
        var ice = buffs.AddBuff(new FBuff { id = EBuffId.cardbf_stoneArtiIceStone, val = 0.5f, duration = 999 });
        Assert.Same(tower.iceStone.gameObject, special.AtkProp);
        buffs.RemoveBuff(ice);
        Assert.Same(fire, special.AtkProp);
        GameManager.Instance.Despawn(tower.transform, 0);
        Assert.True(_game.Errors.Count == errors, string.Join("\n", _game.Errors.Skip(errors)));
        _game.ToCamp();
    }

    // ElectricTower: a paralysed crab in its field lights its spark; the tower's reach boost over, the crab (no other near)
    // is out of its field: the field lets go of it at the next steps and the spark goes out, not kept till the field is renewed.
    [Fact]
    public void TheElectricTowersSparkGoesOutOnceItsCrabIsOutOfItsField()
    {
        _game.ToBattle();
        var errors = _game.Errors.Count;
        var tower = GameManager.Instance.Spawn(PropManager.GetPropGO(EPropId.bd_electricTower_i), new Vector3(60, 60)).GetComponent<AIController>();
        _game.Step();
        tower.GetComponent<BuffComponent>().AddBuff(new FBuff { id = EBuffId.basebf_atkRangeOffset, val = 2, duration = 2 }); // its field 2 wider each side for two seconds
        var crab = GameManager.Instance.Spawn(PropManager.GetPropGO(BattleLevel.Enemy), tower.GetAtkBound().center + new Vector3(11, 0)).GetComponent<HPComponent>();
        crab.MaxHP = crab.HP = 10000; // lives through the tower's shots
        crab.GetComponent<BuffComponent>().AddBuff(new FBuff { id = EBuffId.dbf_paralysis01, duration = 999 });
        var spark = tower.transform.Find("elecPoint").GetChild(0).gameObject;
        Assert.True(_game.Until(() => spark.activeSelf, 60 * 2), "the spark on the paralysed crab");
        Assert.True(_game.Until(() => tower.AtkRangeOffset == 0, 60 * 3), "the reach boost over");
        _game.Step(2);
        Assert.False(spark.activeSelf, "the spark out once its crab is out of the field");
        GameManager.Instance.Despawn(crab.transform, 0);
        GameManager.Instance.Despawn(tower.transform, 0);
        Assert.True(_game.Errors.Count == errors, string.Join("\n", _game.Errors.Skip(errors)));
        _game.ToCamp();
    }

    // The crab's AI rows: frogged (a frog's body, which has no bite), a warrior's strikes turn it on no one; the spell
    // over, the next strike turns it on that warrior.
    [Fact]
    public void AFroggedCrabTurnsOnNoServantUntilTheSpellEnds()
    {
        _game.ToBattle();
        var errors = _game.Errors.Count;
        var crab = GameManager.Instance.Spawn(PropManager.GetPropGO(BattleLevel.Enemy), new Vector3(60, 60)).GetComponent<AIController>();
        var hp = crab.GetComponent<HPComponent>();
        hp.MaxHP = hp.HP = 10000; // lives through the strikes
        var warrior = GameManager.Instance.Spawn(PropManager.GetPropGO(BattleLevel.Warrior), new Vector3(61, 60)).GetComponent<HPComponent>();
        var struck = 0;
        hp.OnPostGetDamage += i => struck += i.sender == warrior.transform ? 1 : 0;
        crab.GetComponent<BuffComponent>().AddCertainBuff(BuffManager.Instance.GetBuffById(EBuffId.dbf_beFrog));
        bool Frog() => crab.GetComponent<BuffComponent>().InBuff.Any(b => b.id == EBuffId.dbf_beFrog);
        Assert.True(_game.Until(() => !Frog() || crab.aiInfo.target == warrior, 60 * 5) && struck > 0, $"struck {struck}");
        Assert.False(Frog() && crab.aiInfo.target == warrior);
        Assert.True(_game.Until(() => crab.aiInfo.target == warrior, 60 * 5), "turned on the warrior once a crab again");
        Assert.True(_game.Errors.Count == errors, string.Join("\n", _game.Errors.Skip(errors)));
        _game.ToCamp();
    }
}
