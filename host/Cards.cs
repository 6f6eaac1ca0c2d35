using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static BattleLevel;

/// <summary>
/// The battle's other cards: each card class of the build on its prop prefab, with its servants, as the props'
/// prefabs hold them. Scenes.cs calls these hooks while it builds the start's assets, the managers' prefabs and the scenes.
/// A level offers them on its card giver (CardGiving, an installation the first wave's land brings): a tap on it, a
/// card picked in its window, and the card is in the hand.
/// </summary>
public static class BattleCards
{
    /// <summary>The towers the card giver offers: the war masters' other towers, the crossbow tower (facing right; a tap on
    /// its card turns it a quarter clockwise), the cannon, the wind tower, the colossus and the holy flame (each a
    /// turning card too), the flak cannon, the electric tower, the rocket tower and the necromancer's tower; the mine tower,
    /// the mail box, the united statue, the bishops' and the robots' barracks and the trap tower.</summary>
    public static readonly EPropId[] Towers =
    {
        EPropId.bd_flameTower_i, EPropId.bd_machineGunTower_i, EPropId.bd_stoneArtillery_i, EPropId.bd_crossbowTower21_RT_i,
        EPropId.bd_cannon21_RT_i, EPropId.bd_windTower21_RT_i, EPropId.bd_flakCannon_i, EPropId.bd_electricTower_i,
        EPropId.bd_colossusTower_RT_i, EPropId.bd_holyFlameTower21_RT_i, EPropId.bd_rocketTower_i, EPropId.bd_necroTower_i,
        EPropId.bd_mineTower_i, EPropId.bd_mailBox_i, EPropId.bd_unitedStatue_i, EPropId.pi_assemblyBishop_i, EPropId.pi_assemblySRobot_iii, EPropId.bd_trapTower_i,
        EPropId.bd_soulTower12_i, EPropId.bd_fort_i, EPropId.bd_bouncyTower_i, EPropId.bd_sentryTower21_i, // the soul tower, the fort, the bouncy tower, the sentry tower
        EPropId.bd_fireTower_i, EPropId.bd_danceTower_i, EPropId.bd_phoenixTower_i, EPropId.bd_stoneGolemTower_i, // the magicians' fire, dance and phoenix towers, the stone golem tower
    };
    /// <summary>The magicians' towers of the giver: three of a card in each other's reach draw a magic circle (their MagicCircleDots).</summary>
    public static readonly EPropId[] Circles = { EPropId.bd_fireTower_i, EPropId.bd_danceTower_i, EPropId.bd_phoenixTower_i };
    /// <summary>The barracks it offers, each with its servant: the war masters' archers and hammers, the mist shadows'
    /// ninjas and hawks, and the other barracks whose servants have a class of their own.</summary>
    public static readonly (EPropId barracks, EPropId servant)[] Barracks =
    {
        (EPropId.pi_assemblyArcher_i, EPropId.sv_archer_i), (EPropId.pi_assemblyHammer_i, EPropId.sv_hammer_i),
        (EPropId.pi_assemblyNinja_i, EPropId.sv_ninja_i), (EPropId.pi_assemblyHawk_i, EPropId.sv_hawk_i),
        (EPropId.pi_assemblyCrossbower_i, EPropId.sv_crossbower_i), (EPropId.pi_assemblyArmorMaster_i, EPropId.sv_armorMaster_i),
        (EPropId.pi_assemblyKiller_i, EPropId.sv_killer_i), (EPropId.pi_assemblyAssassin_i, EPropId.sv_assassin_i),
        (EPropId.pi_assemblyWarlock_i, EPropId.sv_warlock_i), (EPropId.pi_assemblyThief_i, EPropId.sv_thief_i),
        (EPropId.pi_assemblyFencer_i, EPropId.sv_fencer_i), (EPropId.pi_assemblyFuriousWarrior_i, EPropId.sv_furiousWarrior_i),
        (EPropId.pi_assemblyGladiator_i, EPropId.sv_gladiator_i), (EPropId.pi_assemblySwordsman_i, EPropId.sv_swordsman_i),
        (EPropId.pi_assemblyBeliever_i, EPropId.sv_believer_i), (EPropId.pi_assemblyRedSparrow_i, EPropId.sv_redSparrow_i),
        (EPropId.pi_assemblyDarter_i, EPropId.sv_darter_i), (EPropId.pi_assemblyPostman_i, EPropId.sv_postman_i),
        (EPropId.pi_assemblySentry_i, EPropId.sv_sentry_i), (EPropId.pi_assemblyCommander_i, EPropId.sv_commander_i),
        (EPropId.pi_assemblyArchimage_i, EPropId.sv_archimage_i),
        (EPropId.pi_assemblySniper_i, EPropId.sv_sniper_i), (EPropId.pi_assemblyAirforce_i, EPropId.sv_airforce_i), (EPropId.pi_assemblyBlastWizard_i, EPropId.sv_blastWizard_i), (EPropId.pi_assemblySlingshooter_i, EPropId.sv_slingshooter_i), (EPropId.pi_assemblyPigeonStar_i, EPropId.sv_pigeonStar_i), (EPropId.pi_assemblyTrapMaster_i, EPropId.sv_trapMaster_i), (EPropId.pi_assemblyRainSwallow_i, EPropId.sv_rainSwallow_i),
    };
    /// <summary>The shared cards of the "no team" preset (TeamManager.SetupTeamPreset) and the trick master's trap clip,
    /// which the giver offers too.</summary>
    public static readonly EPropId[] Traps = { EPropId.pi_roadBlock_i, EPropId.pi_roadBlock21_i, EPropId.pi_landmine_i, EPropId.pi_spike21_i,
        EPropId.pi_fan12_RT_i, EPropId.pi_net21_i, EPropId.po_patchLand, EPropId.po_patchLand_ii, EPropId.pi_trapClip_i };
    /// <summary>The magicians' wizard barracks it offers (three of each, for their magic circles), each with its wizard.</summary>
    public static readonly (EPropId barracks, EPropId servant)[] Wizards =
    {
        (EPropId.pi_assemblyFrogWizard_i, EPropId.sv_frogWizard_i), (EPropId.pi_assemblyFreezeWizard_i, EPropId.sv_freezeWizard_i), (EPropId.pi_assemblyTimeWizard_i, EPropId.sv_timeWizard_i),
    };
    /// <summary>The cards the card giver offers: its towers, a pair of tesla towers, two more of each magicians' tower, its barracks, three of each wizard barracks.</summary>
    public static readonly EPropId[] Cards = Towers.Concat(new[] { EPropId.bd_teslaTower_i, EPropId.bd_teslaTower_i }).Concat(Circles).Concat(Circles).Concat(Barracks.Select(b => b.barracks))
        .Concat(Wizards.SelectMany(w => Enumerable.Repeat(w.barracks, 3))).Concat(Traps).ToArray(); // (and the shared traps)
    /// <summary>The crossbow tower as the giver offers it (facing right).</summary>
    public const EPropId Crossbow = EPropId.bd_crossbowTower21_RT_i;
    public const EPropId Giver = EPropId.ist_cardGiving, Archer = EPropId.sv_archer_i, Ninja = EPropId.sv_ninja_i, Hawk = EPropId.sv_hawk_i,
        Hammer = EPropId.sv_hammer_i;
    const string Props = "Assets/Prefabs/Res/Props/";

    /// <summary>Prefabs and ScriptableObjects registered at the start, at the paths the code loads them by.</summary>
    public static void Register()
    {
        BattleLevel.Preset.waveFixInstallationDict[1] = Giver; // the first wave's land carries the card giver on its free blue dot
    }

    /// <summary>What the persistent managers' prefabs hold (template(name) is the prefab of that manager).</summary>
    public static void Managers(Func<string, GameObject> template)
    {
        var props = template("GameManager").GetComponent<PropManager>();
        Prefab(props, "Building", FlameTowerPrefab());
        Prefab(props, "Building", MachineGunPrefab());
        Prefab(props, "Building", StoneArtilleryPrefab());
        Prefab(props, "Building", TeslaPrefab());
        Prefab(props, "Building", ArcherBarracksPrefab());
        Prefab(props, "Servant", ArcherPrefab());
        Prefab(props, "Building", HammerBarracksPrefab());
        Prefab(props, "Servant", HammerPrefab());
        Prefab(props, "Building", NinjaBarracksPrefab());
        Prefab(props, "Servant", NinjaPrefab());
        Prefab(props, "Building", HawkBarracksPrefab());
        Prefab(props, "Servant", HawkPrefab());
        foreach (var (stem, type) in new[] { ("crossbowTower", typeof(CrossbowTower)), ("cannon", typeof(Cannon)), ("windTower", typeof(WindTower)),
            ("colossusTower", typeof(ColossusTower)), ("holyFlameTower", typeof(HolyFlame)) })
            foreach (var (id, space, dir) in Facings(stem)) Prefab(props, "Building", Facing(id, space, dir, type));
        Prefab(props, "Building", FlakCannonPrefab());
        Prefab(props, "Building", ElectricTowerPrefab());
        Prefab(props, "Building", RocketTowerPrefab());
        Prefab(props, "Building", NecroTowerPrefab());
        Prefab(props, "Building", TrapTowerPrefab());
        Prefab(props, "Building", MineTowerPrefab());
        Prefab(props, "Servant", TowerMinePrefab());
        Prefab(props, "Building", MailBoxPrefab());
        Prefab(props, "Building", Barrack(EPropId.pi_assemblySRobot_iii, Robots[0]));
        foreach (var robot in Robots) Prefab(props, "Servant", RobotPrefab(robot));
        Prefab(props, "Building", Barrack(EPropId.pi_assemblyBishop_i, EPropId.sv_bishop_i));
        Prefab(props, "Servant", BishopPrefab());
        Prefab(props, "Servant", DecoyPrefab());
        Prefab(props, "Building", UnitedStatuePrefab());
        Prefab(props, "Building", SoulTowerPrefab());
        Prefab(props, "Building", FortPrefab());
        Prefab(props, "Building", BouncyTowerPrefab());
        Prefab(props, "Servant", DronePrefab());
        Prefab(props, "Building", SentryTowerPrefab());
        Prefab(props, "Building", FireTowerPrefab());
        Prefab(props, "Building", DanceTowerPrefab());
        Prefab(props, "Building", PhoenixTowerPrefab());
        Prefab(props, "Servant", ServantPrefab(EPropId.sv_phoenix_i, 3).GetComponent<Prop>()); // the phoenix tower's summon
        Prefab(props, "Building", GolemTowerPrefab());
        Prefab(props, "Servant", ServantPrefab(EPropId.sv_stoneGolem_stone, 3).GetComponent<Prop>()); // the golem its skill summons
        foreach (var (barracks, servant) in Barracks.Skip(4))
        {
            Prefab(props, "Building", OtherBarracks(barracks, servant));
            Prefab(props, "Servant", OtherServant(servant));
        }
        foreach (var prefab in new[] { SniperPrefab(), AirforcePrefab(), BlastWizardPrefab(), SlingshooterPrefab(), PigeonStarPrefab(), TrapMasterPrefab(), RainSwallowPrefab() })
            Prefab(props, "Servant", prefab); // over the plain servants the loop above made for them
        Prefab(props, "Servant", ServantPrefab(EPropId.ssv_commanderSidekick_i, 3).GetComponent<Prop>()); // the commander's sidekick (its card's related prop)
        LightArmy(props);
        foreach (var trap in TrapPrefabs()) Prefab(props, "Building", trap);
        foreach (var (barracks, servant) in Wizards)
        {
            Prefab(props, "Building", WizardBarracks(barracks, servant));
            Prefab(props, "Servant", Wizard(servant));
        }

        // The card giver: a 1×1 installation a tap opens (its window lists its cards, one taken a tap, each once).
        var giver = Engine.Prefab(Giver.ToString());
        giver.layer = (int)ELayer.PlayerInteract;
        giver.AddComponent<BoxCollider2D>().size = Vector2.one;
        var building = giver.AddComponent<Building>();
        (building.id, building.contains) = (Giver, new FPropNum[0]); // no price (the encyclopedia reads it once met)
        Body(giver, "{\"animations\":{\"idle\":{},\"click\":{},\"turnoff\":{}}}");
        var cards = giver.AddComponent<CardGiving>();
        cards.availCardList = Cards.ToList();
        cards.MaxInteractNum = Cards.Length; // each of its cards once
        cards.interactImgs = new List<Sprite> { (Sprite)Engine.Placeholder(typeof(Sprite), Giver.ToString()) };
        props.idPropDict[Giver] = giver.GetComponent<Building>();
        template("CraftManager").GetComponent<CraftManager>().InstallationDatasDict[Giver] = new CardGivingData { id = Giver };

        // The interactive window's row holds the picked card (hidden) that flies to the hand as the giver gives it.
        var row = ((GameObject)Engine.LoadAsset(UIInteractiveWindowPanel.path, typeof(GameObject))).transform.GetChild(2).GetChild(0);
        if (!row.GetComponentInChildren<BuildPrepBtn>(true)) PickedCard(row.gameObject).SetActive(false);
    }

    /// <summary>A card of the hand (BuildPrepBtn): frame by rarity, icon, skeleton, level mark, cost, buff marks, count.</summary>
    static GameObject PickedCard(GameObject parent)
    {
        GameObject Ui(GameObject owner, string name, params Type[] types)
        {
            var go = new GameObject(name, new[] { typeof(RectTransform) }.Concat(types).ToArray());
            go.transform.SetParent(owner.transform, false);
            return go;
        }
        var card = Ui(parent, "card", typeof(UnityEngine.UI.Image));
        var lv = Ui(card, "lvImg");
        Ui(lv, "lv", typeof(UnityEngine.UI.Image));
        var cost = Ui(card, "cost");
        var btn = (BuildPrepBtn)Scenes.Add(card, "BuildPrepBtn", ("btnImg", Ui(card, "btnImg", typeof(UnityEngine.UI.Image)).GetComponent<RectTransform>()),
            ("skeleImgSkeletonGraphic", Ui(card, "skeleImg", typeof(Spine.Unity.SkeletonGraphic)).GetComponent<Spine.Unity.SkeletonGraphic>()),
            ("lvImg", lv.GetComponent<RectTransform>()), ("cost", cost.GetComponent<RectTransform>()),
            ("costTextText", Ui(cost, "Text", typeof(UnityEngine.UI.Text)).GetComponent<UnityEngine.UI.Text>()),
            ("buff", Ui(card, "buff").GetComponent<RectTransform>()), ("remainText", Ui(card, "remain", typeof(UnityEngine.UI.Text)).GetComponent<UnityEngine.UI.Text>()));
        btn.image = card.GetComponent<UnityEngine.UI.Image>();
        btn.btnImage = btn.btnImg.GetComponent<UnityEngine.UI.Image>();
        btn.remainText.gameObject.SetActive(false); // shown for a card held more than once
        for (var i = 0; i < 4; i++) btn.optImgList.Add((Sprite)Engine.Placeholder(typeof(Sprite), "card_rarity" + i));
        return card;
    }

    /// <summary>What the camp scene holds besides the common set (window is its UIWindowCanvas).</summary>
    public static void Camp(GameObject window) { }

    /// <summary>What the battle scene holds besides the common set: the card buffs of the card giver (attack and range
    /// offsets), of the ninjas (attack for good), of the hawks (attack in per cent) and of the sentries (reach); BuffManager's table is the
    /// skills area's: added where missing. BuildManager's tower bases under a 2×1 and a 1×2 building (blank art).</summary>
    public static void Battle(GameObject window)
    {
        GameObject.Find("BuildManager").GetComponent<BuildManager>().TowerBaseSprite =
            new List<Sprite> { (Sprite)Engine.Placeholder(typeof(Sprite), "towerBase21"), (Sprite)Engine.Placeholder(typeof(Sprite), "towerBase12") };
        foreach (var id in new[] { EBuffId.basebf_atkOffset, EBuffId.basebf_atkRangeOffset, EBuffId.basebf_atkOffsetPermanent, EBuffId.basebf_atkPctgOffset,
            EBuffId.cardbf_atkOrSearchRangeOffset, EBuffId.atkprpbf_reflectByBarrier,
            EBuffId.dbf_taunt, EBuffId.basebf_maxHpOffset }) // (the last two: the fort's taunt and the HP its servants in give it)
            BuffManager.Instance.BuffDict.TryAdd(id, new FBuff { id = id, val = 0 });
        foreach (var id in new[] { EBuffId.cardbf_bdIntensify, EBuffId.cardbf_bdOverload }) // the holy flame's beam boosts: attack and reach
            BuffManager.Instance.BuffDict.TryAdd(id, new FMultiBuff { id = id, subBuffs = { new FBuff { id = EBuffId.basebf_atkPctgOffset }, new FBuff { id = EBuffId.basebf_atkRangeOffset } } });
        BuffManager.Instance.BuffDict.TryAdd(EBuffId.dbf_fear, new FBuff { id = EBuffId.dbf_fear, val = 1, duration = 2 }); // the sniper's fear: its crab runs back
        BuffManager.Instance.BuffDict.TryAdd(EBuffId.dbf_push, new FBuff { id = EBuffId.dbf_push, duration = 0.5f }); // the fan's gust carries its crab
        BuffManager.Instance.BuffDict.TryAdd(EBuffId.bf_trapMaster, new FBuff { id = EBuffId.bf_trapMaster, val = 1.5f, duration = 999 }); // the trap master's boost
        foreach (var buff in new[] { new FFrogBuff { id = EBuffId.dbf_beFrog, duration = 3, stackType = FBuff.StackType.keepLonger, skeleton = Data("{\"animations\":{\"idle\":{},\"run\":{},\"die\":{}}}") }, new FBuff { id = EBuffId.dbf_freeze, duration = 1.5f }, new FBuff { id = EBuffId.dbf_rewind, val = 1, duration = 1 } })
            BuffManager.Instance.BuffDict.TryAdd(buff.id, buff); // the wizards' spells: a frog (its body a frog's skeleton, which hops and dies; a second frog keeps the longer one, its end gives the body back once), a freeze, a rewind
        BuffManager.Instance.BuffDict.TryAdd(EBuffId.bf_decReviveTime, new FBuff { id = EBuffId.bf_decReviveTime }); // the time wizards' circle strike: a barracks' revival under way shortened (AssemblyTimeWizard.cs:172)
    }

    static void Prefab(PropManager props, string folder, Prop prefab)
    {
        var path = $"{Props}{folder}/{prefab.id}.prefab";
        props.idPropPathDict[prefab.id] = path;
        Engine.RegisterAsset(path, prefab.gameObject);
    }

    // ---------------------------------------------------------------- towers

    /// <summary>
    /// The flame tower: arrows (action 2) while its energy fills (in two seconds); full, its flame (action 1, its
    /// FlameTower's) burns what is in reach for as long as the energy lasts.
    /// </summary>
    static Prop FlameTowerPrefab()
    {
        var go = EnergyTower(EPropId.bd_flameTower_i, new AIActionSpineEnergyAttack { AtkProp = Shot("flame", 0.5f), costEnergy = 200, bExitClearEnergy = true });
        var flame = go.AddComponent<FlameTower>();
        (flame.atkActionId, flame.normalAtkActionId) = (1, 2);
        return go.GetComponent<Prop>();
    }

    /// <summary>The machine gun: arrows (its normal attack); with full energy it opens fire (its special attack, a
    /// one-second burst) whose bullets its MachineGunTower gives their splash.</summary>
    static Prop MachineGunPrefab()
    {
        var go = EnergyTower(EPropId.bd_machineGunTower_i, new AIActionSpineAttackLoop { AtkProp = Shot("bullet", 0.3f), loopInterval = 1 });
        go.AddComponent<MachineGunTower>();
        return go.GetComponent<Prop>();
    }

    /// <summary>The stone artillery: arrows (action 2); with full energy a fire stone (action 1) whose fall its StoneArtillery
    /// follows (a moving fire or ice stone once its card is enchanted so).</summary>
    static Prop StoneArtilleryPrefab()
    {
        var go = EnergyTower(EPropId.bd_stoneArtillery_i, new AIActionSpineEnergyAttack { AtkProp = Shot("fireStone", 2), costEnergy = 200, bExitClearEnergy = true });
        var stone = go.AddComponent<StoneArtillery>();
        (stone.atkActionId, stone.specialAtkActionId) = (2, 1);
        (stone.iceStone, stone.fireStoneMove, stone.iceStoneMove) = (Stone("iceStone", 2), Stone("fireStoneMove", 1), Stone("iceStoneMove", 1));
        return go.GetComponent<Prop>();
    }

    /// <summary>
    /// The tesla tower: a shock around it (its first action, a shown attack) while a crab is in reach; built within reach
    /// of another, its TeslaTower links the two with a beam (kept in the link) that strikes what crosses it.
    /// </summary>
    static Prop TeslaPrefab()
    {
        var go = Building(EPropId.bd_teslaTower_i, 3);
        var link = Engine.Prefab("teslaLink");
        link.AddComponent<CircleCollider2D>().isTrigger = true;
        link.AddComponent<AttackProp>().AtkPrm = new FAtkParam(0.5f); // the shock around the tower
        foreach (var end in new[] { "end0", "end1" }) new GameObject(end).transform.SetParent(link.transform, false);
        var beam = new GameObject("beam");
        beam.transform.SetParent(link.transform, false);
        beam.AddComponent<BoxCollider2D>().isTrigger = true;
        var strike = beam.AddComponent<AttackProp>();
        (strike.AtkPrm, strike.bAtkPropChild) = (new FAtkParam(1), false);
        var ai = AI(go, Row(new AIRequirement[] { new AIRequireNoTarget { bOpposite = true } }, new AIActionShowAtkProp { AtkProp = link, AtkPrm = new FAtkParam(0), MDmgMod = 0 }),
            Row(new AIRequirement[] { new AIRequireNoTarget() }, new AIActionSearchTarget()));
        ai.HitLayers = (1 << BattleLevel.EnemyLayer) | (1 << 12);
        ai.AtkRange = new Vector3(5, 5, 0);
        ai.BaseAtk = 10;
        new GameObject("firePoint").transform.SetParent(go.transform, false);
        Scenes.Add(go, "TeslaTower", ("connectingHint", Engine.Prefab("teslaHint")));
        return go.GetComponent<Prop>();
    }

    /// <summary>The four facings of a turning tower's card, clockwise (2×1 right, 1×2 down, 2×1 left, 1×2 up; the
    /// colossus's 1×1), one prefab each, the prop table ringing them.</summary>
    static (EPropId id, ESpace space, EDir dir)[] Facings(string stem) => new[] { ("21", EDir.RT), ("12", EDir.DN), ("21", EDir.LF), ("12", EDir.UP) }
        .Select(f => Enum.TryParse<EPropId>($"bd_{stem}{f.Item1}_{f.Item2}_i", out var id) ? (id, f.Item1 == "21" ? ESpace.twoOne : ESpace.oneTwo, f.Item2)
            : ((EPropId)Enum.Parse(typeof(EPropId), $"bd_{stem}_{f.Item2}_i"), ESpace.oneOne, f.Item2)).ToArray();

    /// <summary>
    /// A turning tower facing dir (its class: the crossbow tower's parallel arrows, the cannon's jumping and healing
    /// balls, the wind tower's parallel gusts along its facing, the holy flame's reflected, intensified or overloaded
    /// beams, once its card is enchanted so; the colossus's narrower beam on each shot).
    /// </summary>
    static Prop Facing(EPropId id, ESpace space, EDir dir, Type type)
    {
        var go = PlainTower(id, Shot(type.Name + "Shot", 1));
        var building = go.GetComponent<Building>();
        (building.space, building.dir) = (space, dir);
        Cells(go);
        var behaviour = go.AddComponent(type);
        if (behaviour is Cannon cannon) (cannon.healAtkProp, cannon.healParam) = (Stone("healCannon", 1), new FAtkParam(1));
        if (behaviour is ColossusTower colossus) colossus.atkActionId = 1;
        if (behaviour is HolyFlame holy) holy.reflectLaser = Stone("reflectLaser", 1);
        return building;
    }

    /// <summary>The flak cannon: its FlakCannon doubles the first action of its table (its shot) once its card is enchanted so.</summary>
    static Prop FlakCannonPrefab()
    {
        var go = PlainTower(EPropId.bd_flakCannon_i, Shot("flak", 1));
        go.AddComponent<FlakCannon>();
        return go.GetComponent<Prop>();
    }

    /// <summary>The electric tower: its ElectricTower keeps an electric field at its elecPoint (renewed each 0.8 s) that
    /// strikes the paralysed crabs in reach, its spark shown while one is struck.</summary>
    static Prop ElectricTowerPrefab()
    {
        var go = PlainTower(EPropId.bd_electricTower_i, Arrow());
        new GameObject("elecPoint").transform.SetParent(go.transform, false);
        var field = Shot("elecField", 1);
        field.GetComponent<AttackProp>().MoveForce = 0;
        Scenes.Add(go, "ElectricTower", ("atkProp", field), ("elecVFX", Engine.Prefab("elecVFX")), ("AtkPrm", new FAtkParam(1)),
            ("layerMask", (LayerMask)(1 << BattleLevel.EnemyLayer)));
        return go.GetComponent<Prop>();
    }

    /// <summary>The rocket tower: its rocket (the first action of its table, never taken by itself) is what the rocket bomb
    /// skill fires; built, its RocketTower gives the player that skill and readies the tower each five seconds.</summary>
    static Prop RocketTowerPrefab()
    {
        var go = Building(EPropId.bd_rocketTower_i, 1);
        AI(go, Row(new AIRequirement[] { new AIRequireNoTarget { bOpposite = true } },
            new AIActionSpineAttack { AnimationName = "atk", AtkProp = Shot("rocket", 2), AtkPrm = new FAtkParam(0), MDmgMod = 0 })).HitLayers = 1 << BattleLevel.EnemyLayer;
        go.AddComponent<RocketTower>().interval = 5;
        return go.GetComponent<Prop>();
    }

    /// <summary>
    /// The necromancer's tower: it searches one crab more for each soul it holds (action 0) and shoots them (1); its
    /// NecroTower takes a soul (up to three) from each ally falling near it (its SurroundUnitDieCounter's reach is its
    /// own) and, tapped, sends them at the crabs in reach.
    /// </summary>
    static Prop NecroTowerPrefab()
    {
        var go = Building(EPropId.bd_necroTower_i, 1);
        var ai = AI(go, Row(new AIRequirement[] { new AIRequireNoTarget() }, new AIActionSearchMultiTarget { targetNum = 1 }),
            Row(new AIRequirement[] { new AIRequireNoTarget { bOpposite = true } }, new AIActionSpineAttack { AnimationName = "atk", AtkProp = Shot("necroShot", 1), AtkPrm = new FAtkParam(0), MDmgMod = 0 }));
        ai.HitLayers = (1 << BattleLevel.EnemyLayer) | (1 << 12);
        ai.AtkRange = new Vector3(20, 20, 0);
        ai.BaseAtk = 20;
        var counter = go.AddComponent<SurroundUnitDieCounter>();
        (counter.bUseAtkRange, counter.UnitLayers) = (true, (1 << BattleLevel.BuildingLayer) | (1 << BattleLevel.ServantLayer));
        new GameObject("firePoint").transform.SetParent(go.transform, false);
        var necro = go.AddComponent<NecroTower>();
        (necro.searchActionId, necro.atkActionId, necro.maxSoulCount) = (0, 1, 3);
        (necro.soulObj, necro.soulAtkProp, necro.getSoulVFX) = (Engine.Prefab("soul"), Stone("soulShot", 1), Engine.Prefab("getSoulVFX").AddComponent<ParticleSystem>());
        return go.GetComponent<Prop>();
    }

    /// <summary>A tower (one coin) searching the crabs in reach and shooting them (its one attack, the action its class hooks).</summary>
    static GameObject PlainTower(EPropId id, GameObject shot)
    {
        var go = Building(id, 1);
        var ai = AI(go, Row(new AIRequirement[] { new AIRequireNoTarget() }, new AIActionSearchTarget()),
            Row(new AIRequirement[] { new AIRequireNoTarget { bOpposite = true } }, new AIActionSpineAttack { actionId = 1, AnimationName = "atk", AtkProp = shot, AtkPrm = new FAtkParam(0), MDmgMod = 0 }));
        ai.HitLayers = (1 << BattleLevel.EnemyLayer) | (1 << 12);
        ai.AtkRange = new Vector3(20, 20, 0);
        ai.BaseAtk = 20;
        return go;
    }

    /// <summary>
    /// A tower whose energy fills in two seconds (hidden bar): searching the enemies, its special attack (action 1,
    /// taken with full energy) before its arrows (action 2).
    /// </summary>
    static GameObject EnergyTower(EPropId id, AIActionSpineAttack special)
    {
        var go = Building(id, 3);
        (special.actionId, special.AnimationName, special.AtkPrm, special.MDmgMod, special.bSpecialAtk) = (1, "atk", new FAtkParam(0), 0, true);
        var attack = new AIActionSpineAttack { actionId = 2, AnimationName = "atk", AtkProp = Arrow(), AtkPrm = new FAtkParam(0), MDmgMod = 0 };
        var ai = AI(go, Row(new AIRequirement[] { new AIRequireNoTarget() }, new AIActionSearchTarget()),
            Row(new AIRequirement[] { new AIRequireNoTarget { bOpposite = true }, new AIRequireEnergyMoreThan { percent = 1 } }, special),
            Row(new AIRequirement[] { new AIRequireNoTarget { bOpposite = true } }, attack));
        ai.HitLayers = (1 << BattleLevel.EnemyLayer) | (1 << 12);
        ai.AtkRange = new Vector3(20, 20, 0);
        ai.BaseAtk = 30;
        var energy = go.AddComponent<EnergyComponent>();
        (energy.MaxEnergy, energy.EnergyRecoverSpeed, energy.bHideSlider) = (100, 50, true);
        return go;
    }

    // ---------------------------------------------------------------- barracks

    /// <summary>A barracks card (two coins): a building that keeps two of its servants, each revived five seconds after it falls.</summary>
    static Prop Barrack(EPropId id, EPropId servant)
    {
        var go = Building(id, 2);
        go.layer = 22; // the barracks' layer, where the commanders and soul towers look for them (Commander.cs:77, SoulTower.cs:472)
        go.AddComponent<CraftBarrack>().PropTimeNumDict[servant] = new FTimeNum { time = 5, num = 2 };
        return go.GetComponent<Prop>();
    }

    /// <summary>The archers' barracks.</summary>
    static Prop ArcherBarracksPrefab() => Barrack(EPropId.pi_assemblyArcher_i, Archer);

    /// <summary>The hammers' barracks.</summary>
    static Prop HammerBarracksPrefab() => Barrack(EPropId.pi_assemblyHammer_i, Hammer);

    /// <summary>The ninjas' barracks: each one built gives its card three attack for good (its NinjaBarrack).</summary>
    static Prop NinjaBarracksPrefab()
    {
        var barracks = Barrack(EPropId.pi_assemblyNinja_i, Ninja);
        barracks.gameObject.AddComponent<NinjaBarrack>().atkOffset = 3;
        return barracks;
    }

    /// <summary>The hawks' barracks: with no other barracks in its hawks' reach, its AssemblyHawk gives it a fifth more attack.</summary>
    static Prop HawkBarracksPrefab()
    {
        var barracks = Barrack(EPropId.pi_assemblyHawk_i, Hawk);
        barracks.gameObject.AddComponent<AssemblyHawk>().BuffList.Add(new FBuffOvrdInfo { id = EBuffId.basebf_atkPctgOffset, ovrdVal = 0.2f, ovrdDuration = 999, ovrdPossibility = 1 });
        return barracks;
    }

    /// <summary>
    /// A servant: back to its rally point while no crab is near, else its attack (action 2 of its table, or 3 after a
    /// special attack taken with full energy) on what is in reach.
    /// </summary>
    static GameObject ServantPrefab(EPropId id, float range, AIActionSpineAttack special = null)
    {
        var go = Engine.Prefab(id.ToString());
        go.layer = BattleLevel.ServantLayer;
        go.AddComponent<Rigidbody2D>().drag = 10;
        go.AddComponent<CircleCollider2D>().radius = 0.3f;
        go.AddComponent<Pathfinding.Seeker>();
        var servant = go.AddComponent<Servant>();
        servant.id = id;
        go.AddComponent<HPComponent>().MaxHP = 40;
        go.AddComponent<BuffComponent>();
        go.AddComponent<EnergyComponent>().bHideSlider = true;
        Skeleton(go);
        servant.skeleAnim = go.GetComponentInChildren<Spine.Unity.SkeletonAnimation>(true);
        var strike = new AIActionSpineAttack { AnimationName = "atk", AtkProp = Arrow(), AtkPrm = new FAtkParam(0), MDmgMod = 0 };
        var rows = new List<FActionRequireInfo> { Row(new AIRequirement[] { new AIRequireNoTarget(), new AIRequireFarFromRally { range = 0.5f } }, new AIActionGoRally { refreashPathTime = 1 }),
            Row(new AIRequirement[] { new AIRequireNoTarget() }, new AIActionSearchTarget()),
            Row(new AIRequirement[] { new AIRequireNoTarget { bOpposite = true } }, strike) };
        if (special != null) rows.Insert(2, Row(new AIRequirement[] { new AIRequireNoTarget { bOpposite = true }, new AIRequireEnergyMoreThan { percent = 1 } }, special));
        var ai = AI(go, rows.ToArray());
        ai.HitLayers = (1 << BattleLevel.EnemyLayer) | (1 << 12);
        ai.AtkRange = new Vector3(range, range, 0);
        ai.BaseAtk = 8;
        return go;
    }

    /// <summary>
    /// The other barracks (one coin); the sentries' (its AssemblySentry: a bound shown over a building being placed in
    /// its reach, which then gains reach), the commanders' (its Commander: its rally flag's followers get its buff) and
    /// the archimages' (its AssemblyArchimage: a skill cast gives its wizards energy) carry their class themselves.
    /// </summary>
    static Prop OtherBarracks(EPropId id, EPropId servant)
    {
        var barracks = Barrack(id, servant);
        var go = barracks.gameObject;
        barracks.contains[0].num = 1;
        switch (id)
        {
            case EPropId.pi_assemblySentry_i:
                var bound = new GameObject("checkBound");
                bound.transform.SetParent(go.transform, false);
                bound.transform.SetSiblingIndex(0); // the first child, as its class takes it
                bound.SetActive(false);
                go.AddComponent<AssemblySentry>();
                break;
            case EPropId.pi_assemblyCommander_i: (go.AddComponent<Commander>().modFollowIDRange, go.GetComponent<Commander>().buffVal) = (3, 1); break;
            case EPropId.pi_assemblyArchimage_i: go.AddComponent<AssemblyArchimage>(); break;
        }
        return barracks;
    }

    /// <summary>
    /// A servant of the other barracks with its class, hooked to its strike (action 2) or, for the warlock and the
    /// gladiator, to its strike (3) and its special attack (2, taken with full energy); the invisible attacks, shock
    /// waves and fears of the assassins, killers and thieves come with their cards' enchants. The believer taunts (2)
    /// and strikes (3), the darter's special attack (2) paralyses, the postman's strike (2) slows once enchanted so.
    /// </summary>
    static Prop OtherServant(EPropId id)
    {
        var special = id is EPropId.sv_warlock_i or EPropId.sv_gladiator_i or EPropId.sv_believer_i or EPropId.sv_darter_i
            ? new AIActionSpineEnergyAttack { AnimationName = "atk", AtkProp = Shot(id + "Special", 2), AtkPrm = new FAtkParam(0), MDmgMod = 0, costEnergy = 200, bExitClearEnergy = true, bSpecialAtk = true }
            : null;
        var go = ServantPrefab(id, 3, special);
        var energy = go.GetComponent<EnergyComponent>();
        (energy.MaxEnergy, energy.EnergyRecoverSpeed) = (100, 20);
        switch (id)
        {
            case EPropId.sv_crossbower_i: go.AddComponent<Crossbower>(); break;
            case EPropId.sv_armorMaster_i:
                var armor = go.AddComponent<ArmorMaster>();
                (armor.atkActionId, armor.addArmorToSelfActionId, armor.addArmorToFriendActionId) = (2, -1, -1);
                (armor.enmFxAtkProp, armor.enmFxAtkParam) = (Stone("armorFx", 1), new FAtkParam(1));
                break;
            case EPropId.sv_killer_i:
                var killer = go.AddComponent<ServantKiller>();
                (killer.ivsbAtkActionId, killer.shockWave, killer.fear) = (-1, Stone("killerWave", 1), Stone("killerFear", 0));
                break;
            case EPropId.sv_assassin_i:
                var assassin = go.AddComponent<ServantAssasin>();
                (assassin.atkActionId, assassin.shockWaveAtkProp) = (2, Stone("assassinWave", 1));
                break;
            case EPropId.sv_warlock_i:
                var warlock = go.AddComponent<Warlock>();
                (warlock.atkActionId, warlock.specialAtkActionId) = (3, 2);
                break;
            case EPropId.sv_thief_i:
                var thief = go.AddComponent<Thief>();
                (thief.ivsbAtkActionId, thief.diffusionAtkProp) = (-1, Stone("thiefDiffusion", 1));
                break;
            case EPropId.sv_fencer_i: go.AddComponent<Fencer>().atkActionId = 2; break;
            case EPropId.sv_furiousWarrior_i:
                var furious = go.AddComponent<FuriousWarrior>();
                (furious.atkActionId, furious.manicAtkProp, furious.extraManicAtkProp, furious.manicParam) = (2, Stone("manic", 1), Stone("extraManic", 1), new FAtkParam(1));
                break;
            case EPropId.sv_gladiator_i:
                var gladiator = go.AddComponent<Gladiator>();
                (gladiator.atkActionId, gladiator.specialAtkActionId) = (3, 2);
                break;
            case EPropId.sv_swordsman_i: go.AddComponent<SwordsMan>().atkActionId = 2; break;
            case EPropId.sv_believer_i:
                var believer = go.AddComponent<Believer>();
                (believer.tauntActionId, believer.atkActionId, believer.enemyEnrage, believer.fightBackAtkProp) = (2, 3, Stone("enrage", 0), Stone("fightBack", 1));
                break;
            case EPropId.sv_redSparrow_i: go.AddComponent<RedSparrow>().ivsbAtkActionId = -1; break;
            case EPropId.sv_darter_i:
                var darter = go.AddComponent<Darter>();
                (darter.searchTgtActId, darter.specialAtkActId, darter.normalAtkActId) = (-1, 2, 3);
                break;
            case EPropId.sv_postman_i: (go.AddComponent<Postman>().atkActId, go.GetComponent<Postman>().skillActId) = (2, -1); break;
        }
        return go.GetComponent<Prop>();
    }

    /// <summary>The archer: its strike is an arrow rain (its ServantArcher's: a stun once its card is enchanted so).</summary>
    static Prop ArcherPrefab()
    {
        var go = ServantPrefab(Archer, 6);
        go.AddComponent<ServantArcher>().arrowRainActionId = 2; // its place in the table (AIController numbers its actions)
        return go.GetComponent<Prop>();
    }

    /// <summary>The hammer: each strike fills a fifth of its energy (its ServantHammer's); full, a heavy hammer (action 2)
    /// whose fall sends shock waves once its card is enchanted so.</summary>
    static Prop HammerPrefab()
    {
        var heavy = new AIActionSpineEnergyAttack { AnimationName = "atk", AtkProp = Shot("heavyHammer", 2), AtkPrm = new FAtkParam(0), MDmgMod = 0, costEnergy = 200, bExitClearEnergy = true, bSpecialAtk = true };
        var go = ServantPrefab(Hammer, 3, heavy);
        var energy = go.GetComponent<EnergyComponent>();
        (energy.MaxEnergy, energy.EnergyRecoverSpeed) = (100, 0);
        var hammer = go.AddComponent<ServantHammer>();
        (hammer.atkActionId, hammer.specialAtkActionId, hammer.atkRcvEnergy) = (3, 2, 20);
        (hammer.shockWave, hammer.shockWaveParam) = (Stone("shockWave", 1), new FAtkParam(1));
        return go.GetComponent<Prop>();
    }

    /// <summary>The ninja: a melee strike; its invisible and debut attacks (its Ninja's) come with its card's enchants.</summary>
    static Prop NinjaPrefab()
    {
        var go = ServantPrefab(Ninja, 3);
        var ninja = go.AddComponent<global::Ninja>();
        (ninja.ivsbAtkActionId, ninja.debutAtkActionId, ninja.debutAtkRequireId) = (-1, -1, -1);
        return go.GetComponent<Prop>();
    }

    /// <summary>The hawk: a shot from afar; its invisible attack's split shots (its Hawk's) come with its card's enchants.</summary>
    static Prop HawkPrefab()
    {
        var go = ServantPrefab(Hawk, 6);
        go.AddComponent<global::Hawk>().ivsbAtkActionId = -1;
        return go.GetComponent<Prop>();
    }

    /// <summary>Friends (buildings, servants) in a tower's reach, counted by its SurroundUnitCounter.</summary>
    static void Counter(GameObject go)
    {
        var counter = go.AddComponent<SurroundUnitCounter>();
        (counter.bUseAtkRange, counter.UnitLayers) = (true, (1 << BattleLevel.BuildingLayer) | (1 << BattleLevel.ServantLayer));
    }

    /// <summary>The trap tower: traps (action 2); its energy fills only as the units in its reach spend theirs (its
    /// TrapTower's: half of it a cost), full, a big trap (action 1).</summary>
    static Prop TrapTowerPrefab()
    {
        var go = EnergyTower(EPropId.bd_trapTower_i, new AIActionSpineEnergyAttack { AtkProp = Shot("bigTrap", 1), costEnergy = 200, bExitClearEnergy = true });
        ((AIActionSpineAttack)go.GetComponent<AIController>().ActionRequirementList[2].actions[0]).AtkProp = Shot("trap", 1);
        go.GetComponent<EnergyComponent>().EnergyRecoverSpeed = 0;
        Counter(go);
        var trap = go.AddComponent<TrapTower>();
        (trap.atkActionId, trap.specialAtkActionId, trap.energyRcvByOtherCostEnergy) = (2, 1, 50);
        return go.GetComponent<Prop>();
    }

    /// <summary>The mine tower: its MineTower keeps the free land cells of its reach (3×3), on each of which it lays a mine
    /// (its summon, action 0), its own until a building covers it.</summary>
    static Prop MineTowerPrefab()
    {
        var go = Building(EPropId.bd_mineTower_i, 1);
        var ai = AI(go, Row(new AIRequirement[] { new AIRequireAvailMinePos() },
            new AIActionSpineSummon { AnimationName = "atk", SpawnAt = AIActionSpineSummon.ESpawnPos.mineTowerSurround, spawnList = { EPropId.pi_towerMine_i } }));
        ai.HitLayers = (1 << BattleLevel.EnemyLayer) | (1 << 12);
        ai.AtkRange = new Vector3(3, 3, 0);
        new GameObject("ikTarget").transform.SetParent(go.transform, false); // where its summon aims
        go.AddComponent<MineTower>();
        return go.GetComponent<Prop>();
    }

    /// <summary>The mine tower's mine: blows up (once) at a crab in its reach.</summary>
    static Prop TowerMinePrefab()
    {
        var go = Engine.Prefab(EPropId.pi_towerMine_i.ToString());
        go.AddComponent<Prop>().id = EPropId.pi_towerMine_i;
        go.AddComponent<SServant>();
        go.AddComponent<HPComponent>().MaxHP = 10;
        go.AddComponent<BuffComponent>();
        Skeleton(go);
        var ai = AI(go, Row(new AIRequirement[] { new AIRequireNoTarget() }, new AIActionSearchTarget()),
            Row(new AIRequirement[] { new AIRequireNoTarget { bOpposite = true } }, new AIActionSpineAttackOnce { AnimationName = "atk", AtkProp = Shot("mineBlast", 2), AtkPrm = new FAtkParam(0), MDmgMod = 0 }));
        ai.HitLayers = (1 << BattleLevel.EnemyLayer) | (1 << 12);
        ai.AtkRange = new Vector3(2, 2, 0);
        ai.BaseAtk = 20;
        return go.GetComponent<Prop>();
    }

    /// <summary>The mail box: letters (action 2); with full energy its blades (action 1), which its MailBox sends bouncing
    /// once (its own bounce: the AIController's skillPropBounceTime).</summary>
    static Prop MailBoxPrefab()
    {
        var blade = Shot("mailBlade", 1);
        blade.GetComponent<AttackProp>().bBounce = true;
        var go = EnergyTower(EPropId.bd_mailBox_i, new AIActionSpineEnergyAttack { AtkProp = blade, costEnergy = 200, bExitClearEnergy = true });
        go.GetComponent<AIController>().skillPropBounceTime = 1;
        var mail = go.AddComponent<MailBox>();
        (mail.atkActId, mail.skillAtkActId, mail.stunInterval) = (2, 1, 1);
        return go.GetComponent<Prop>();
    }

    /// <summary>The robots' levels: a building torn down gives each robot energy (its SRobot's), full, it is swapped for the next.</summary>
    static readonly EPropId[] Robots = { EPropId.sv_sRobot_i, EPropId.sv_sRobot_ii, EPropId.sv_sRobot_iii };

    /// <summary>A robot of the robots' barracks (its energy filled by five, the price of a one-coin building torn down).</summary>
    static Prop RobotPrefab(EPropId id)
    {
        var go = ServantPrefab(id, 3);
        (go.GetComponent<EnergyComponent>().MaxEnergy, go.GetComponent<EnergyComponent>().EnergyRecoverSpeed) = (5, 0);
        var robot = go.AddComponent<SRobot>();
        (robot.atkActionId, robot.machineFist) = (2, Stone("machineFist", 1));
        robot.sRobotList.AddRange(Robots);
        return go.GetComponent<Prop>();
    }

    /// <summary>The bishop: a strike (action 4); with full energy a decoy summoned beside it (action 1, its energy spent
    /// by action 2), whose fall its Bishop turns into a blast, a blinding or energy once its card is enchanted so.</summary>
    static Prop BishopPrefab()
    {
        var go = ServantPrefab(EPropId.sv_bishop_i, 3);
        go.GetComponent<EnergyComponent>().EnergyRecoverSpeed = 50;
        go.GetComponent<EnergyComponent>().MaxEnergy = 100;
        go.GetComponent<AIController>().ActionRequirementList.Insert(1, Row(new AIRequirement[] { new AIRequireEnergyMoreThan { percent = 1 } },
            new AIActionSpineSummon { AnimationName = "atk", SpawnAt = AIActionSpineSummon.ESpawnPos.surrounding, spawnList = { EPropId.ssv_bishopDecoy_i } }, new AIActionRecoverEnergy { revEnergy = -100 }));
        new GameObject("ikTarget").transform.SetParent(go.transform, false);
        var bishop = go.AddComponent<Bishop>();
        (bishop.atkActionId, bishop.summonActionId, bishop.decoyExplode, bishop.decoyBlind) = (4, 1, Stone("decoyExplode", 1), Stone("decoyBlind", 0));
        return go.GetComponent<Prop>();
    }

    /// <summary>The bishop's decoy: a servant without attack that lives five seconds.</summary>
    static Prop DecoyPrefab()
    {
        var go = Engine.Prefab(EPropId.ssv_bishopDecoy_i.ToString());
        go.layer = BattleLevel.ServantLayer;
        go.AddComponent<CircleCollider2D>().radius = 0.3f;
        var decoy = go.AddComponent<Servant>();
        (decoy.id, decoy.AliveTime) = (EPropId.ssv_bishopDecoy_i, 5);
        go.AddComponent<HPComponent>().MaxHP = 40;
        go.AddComponent<BuffComponent>();
        Skeleton(go);
        return decoy;
    }

    /// <summary>The united statue: stones (action 2); with full energy a big stone (action 1) that its UnitedStatue makes a
    /// tenth stronger for each friend in its reach (up to five).</summary>
    static Prop UnitedStatuePrefab()
    {
        var go = EnergyTower(EPropId.bd_unitedStatue_i, new AIActionSpineEnergyAttack { AtkProp = Shot("statueStone", 2), costEnergy = 200, bExitClearEnergy = true });
        Counter(go);
        var statue = go.AddComponent<UnitedStatue>();
        (statue.atkActId, statue.skillActId, statue.maxStack, statue.atkOffsetPerUnit, statue.fullIdle) = (2, 1, 5, 0.1f, "idle");
        statue.randomAtkPropImg = new[] { (Sprite)Engine.Placeholder(typeof(Sprite), "statueStone") };
        return go.GetComponent<Prop>();
    }

    /// <summary>
    /// The soul tower (1×2): its beam (action 1) widened, and reflected once per two souls once its card is enchanted
    /// so, by its SoulTower; a servant of a barracks in its reach falling gives it a soul (up to three, circling it) and a
    /// harder beam until the servant is revived.
    /// </summary>
    static Prop SoulTowerPrefab()
    {
        var beam = Shot("soulBeam", 1);
        beam.GetComponent<AttackProp>().VfxDelayDespawn = new List<GameObject>(); // its trail, chosen at each shot
        var go = PlainTower(EPropId.bd_soulTower12_i, beam);
        var building = go.GetComponent<Building>();
        building.space = ESpace.oneTwo;
        Cells(go);
        var soul = go.AddComponent<SoulTower>();
        (soul.atkActionId, soul.maxSoulCount, soul.laserWidthOffset, soul.soulRotateSpd) = (1, 3, 0.2f, 2);
        (soul.soulObj, soul.bulletTrail, soul.bulletTrailWithAoeDmg) = (Engine.Prefab("soul"), Engine.Prefab("soulTrail"), Engine.Prefab("soulTrailAoe"));
        return building;
    }

    /// <summary>
    /// The fort: its Fort calls in the servants of the barracks in its reach (its SurroundUnitCounter's, over the
    /// buildings' layer) to its entrance (its Contactable's), two at most; each one in gives it half its attack and HP,
    /// and loaded it taunts the crabs near it. A grid of marks over it (one mark, its dot filled per servant in) shows its load;
    /// its skeleton holds the empty fort's animations (idleNone, atkNone) its class turns to as the last servant leaves.
    /// </summary>
    static Prop FortPrefab()
    {
        var go = PlainTower(EPropId.bd_fort_i, Arrow());
        var data = ScriptableObject.CreateInstance<Spine.Unity.SkeletonDataAsset>();
        data.skeletonJSON = new TextAsset("{\"events\":{\"shoot\":{}},\"animations\":{\"idle\":{},\"idleNone\":{},\"die\":{},"
            + "\"atk\":{\"events\":[{\"time\":0.1,\"name\":\"shoot\"},{\"time\":0.3,\"name\":\"end\"}]},\"atkNone\":{\"events\":[{\"time\":0.1,\"name\":\"shoot\"},{\"time\":0.3,\"name\":\"end\"}]}}}");
        go.GetComponentInChildren<Spine.Unity.SkeletonAnimation>(true).skeletonDataAsset = data;
        new GameObject("entrance").transform.SetParent(go.transform, false);
        go.AddComponent<Contactable>();
        var counter = go.AddComponent<SurroundUnitCounter>();
        (counter.bUseAtkRange, counter.UnitLayers) = (true, (1 << BattleLevel.BuildingLayer) | (1 << 22)); // the barracks (the level's and the cards')
        var marks = Engine.Prefab("fortLoad");
        marks.AddComponent<UnityEngine.UI.GridLayoutGroup>();
        var mark = new GameObject("mark");
        mark.transform.SetParent(marks.transform, false);
        new GameObject("dot").transform.SetParent(mark.transform, false);
        var fort = go.AddComponent<Fort>();
        (fort.tauntEnemyLayer, fort.loadIndicator, fort.indicatorOffset, fort.indicatorSize, fort.indicatorDetailLayer) =
            (1 << BattleLevel.EnemyLayer, marks, Vector3.up, 1, 1);
        return go.GetComponent<Prop>();
    }

    /// <summary>
    /// The bouncy tower: with a crab in reach and its energy full (in two seconds, its bar shown), it summons a drone
    /// (action 1) around it and spends the energy; its BouncyTower gives each drone its buffs and stops the energy at three drones.
    /// </summary>
    static Prop BouncyTowerPrefab()
    {
        var go = Building(EPropId.bd_bouncyTower_i, 1);
        go.AddComponent<Master>();
        new GameObject("ikTarget").transform.SetParent(go.transform, false); // where its summoning aims
        var energy = go.AddComponent<EnergyComponent>();
        (energy.MaxEnergy, energy.EnergyRecoverSpeed) = (100, 50);
        var ai = AI(go, Row(new AIRequirement[] { new AIRequireNoTarget() }, new AIActionSearchTarget()),
            Row(new AIRequirement[] { new AIRequireEnergyMoreThan { percent = 1 } }, new AIActionSpineSummon { AnimationName = "atk", spawnList = { EPropId.ssv_bouncyDrone_i },
                SpawnAt = AIActionSpineSummon.ESpawnPos.surrounding }, new AIActionRecoverEnergy { revEnergy = -100 }));
        ai.HitLayers = (1 << BattleLevel.EnemyLayer) | (1 << 12);
        ai.AtkRange = new Vector3(20, 20, 0);
        go.AddComponent<BouncyTower>();
        return go.GetComponent<Prop>();
    }

    /// <summary>The bouncy tower's drone: it shoots the crabs in its reach.</summary>
    static Prop DronePrefab()
    {
        var go = Engine.Prefab(EPropId.ssv_bouncyDrone_i.ToString());
        go.layer = BattleLevel.ServantLayer;
        go.AddComponent<CircleCollider2D>().radius = 0.3f;
        go.AddComponent<Prop>().id = EPropId.ssv_bouncyDrone_i;
        go.AddComponent<SServant>();
        go.AddComponent<HPComponent>().MaxHP = 30;
        go.AddComponent<BuffComponent>();
        Skeleton(go);
        var ai = AI(go, Row(new AIRequirement[] { new AIRequireNoTarget() }, new AIActionSearchTarget()),
            Row(new AIRequirement[] { new AIRequireNoTarget { bOpposite = true } }, new AIActionSpineAttack { AnimationName = "atk", AtkProp = Arrow(), AtkPrm = new FAtkParam(0), MDmgMod = 0 }));
        ai.HitLayers = (1 << BattleLevel.EnemyLayer) | (1 << 12);
        ai.AtkRange = new Vector3(8, 8, 0);
        ai.BaseAtk = 8;
        return go.GetComponent<Prop>();
    }

    /// <summary>
    /// The sentry tower (2×1): a tower (layer 13) shooting the crabs in reach; tapped, its SentryTower turns it into a trap
    /// (layer 22, under what walks over it, striking only over its own cells) and back at the next tap; each turn plays (its
    /// ready animation) before it can be tapped again (its first row).
    /// </summary>
    static Prop SentryTowerPrefab()
    {
        var go = PlainTower(EPropId.bd_sentryTower21_i, Arrow());
        var building = go.GetComponent<Building>();
        building.space = ESpace.twoOne;
        Cells(go);
        go.GetComponent<AIController>().ActionRequirementList.Insert(0, Row(new AIRequirement[] { new AIRequireCanInteract { bOpposite = true } }, new AIActionSetCanInteract { val = true }));
        go.AddComponent<UnityEngine.Rendering.SortingGroup>();
        var sentry = go.AddComponent<SentryTower>();
        (sentry.TransformAction, sentry.RestoreAction) = (new AIActionPlayAnim { AnimationName = "ready" }, new AIActionPlayAnim { AnimationName = "ready" });
        return building;
    }

    /// <summary>
    /// A magicians' tower: its shot (action spineId) while its class's energy (hidden, off until its magic circle is
    /// drawn) fills by ten a shot of each tower of the circle; its MagicCircleDot draws the circle (a blank disc) with
    /// two more of its card in reach and shows a hint line to them while it is dragged. With special, the energy full,
    /// that special's row comes first, the energy spent after it.
    /// </summary>
    static GameObject CircleTower(EPropId id, int spineId, AIAction special = null)
    {
        var go = Building(id, 1);
        var shot = new AIActionSpineAttack { AnimationName = "atk", AtkProp = Shot(id + "Shot", 1), AtkPrm = new FAtkParam(0), MDmgMod = 0 };
        var rows = new List<FActionRequireInfo> { Row(new AIRequirement[] { new AIRequireNoTarget { bOpposite = true } }, shot), Row(new AIRequirement[] { new AIRequireNoTarget() }, new AIActionSearchTarget()) };
        if (special != null) rows.Insert(0, Row(new AIRequirement[] { new AIRequireEnergyMoreThan { percent = 1 } }, special, new AIActionRecoverEnergy { revEnergy = -100 }));
        var ai = AI(go, rows.ToArray());
        ai.HitLayers = (1 << BattleLevel.EnemyLayer) | (1 << 12);
        ai.AtkRange = new Vector3(20, 20, 0);
        ai.BaseAtk = 20;
        var energy = go.AddComponent<EnergyComponent>();
        (energy.MaxEnergy, energy.bHideSlider, energy.enabled) = (100, true, false);
        var dot = go.AddComponent<MagicCircleDot>();
        (dot.magicCirclePrefab, dot.connectingHint) = (Engine.Prefab("magicCircle"), Engine.Prefab("magicCircleHint"));
        return go;
    }

    /// <summary>The fire tower (its shot action 0): its FireTower, the circle's energy full, burns tiles of the land in its circle for four seconds.</summary>
    static Prop FireTowerPrefab()
    {
        var go = CircleTower(EPropId.bd_fireTower_i, 0);
        var tile = Shot("burnTile", 1);
        tile.GetComponent<AttackProp>().MoveForce = 0;
        (go.AddComponent<FireTower>().burnTileAtkProp, go.GetComponent<FireTower>().burnTileAtkPrm) = (tile, new FAtkParam(1));
        return go.GetComponent<Prop>();
    }

    /// <summary>The dance tower: the circle's energy full, its strike (action 0) lands on the whole circle (its DanceTower's); its shot is action 2.</summary>
    static Prop DanceTowerPrefab()
    {
        var area = Shot("danceArea", 1);
        area.GetComponent<AttackProp>().MoveForce = 0;
        var go = CircleTower(EPropId.bd_danceTower_i, 2, new AIActionAttack { bAnimation = false, AtkProp = area, AtkPrm = new FAtkParam(0), MDmgMod = 0, bSpecialAtk = true });
        go.AddComponent<DanceTower>();
        return go.GetComponent<Prop>();
    }

    /// <summary>The phoenix tower: the circle's energy full, it calls a phoenix (action 0, its PhoenixTower's) into the circle; its shot is action 2.</summary>
    static Prop PhoenixTowerPrefab()
    {
        var go = CircleTower(EPropId.bd_phoenixTower_i, 2, new AIActionSpawnPhoenix { AnimationName = "atk" });
        go.AddComponent<PhoenixTower>();
        return go.GetComponent<Prop>();
    }

    /// <summary>The stone golem tower: built, its GolemTower gives the player the summon golem skill (a stone golem) and
    /// readies the tower each five seconds; its skeleton holds the summoning and the waiting idle.</summary>
    static Prop GolemTowerPrefab()
    {
        var go = Building(EPropId.bd_stoneGolemTower_i, 1);
        var data = ScriptableObject.CreateInstance<Spine.Unity.SkeletonDataAsset>();
        data.skeletonJSON = new TextAsset("{\"animations\":{\"idle\":{},\"idle2\":{},\"summon\":{},\"die\":{}}}");
        go.GetComponentInChildren<Spine.Unity.SkeletonAnimation>(true).skeletonDataAsset = data;
        AI(go);
        var golem = go.AddComponent<GolemTower>();
        (golem.interval, golem.SummonList) = (5, new List<EPropId> { EPropId.sv_stoneGolem_stone });
        return go.GetComponent<Prop>();
    }

    /// <summary>A servant whose table, after its return to the rally point (action 0) and its search (1), is the given rows
    /// (its actions numbered on from 2, as its class names them); energy fills in five seconds. It reaches as far as a tower (20).</summary>
    static GameObject TableServant(EPropId id, params FActionRequireInfo[] rows)
    {
        var go = ServantPrefab(id, 20);
        var table = go.GetComponent<AIController>().ActionRequirementList;
        table.RemoveAt(2);
        table.AddRange(rows);
        var energy = go.GetComponent<EnergyComponent>();
        (energy.MaxEnergy, energy.EnergyRecoverSpeed) = (100, 20);
        return go;
    }

    static AIRequirement Targeted() => new AIRequireNoTarget { bOpposite = true };

    static AIActionSpineAttack Strike(GameObject shot, bool special = false) =>
        new() { AnimationName = "atk", AtkProp = shot, AtkPrm = new FAtkParam(0), MDmgMod = 0, bSpecialAtk = special };

    /// <summary>The sniper: at times (requirement 6, three in ten) a shot that fears its crab (action 3), else it aims
    /// (4) and shoots, aims (6) and shoots again; its ServantSniper's enchants raise the fear and shorten the aim.</summary>
    static Prop SniperPrefab()
    {
        var go = TableServant(EPropId.sv_sniper_i,
            Row(new[] { Targeted(), new AIRequirePossibility { requireId = 6, possibility = 0.3f } }, Strike(Arrow()),
                new AIActionAddBuffImmediately { buffTo = AIActionAddBuffImmediately.EBuffPos.target, buffId = EBuffId.dbf_fear, ovrdDuration = 2 }),
            Row(new[] { Targeted() }, new AIActionPlayAnim { AnimationName = "ready", Interval = 1 }, Strike(Arrow()),
                new AIActionPlayAnim { AnimationName = "ready", Interval = 1 }, Strike(Arrow())));
        go.AddComponent<ServantSniper>();
        return go.GetComponent<Prop>();
    }

    /// <summary>The airforce: with half its energy (requirements 4 and 6) it pays it (action 3) for a bomb (4) that bursts
    /// where it hits, its ServantAirforce's burst fearing once its card is enchanted so; short of it (21), an arrow.</summary>
    static Prop AirforcePrefab()
    {
        var bomb = Shot("airforceBomb", 2).GetComponent<AttackProp>();
        (bomb.SubAttackProp, bomb.bSubAtkOnHit) = (Shot("airforceBurst", 1), true);
        AIRequirement Energy(int id, bool opposite = false) => new AIRequireEnergyMoreThan { requireId = id, percent = 0.5f, bOpposite = opposite };
        var go = TableServant(EPropId.sv_airforce_i, Row(new[] { Targeted(), Energy(21, true) }, Strike(Arrow())),
            Row(new[] { Targeted(), Energy(4), Energy(6) }, new AIActionRecoverEnergy { revEnergy = -50 }, Strike(bomb.gameObject, true)));
        go.AddComponent<ServantAirforce>();
        return go.GetComponent<Prop>();
    }

    /// <summary>The blast wizard: each strike (action 3) followed by a search for up to three crabs (4); every three seconds
    /// a blast (2) at each of them; its BlastWizard's enchants add targets and the blast's explosions.</summary>
    static Prop BlastWizardPrefab()
    {
        var go = TableServant(EPropId.sv_blastWizard_i,
            Row(new[] { Targeted(), new AIRequirePassTime { IntervalRange = new Vector2(3, 3) } },
                new AIActionSpineAttackMultiTgt { AnimationName = "atk", AtkProp = Shot("blast", 2), AtkPrm = new FAtkParam(0), MDmgMod = 0, bSpecialAtk = true }),
            Row(new[] { Targeted() }, Strike(Arrow()), new AIActionSearchMultiTarget { targetNum = 3 }));
        go.AddComponent<BlastWizard>();
        return go.GetComponent<Prop>();
    }

    /// <summary>The slingshooter: its search (a one-crab multi-search, more once enchanted), then the farther its crab the
    /// likelier (requirement 1) its heavy sling stone (action 2), else an arrow; its ServantSlingshooter's enchants.</summary>
    static Prop SlingshooterPrefab()
    {
        var go = TableServant(EPropId.sv_slingshooter_i,
            Row(new[] { Targeted(), new AIrequirePossibilityByDist { requireId = 1, maxDist = 8 } },
                new AIActionSpineAttackMultiTgt { AnimationName = "atk", AtkProp = Shot("slingStone", 2), AtkPrm = new FAtkParam(0), MDmgMod = 0, bSpecialAtk = true }),
            Row(new[] { Targeted() }, Strike(Arrow())));
        go.GetComponent<AIController>().ActionRequirementList[1].actions = new AIAction[] { new AIActionSearchMultiTarget { targetNum = 1 } };
        go.AddComponent<ServantSlingshooter>();
        return go.GetComponent<Prop>();
    }

    /// <summary>The pigeon star: every four seconds a call (action 2, at its "shoot" event) whose PigeonStar summons two
    /// pigeon fans (half its HP and attack, eight seconds each, kept by its Master), else an arrow (3).</summary>
    static Prop PigeonStarPrefab()
    {
        var go = TableServant(EPropId.sv_pigeonStar_i,
            Row(new[] { Targeted(), new AIRequirePassTime { IntervalRange = new Vector2(4, 4) } }, new AIActionPlayAnimWithEvent { AnimationName = "atk", eventName = "shoot", Interval = 1 }),
            Row(new[] { Targeted() }, Strike(Arrow())));
        go.AddComponent<Master>();
        var star = go.AddComponent<PigeonStar>();
        (star.summonActId, star.normalAtkActId, star.summonCount, star.inheritPctg, star.fanLifetime) = (2, 3, 2, 0.5f, 8);
        var fan = star.summonObj = Engine.Prefab(EPropId.ssv_pigeonFan_i.ToString());
        fan.layer = BattleLevel.ServantLayer;
        fan.AddComponent<Rigidbody2D>().drag = 10;
        fan.AddComponent<CircleCollider2D>().radius = 0.3f;
        fan.AddComponent<HPComponent>().MaxHP = 20;
        fan.AddComponent<BuffComponent>();
        Skeleton(fan);
        var ai = AI(fan, Row(new AIRequirement[] { new AIRequireNoTarget() }, new AIActionSearchTarget()), Row(new[] { Targeted() }, Strike(Arrow())));
        (ai.HitLayers, ai.AtkRange) = ((1 << BattleLevel.EnemyLayer) | (1 << 12), new Vector3(3, 3, 0));
        fan.AddComponent<SServant>();
        fan.AddComponent<AutoDespawn>();
        return go.GetComponent<Prop>();
    }

    /// <summary>The trap master: while it stands (on the servants' layer) its TrapMaster boosts the traps around its barracks.</summary>
    static Prop TrapMasterPrefab()
    {
        var go = ServantPrefab(EPropId.sv_trapMaster_i, 20);
        go.AddComponent<TrapMaster>().range = new Vector2(3, 3);
        return go.GetComponent<Prop>();
    }

    /// <summary>The rain swallow: an arrow (action 2); full of energy (it starts so, refills in five seconds) with an ally
    /// of another kind near whose energy is below half, its RainSwallow calls (its "ready") a five-second rain over its barracks.</summary>
    static Prop RainSwallowPrefab()
    {
        var go = ServantPrefab(EPropId.sv_rainSwallow_i, 20);
        var energy = go.GetComponent<EnergyComponent>();
        (energy.MaxEnergy, energy.EnergyRecoverSpeed) = (100, 20);
        go.GetComponent<AIController>().HealLayers = (1 << BattleLevel.ServantLayer) | (1 << BattleLevel.BuildingLayer);
        var rain = Stone("rain", 0);
        (rain.MoveForce, rain.bLockon) = (0, false);
        var swallow = go.AddComponent<RainSwallow>();
        (swallow.atkActionId, swallow.rainDuration, swallow.atkRainDuration, swallow.rain, swallow.rainParam, swallow.thunder) = (2, 5, 2, rain, new FAtkParam(0), Stone("thunder", 1));
        swallow.rainAnimAction = new AIActionPlayAnim { AnimationName = "ready", Interval = 1 };
        return go.GetComponent<Prop>();
    }

    // ---------------------------------------------------------------- the light army's cards

    /// <summary>The light army's first cards that have no class of their own: the magic tower (a plain tower) and the
    /// guardians' barracks (plain barracks) with its guardian.</summary>
    static void LightArmy(PropManager props)
    {
        Prefab(props, "Building", PlainTower(EPropId.bd_magicTower_i, Arrow()).GetComponent<Prop>());
        Prefab(props, "Building", Barrack(EPropId.pi_assemblyGuardian_i, EPropId.sv_guardian_i));
        Prefab(props, "Servant", ServantPrefab(EPropId.sv_guardian_i, 3).GetComponent<Prop>());
    }

    // ---------------------------------------------------------------- the shared traps

    /// <summary>
    /// The shared cards and the trap clip (one coin each). The road blocks (BattleLevel's): the 1×1 one (a place-out
    /// item) stands on a cell outside the land's walls, the 2×1 one on the land; both block the path. The traps lie on
    /// the grounded layer (22, under what walks over it, the trap master's) and strike what steps on their cells: the
    /// landmine blows up once, the spikes stab, the fan's gust (facing right) carries its crab away, the net slows and
    /// the trap clip holds its crab (for longer by the trap master's boost). The patch lands: a place-out item on the land
    /// layer (9) with its PatchLand, which turns the wall cell it is laid on into land (a chasm cell too, had a level one).
    /// </summary>
    static IEnumerable<Prop> TrapPrefabs()
    {
        foreach (var (id, space) in new[] { (EPropId.pi_roadBlock_i, ESpace.oneOne), (EPropId.pi_roadBlock21_i, ESpace.twoOne) })
        {
            var block = RoadBlock(id, space);
            block.contains = new[] { new FPropNum { id = EPropId.misc_coin, num = 1 } };
            yield return block;
        }
        AttackProp Hit(string name, FBuffOvrdInfo buff = null)
        {
            var hit = Stone(name, 1);
            (hit.MoveForce, hit.bLockon, hit.MaxTargetNum) = (0, false, 9);
            if (buff != null) hit.AtkPropBuffInfoList.Add(buff);
            hit.gameObject.AddComponent<AutoDespawn>().DespawnAfterSecond = 0.2f;
            return hit;
        }
        yield return Trap(EPropId.pi_landmine_i, ESpace.oneOne, new AIActionSpineAttackOnce { AnimationName = "atk", AtkProp = Shot("landmineBlast", 3), AtkPrm = new FAtkParam(0), MDmgMod = 0 });
        yield return Trap(EPropId.pi_spike21_i, ESpace.twoOne, Strike(Hit("spikes").gameObject));
        var gust = Stone("fanGust", 0);
        (gust.MoveForce, gust.bLockon, gust.bPointToTarget, gust.MaxTargetNum) = (5, false, false, 9);
        gust.AtkPropBuffInfoList.Add(new FBuffOvrdInfo { id = EBuffId.dbf_push, ovrdDuration = 0.5f });
        gust.gameObject.AddComponent<AutoDespawn>().DespawnAfterSecond = 0.5f;
        var fan = Trap(EPropId.pi_fan12_RT_i, ESpace.oneTwo, Strike(gust.gameObject));
        fan.GetComponent<Building>().dir = EDir.RT;
        yield return fan;
        yield return Trap(EPropId.pi_net21_i, ESpace.twoOne, Strike(Hit("net", new FBuffOvrdInfo { id = EBuffId.basebf_moveSpdMod, ovrdVal = 0.3f, ovrdDuration = 3 }).gameObject));
        yield return Trap(EPropId.pi_trapClip_i, ESpace.oneOne, Strike(Hit("trapClip", new FBuffOvrdInfo { id = EBuffId.basebf_moveSpdMod, ovrdVal = 0, ovrdDuration = 2 }).gameObject));
        foreach (var id in new[] { EPropId.po_patchLand, EPropId.po_patchLand_ii })
        {
            var patch = Building(id, 1);
            patch.layer = (int)ELayer.Land;
            patch.AddComponent<PatchLand>();
            yield return patch.GetComponent<Prop>();
        }
    }

    /// <summary>A trap of its shape (one coin) on the grounded layer: it finds a crab on its cells and strikes it.</summary>
    static Prop Trap(EPropId id, ESpace space, AIActionSpineAttack strike)
    {
        var go = Building(id, 1);
        go.layer = 22;
        go.GetComponent<Building>().space = space;
        var ai = AI(go, Row(new AIRequirement[] { new AIRequireNoTarget() }, new AIActionSearchTarget()), Row(new[] { Targeted() }, strike));
        (ai.HitLayers, ai.AtkRange, ai.BaseAtk) = ((1 << BattleLevel.EnemyLayer) | (1 << 12), Cells(go), 10);
        return go.GetComponent<Prop>();
    }

    // ---------------------------------------------------------------- the magicians' wizard barracks

    /// <summary>Each wizard barracks' class and its wizards' spell: the frog wizards' frog (3 s), the freeze wizards' freeze (1.5 s), the time wizards' rewind (1 s).</summary>
    static (Type type, EBuffId buff, float duration) Spell(EPropId servant) => servant switch
    {
        EPropId.sv_frogWizard_i => (typeof(AssemblyFrogWizard), EBuffId.dbf_beFrog, 3),
        EPropId.sv_freezeWizard_i => (typeof(AssemblyFreezeWizard), EBuffId.dbf_freeze, 1.5f),
        _ => (typeof(AssemblyTimeWizard), EBuffId.dbf_rewind, 1),
    };

    /// <summary>
    /// A wizard barracks (one coin, two wizards): its MagicCircleDot draws a magic circle (a blank disc) with two more of its
    /// card in reach; the circle's lead fills its energy (hidden, off until the circle is drawn) by ten a strike of their
    /// wizards, or at once by a skill cast inside the circle; full, its circle strike (action 0, a disc its class lays over
    /// the circle) and the energy spent. The frogs' and freezes' disc casts their spell (the freezes' lasting four seconds,
    /// its AutoDespawn's); the time wizards' shortens the revival in the barracks grounded in the circle.
    /// </summary>
    static Prop WizardBarracks(EPropId id, EPropId servant)
    {
        var (type, buff, duration) = Spell(servant);
        var barracks = Barrack(id, servant);
        var go = barracks.gameObject;
        barracks.contains[0].num = 1;
        var disc = Stone(id + "Circle", 1);
        disc.MoveForce = 0;
        if (type != typeof(AssemblyTimeWizard)) disc.AtkPropBuffInfoList.Add(new FBuffOvrdInfo { id = buff });
        if (type == typeof(AssemblyFreezeWizard)) disc.gameObject.AddComponent<AutoDespawn>();
        AI(go, Row(new AIRequirement[] { new AIRequireEnergyMoreThan { percent = 1 } },
            new AIActionAttack { bAnimation = false, AtkProp = disc.gameObject, AtkPrm = new FAtkParam(0) { buffDuration = duration }, MDmgMod = 0, bSpecialAtk = true },
            new AIActionRecoverEnergy { revEnergy = -100 })).AtkRange = new Vector3(20, 20, 0);
        var energy = go.AddComponent<EnergyComponent>();
        (energy.MaxEnergy, energy.bHideSlider, energy.enabled) = (100, true, false);
        var dot = go.AddComponent<MagicCircleDot>();
        (dot.magicCirclePrefab, dot.connectingHint) = (Engine.Prefab("magicCircle"), Engine.Prefab("magicCircleHint"));
        go.AddComponent(type);
        return barracks;
    }

    /// <summary>A wizard: with full energy its spell (action 2, a shot casting its buff) and the energy spent (3), else an
    /// arrow (4); its barracks' class hooks both strikes. A frog wizard's one strike is its frog (2), the one its class hooks.</summary>
    static Prop Wizard(EPropId id)
    {
        var (_, buff, duration) = Spell(id);
        var spell = Strike(Shot(id + "Spell", 1), true);
        spell.AtkPrm.buffDuration = duration;
        spell.AtkProp.GetComponent<AttackProp>().AtkPropBuffInfoList.Add(new FBuffOvrdInfo { id = buff });
        var go = id == EPropId.sv_frogWizard_i ? TableServant(id, Row(new[] { Targeted() }, spell))
            : TableServant(id, Row(new[] { Targeted(), new AIRequireEnergyMoreThan { percent = 1 } }, spell, new AIActionRecoverEnergy { revEnergy = -100 }),
            Row(new[] { Targeted() }, Strike(Arrow())));
        return go.GetComponent<Prop>();
    }

    // ---------------------------------------------------------------- parts (as host/Battle.cs makes them)

    /// <summary>A 1×1 building card at its price in coins, one copy in a deck, with HP, buffs, its level and a skeleton.</summary>
    static GameObject Building(EPropId id, int price)
    {
        var go = Engine.Prefab(id.ToString());
        go.layer = BattleLevel.BuildingLayer;
        var box = go.AddComponent<BoxCollider2D>();
        (box.size, box.offset) = (new Vector2(0.9f, 0.9f), new Vector2(0, 0.5f));
        var building = go.AddComponent<Building>();
        building.id = id;
        building.space = ESpace.oneOne;
        building.maxNum = 1;
        building.Image = (Sprite)Engine.Placeholder(typeof(Sprite), id.ToString()); // its card's icon (blank art)
        building.contains = new[] { new FPropNum { id = EPropId.misc_coin, num = price } };
        go.AddComponent<HPComponent>().MaxHP = 100;
        go.AddComponent<BuffComponent>();
        go.AddComponent<LevelComponent>();
        Skeleton(go);
        return go;
    }

    /// <summary>A Spine skeleton (JSON export): idle, run, an attack firing "shoot" at 0.1 s, die.</summary>
    static void Skeleton(GameObject owner)
    {
        var go = new GameObject("skeleton");
        go.transform.SetParent(owner.transform, false);
        go.SetActive(false);
        Body(go, "{\"events\":{\"shoot\":{}},\"animations\":{\"idle\":{},\"run\":{},\"die\":{},\"ready\":{},"
            + "\"atk\":{\"events\":[{\"time\":0.1,\"name\":\"shoot\"},{\"time\":0.3,\"name\":\"end\"}]}}}");
        go.SetActive(true);
    }

    static void Body(GameObject go, string json) => go.AddComponent<Spine.Unity.SkeletonAnimation>().skeletonDataAsset = Data(json);

    static Spine.Unity.SkeletonDataAsset Data(string json)
    {
        var data = ScriptableObject.CreateInstance<Spine.Unity.SkeletonDataAsset>();
        data.skeletonJSON = new TextAsset(json);
        return data;
    }

    /// <summary>A projectile passing on ×mul of its owner's attack, flying at its target.</summary>
    static GameObject Shot(string name, float mul)
    {
        var go = Engine.Prefab(name);
        go.AddComponent<Rigidbody2D>();
        go.AddComponent<CircleCollider2D>().isTrigger = true;
        var shot = go.AddComponent<AttackProp>();
        shot.AtkPrm = new FAtkParam(mul);
        shot.MoveForce = 50; // as BattleLevel's shots: not through its target between two steps
        shot.bLockon = true;
        return go;
    }

    static AttackProp Stone(string name, float mul) => Shot(name, mul).GetComponent<AttackProp>();

    static GameObject _arrow;
    static GameObject Arrow() => _arrow ? _arrow : _arrow = Shot("arrow", 1);
}
