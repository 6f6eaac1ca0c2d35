using System;
using System.Collections.Generic;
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

        // The level's wave selection preset (LevelWaveEnemyPreset.waveSelectionPool): the curse offered before each wave
        // and the reward sets offered when a wave is cleared.
        foreach (var presets in battle.LevelWaveEnemyDict.Values)
            foreach (var preset in presets) preset.waveSelectionPool = new List<WaveSelectionPreset> { WaveSelection };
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
            _selection.ovrdWaveReward = new Dictionary<int, List<RewardSet>> { [1] = new() { Set(EPropId.itr_homebaseRprShop) } }; // after the first wave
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
        Child(props.idPropDict[EPropId.itr_infntSkillShop].gameObject, "bot");
        Interactable<HomebaseRepairShop>(props, EPropId.itr_homebaseRprShop).rcvHeart = 4;
        Interactable<TreasureBuffShop>(props, EPropId.itr_treasureSupply_infinite).choiceNum = 3;
        Interactable<EnchantShop>(props, EPropId.itr_enchantShop_infinite).choiceNum = 3;
        Interactable<CurseShop>(props, EPropId.itr_curseShop);

        template("CurseManager").GetComponent<CurseManager>().curseDatas = Curses;

        // The treasures (BuffManager): scattered ones the treasure supply offers and one set.
        var buffs = template("BuffManager").GetComponent<BuffManager>();
        buffs.ScatterTreasureBuff.AddRange(new[] { EBuffId.tcbf_decCD, EBuffId.tcbf_rcvHeart, EBuffId.dpct_tcbf_incSkillDmg });
        buffs.TreasureSets.Add(new BuffManager.TreasureSet { contains = { EBuffId.tcbf_decCD, EBuffId.tcbf_rcvHeart }, effect = EBuffId.tcbf_quickStartGetCoin });

        // BuffManager's buff table: what a cast, a weather or a treasure adds (values are each buff's defaults).
        buffs.BuffDict = new Dictionary<EBuffId, FBuff>
        {
            [EBuffId.basebf_moveSpdMod] = new FBuff { id = EBuffId.basebf_moveSpdMod, val = 1, duration = 999 },
            [EBuffId.basebf_sandStorm] = new FBuff { id = EBuffId.basebf_sandStorm, val = 0.05f, duration = 3, interval = 1, stackType = FBuff.StackType.keepLonger },
            [EBuffId.dbf_poison] = new FBuff { id = EBuffId.dbf_poison, val = 0.5f, duration = 3, interval = 1, stackType = FBuff.StackType.keepLonger },
            [EBuffId.bf_invincible] = new FBuff { id = EBuffId.bf_invincible, duration = 1 },
            [EBuffId.dbf_homebaseRevive] = new FBuff { id = EBuffId.dbf_homebaseRevive, duration = 2 }, // a revived base pushes the enemies back
            [EBuffId.tcbf_decCD] = new FBuff { id = EBuffId.tcbf_decCD, val = 0.8f, duration = 999 },
            [EBuffId.tcbf_rcvHeart] = new FBuff { id = EBuffId.tcbf_rcvHeart, val = 1, duration = 999 },
            [EBuffId.dpct_tcbf_incSkillDmg] = new FBuff { id = EBuffId.dpct_tcbf_incSkillDmg, val = 1.5f, duration = 999 },
            [EBuffId.tcbf_quickStartGetCoin] = new FBuff { id = EBuffId.tcbf_quickStartGetCoin, val = 10, duration = 999 },
        };

        // The skills (SkillManager.SkillDict). The first team's skill: a thunder strike placed on the land, hitting and
        // shocking what stands in its 3×3 range (12 magic damage), then cooling down for 4 s of a wave; its upgrades shorten the
        // cooldown, widen the range and strengthen the strike.
        var skills = template("SkillManager").GetComponent<SkillManager>().SkillDict;
        skills[ESkillId.ps_plsThunder] = new PlayerSkillPlaceSkill
        {
            coolDown = new ModableValue { baseValue = 4 }, duration = 1, range = new Vector2(3, 3), interval = 999, bCenterOnly = true,
            activeLayer = 1 << 9, // the land tilemaps
            SkillEffects = { new PlayerSkill.PropParamPair { atkProp = Strike("ap_thunder"), atkParam = new FAtkParam { MDamage = 12 } } },
            pssblUpgrades =
            {
                new CDUpgrade { cdMultiplier = 0.8f, valueType = SkillUpgradeOption.UpgradeValType.second },
                new RangeUpgrade { rangeOffset = Vector2.one },
                new AtkPropUpgrade { atkParamOffset = new FAtkParam { MDamage = 10 } },
            },
        };
    }

    /// <summary>What the camp scene holds besides the common set (window is its UIWindowCanvas).</summary>
    public static void Camp(GameObject window) { }

    /// <summary>What the battle scene holds besides the common set (window is its UIWindowCanvas).</summary>
    public static void Battle(GameObject window)
    {
        // The player's own attacker: the owner of skill strikes, hitting the enemies' layer.
        var player = GameObject.Find("PlayerController");
        player.AddComponent<AIController>().HitLayers = GameManager.Instance.EnemyLayers;
        player.GetComponent<PlayerController>().InteractLayer = 1 << (int)ELayer.PlayerInteract;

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

        // The battle's item manager: coins and items thrown out of a source land and are collected.
        new GameObject("ItemManager").AddComponent<ItemManager>();

        // The skill bar sits in the screen's bottom-right corner (a world-size rect here, as the canvas is not scaled),
        // so the land in the middle of the screen is outside it and a skill can be dragged onto it.
        var bar = (RectTransform)window.transform.Find("UISkillPanel");
        bar.sizeDelta = new Vector2(2, 1);
        bar.position = GameObject.Find("Main Camera").GetComponent<Camera>().ViewportToWorldPoint(new Vector3(0.9f, 0.08f, 0));
    }

    /// <summary>A strike a skill drops: a trigger that hits what it touches once and goes back to the pool.</summary>
    private static GameObject Strike(string name)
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
        strike.AtkPropBuffInfoList.Add(new FBuffOvrdInfo { id = EBuffId.basebf_moveSpdMod, ovrdVal = 0.5f, ovrdDuration = 2 }); // the shock slows what it hits for 2 s
        prefab.AddComponent<AutoDespawn>().DespawnAfterSecond = 0.2f;
        return prefab;
    }

    /// <summary>An interactable prop: a building on the interact layer with its shop component.</summary>
    private static T Interactable<T>(PropManager props, EPropId id) where T : Interactable
    {
        var prefab = Engine.Prefab(id.ToString());
        prefab.layer = (int)ELayer.PlayerInteract;
        prefab.AddComponent<BoxCollider2D>().size = new Vector2(2, 2);
        var building = prefab.AddComponent<Building>();
        building.id = id;
        props.idPropDict[id] = building;
        var shop = prefab.AddComponent<T>();
        shop.interactImgs = new List<Sprite>();
        return shop;
    }

    private static GameObject Child(GameObject parent, string name, params Type[] components)
    {
        var go = new GameObject(name, components);
        go.transform.SetParent(parent.transform, false);
        return go;
    }
}
