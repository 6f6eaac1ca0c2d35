using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The first encounter's tutorial battle (SceneManagerTutorial), which a first-time player reaches after the story: its
/// battle manager prefab on a level of its own, the enemies and card shops it spawns, the assistant's portraits.
/// Scenes.cs calls these hooks while it builds the start's assets and the managers' prefabs.
/// </summary>
public static class Tutorial
{
    /// <summary>Encounter 0's battle manager prefab (AdvanceManager's path list for encounter 0).</summary>
    public const string Manager = "Assets/Prefabs/SceneManager/Encounter/sea_td_tutorial.prefab";
    const string Props = "Assets/Prefabs/Res/Props/";

    /// <summary>
    /// The tutorial's battle manager: the first encounter's waves on lands laid in a row from the home land to the right
    /// (three to build on, the first wave's beyond them, the next two above and below the third), with the level's road
    /// blocks on the crabs' way at (7.5, ±1), for the player to remove, and at (22.5, ±1). No cards are dealt: the
    /// tutorial hands the warriors' barracks itself.
    /// </summary>
    public static void Register()
    {
        var prefab = Engine.Prefab("SceneManagerTutorial");
        var preset = BattleLevel.LevelPreset();
        var manager = (SceneManagerTowerDefense)BattleLevel.ManagerOn(prefab, "SceneManagerTutorial", preset,
            ("InitMajorCardNum", 0));
        FLandInfo Land(int id, float x, float y, params Vector3[] roadBlocks) => new()
        {
            id = id, CenterPos = new Vector3(x, y), landPrefab = manager.LandPrefabsList[1], bNoBarrier = true,
            PosPropDict = roadBlocks.ToDictionary(p => p - new Vector3(x, y), _ => EPropId.pi_roadBlock_n),
        };
        preset.landGenerator.presetLands = new List<FLandInfo>
        {
            Land(1, 6.5f, 0.5f, new Vector3(7.5f, 1), new Vector3(7.5f, -1)), Land(2, 12.5f, 0.5f), Land(3, 18.5f, 0.5f),
            Land(4, 24.5f, 0.5f, new Vector3(22.5f, 1), new Vector3(22.5f, -1)), Land(5, 18.5f, 6.5f), Land(6, 18.5f, -5.5f),
        };
        preset.waveLandCountDict[0] = 3;
        Engine.RegisterAsset(Manager, prefab);

        // The team choice a battle opens when the player holds more teams than it asks for (the tutorial waits until
        // it is closed): two team buttons with their names.
        var teams = Engine.Prefab("UITeamSelectPanel");
        teams.AddComponent<RectTransform>();
        var panel = teams.AddComponent<UITeamSelectPanel>();
        for (var i = 0; i < 2; i++)
        {
            var btn = new GameObject("teamBtn" + i, typeof(RectTransform), typeof(Image), typeof(Button));
            btn.transform.SetParent(teams.transform, false);
            panel.teamBtns.Add(btn.GetComponent<Button>());
            var name = new GameObject("name", typeof(RectTransform), typeof(Text));
            name.transform.SetParent(btn.transform, false);
            panel.teamNameTxts.Add(name.GetComponent<Text>());
        }
        Engine.RegisterAsset(UITeamSelectPanel.path, teams);
    }

    /// <summary>
    /// What the managers' prefabs hold for it: the shrimps and puffers it spawns (the
    /// level's crab under their ids), its card shop (the cards it sets), the assistant's portraits the
    /// dialogs name (a blank skeleton with its idle animation).
    /// </summary>
    public static void Managers(Func<string, GameObject> template)
    {
        var props = template("GameManager").GetComponent<PropManager>();
        foreach (var id in new[] { EPropId.enm_sea_shrimp_i, EPropId.enm_sea_tetraodonMelee_i })
            BattleLevel.Prefab(props, $"{Props}Enemy/{id}.prefab", BattleLevel.EnemyPrefab(id));
        BattleFx.Interactable<MajorShop>(props, EPropId.itr_majorBdShop_tuto).choiceNum = 2;
        var portraits = template("CutsceneManager").GetComponent<CutsceneManager>().dialogPortraitData;
        foreach (var id in new[] { EPortraitId.assisitNormal, EPortraitId.assisitSad, EPortraitId.assisitSmile, EPortraitId.assisitSurprise,
                     EPortraitId.assisitThinking, EPortraitId.assistAstounded, EPortraitId.assistAstounded2 })
        {
            var skeleton = ScriptableObject.CreateInstance<Spine.Unity.SkeletonDataAsset>();
            skeleton.skeletonJSON = new TextAsset("{\"animations\":{\"idle\":{}}}");
            portraits[id.ToString()] = new CutsceneManager.PortraitData { skeletonAsset = skeleton, animName = "idle", loop = true };
        }
    }
}
