using System.Collections.Generic;
using UnityEngine;

// Shared battle setup for the BattleA (and BattleB) tests: the managers a battle scene holds, built from the real
// classes as the persistent-manager prefabs and the battle scene would hold them, and units made as prefabs would be.
public static class BattleFixture
{
    /// <summary>Clean engine plus GameManager, CutsceneManager and PlayerController (what every unit's OnEnable reaches).</summary>
    public static readonly List<string> Errors = new List<string>();

    public static GameManager Managers()
    {
        Engine.Reset();
        Application.logMessageReceived -= Record;
        Application.logMessageReceived += Record;
        Errors.Clear();
        new GameObject("Pool").AddComponent<PathologicalGames.SpawnPool>().poolName = "Pool";
        var gm = new GameObject("GameManager").AddComponent<GameManager>();
        var loading = Engine.Prefab("Loading");
        loading.AddComponent<Loading>();
        Engine.RegisterAsset("Assets/Prefabs/Others/Loading.prefab", loading);
        var cutscene = new GameObject("CutsceneManager");
        new GameObject("VCam", typeof(Cinemachine.CinemachineVirtualCamera), typeof(Cinemachine.CinemachineTargetGroup)).transform.SetParent(cutscene.transform);
        cutscene.AddComponent<CutsceneManager>();
        // Player input is not driven here: the controller wakes (its Instance is used by every HP bar) but does not tick.
        new GameObject("PlayerController").AddComponent<PlayerController>().enabled = false;
        return gm;
    }

    /// <summary>An AI unit as a prefab holds it: the requirement→action table set before Awake.</summary>
    public static AIController Unit(string name, Vector3 pos, params FActionRequireInfo[] table)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        go.transform.position = pos;
        var ai = go.AddComponent<AIController>();
        ai.ActionRequirementList = new List<FActionRequireInfo>(table);
        go.SetActive(true);
        return ai;
    }

    static void Record(string text, string stack, LogType type)
    {
        if (type == LogType.Error || type == LogType.Exception) Errors.Add(text + "\n" + stack);
    }

    /// <summary>A Spine skeleton (JSON export) with an attack animation firing "shoot" at 0.1 s.</summary>
    public static Spine.Unity.SkeletonAnimation Skeleton(GameObject owner, float atkLength = 0.3f)
    {
        var go = new GameObject("skeleton");
        go.transform.SetParent(owner.transform, false);
        var data = ScriptableObject.CreateInstance<Spine.Unity.SkeletonDataAsset>();
        data.skeletonJSON = new TextAsset("{\"events\":{\"shoot\":{}},\"animations\":{\"idle\":{\"bones\":{}},\"run\":{},"
            + "\"atk\":{\"events\":[{\"time\":0.1,\"name\":\"shoot\"},{\"time\":" + atkLength + ",\"name\":\"end\"}]}}}");
        var anim = go.AddComponent<Spine.Unity.SkeletonAnimation>();
        anim.skeletonDataAsset = data;
        return anim;
    }

    /// <summary>A target on the given layer: trigger box collider, HP and an optional Prop of the given id.</summary>
    public static HPComponent Target(string name, Vector3 pos, int layer, float hp)
    {
        var go = new GameObject(name) { layer = layer };
        go.SetActive(false);
        go.transform.position = pos;
        go.AddComponent<Rigidbody2D>();
        go.AddComponent<BoxCollider2D>().size = Vector2.one;
        var hpComp = go.AddComponent<HPComponent>();
        hpComp.MaxHP = hp;
        go.SetActive(true);
        return hpComp;
    }

    public static FActionRequireInfo Row(AIRequirement[] requirements, params AIAction[] actions) =>
        new FActionRequireInfo { requirements = requirements, actions = actions };
}
