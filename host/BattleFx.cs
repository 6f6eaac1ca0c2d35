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
        // The land tilemap of a land prefab is a trigger on the Land layer (LandManager.IsOnLand asks the physics for
        // it; a place skill is cast where it overlaps the land).
        var land = (GameObject)Engine.LoadAsset("Assets/Prefabs/Res/Lands/sea/land_sea_0.prefab", typeof(GameObject));
        land.transform.Find("land").gameObject.AddComponent<UnityEngine.Tilemaps.TilemapCollider2D>().isTrigger = true;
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

        // BuffManager's buff table: what a cast, a weather or a treasure adds (values are each buff's defaults).
        template("BuffManager").GetComponent<BuffManager>().BuffDict = new Dictionary<EBuffId, FBuff>
        {
            [EBuffId.basebf_moveSpdMod] = new FBuff { id = EBuffId.basebf_moveSpdMod, val = 0.5f, duration = 2, stackType = FBuff.StackType.keepLonger },
            [EBuffId.basebf_sandStorm] = new FBuff { id = EBuffId.basebf_sandStorm, val = 0.05f, duration = 3, interval = 1, stackType = FBuff.StackType.keepLonger },
            [EBuffId.dbf_poison] = new FBuff { id = EBuffId.dbf_poison, val = 0.5f, duration = 3, interval = 1, stackType = FBuff.StackType.keepLonger },
            [EBuffId.bf_invincible] = new FBuff { id = EBuffId.bf_invincible, duration = 1 },
        };

        // The skills (SkillManager.SkillDict). The first team's skill: a thunder storm placed on the land, striking
        // what stands in its 3×3 range for a second, then cooling down; its upgrades shorten the cooldown, widen the
        // range and strengthen the strikes.
        var skills = template("SkillManager").GetComponent<SkillManager>().SkillDict;
        skills[ESkillId.ps_plsThunder] = new PlayerSkillPlaceSkill
        {
            coolDown = new ModableValue { baseValue = 10 }, duration = 1, range = new Vector2(3, 3), interval = 0.25f,
            activeLayer = 1 << 9, // the land tilemaps
            SkillEffects = { new PlayerSkill.PropParamPair { atkProp = Strike("ap_thunder"), atkParam = new FAtkParam { MDamage = 30 } } },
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
        player.AddComponent<AIController>().HitLayers = 1 << 8;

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
        strike.MoveForce = 0;
        strike.MaxTargetNum = 99;
        strike.bAtkPropChild = false;
        strike.bPointToTarget = false;
        strike.AtkPropBuffInfoList.Add(new FBuffOvrdInfo { id = EBuffId.basebf_moveSpdMod }); // the shock slows what it hits
        prefab.AddComponent<AutoDespawn>().DespawnAfterSecond = 0.2f;
        return prefab;
    }

    private static GameObject Child(GameObject parent, string name, params Type[] components)
    {
        var go = new GameObject(name, components);
        go.transform.SetParent(parent.transform, false);
        return go;
    }
}
