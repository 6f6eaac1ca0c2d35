using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// Shared battle setup for the BattleA (and BattleB) tests: the managers a battle scene holds, built from the real
// classes as the persistent-manager prefabs and the battle scene would hold them, and units made as prefabs would be.
public static class BattleFixture
{
    public const int EnemyLayer = 9;
    /// <summary>Errors and exceptions logged since Managers() (a test asserts it stays empty).</summary>
    public static readonly List<string> Errors = new List<string>();

    /// <summary>
    /// Clean engine plus the managers every unit reaches: spawn pool, GameManager (+PropManager), UIManager with its
    /// world canvas and bar prefabs, CutsceneManager, BuildManager, LandManager (grid, Wall, Bound, BG), PlayerController.
    /// </summary>
    public static GameManager Managers()
    {
        Engine.Reset();
        Application.logMessageReceived -= Record;
        Application.logMessageReceived += Record;
        Errors.Clear();
        new GameObject("Pool").AddComponent<PathologicalGames.SpawnPool>().poolName = "Pool";
        var gmObject = new GameObject("GameManager");
        var gm = gmObject.AddComponent<GameManager>();
        gm.extraDrawCount = new InstantlySaveLoadValue<int>("extraDrawCount");   // held by the GameManager prefab
        var props = gmObject.AddComponent<PropManager>();
        props.idPropDict = new Dictionary<EPropId, Prop>();
        props.idPropPathDict = new Dictionary<EPropId, string>();
        var loading = Engine.Prefab("Loading");
        loading.AddComponent<Loading>();
        Engine.RegisterAsset("Assets/Prefabs/Others/Loading.prefab", loading);
        // UIManager with its world canvas and the HP-bar / buff-icon prefabs every unit asks it for
        var ui = new GameObject("UIManager");
        ui.SetActive(false);
        var um = ui.AddComponent<UIManager>();
        um.WorldUICanvas = (RectTransform)new GameObject("UIWorldCanvas_UI", typeof(RectTransform), typeof(Canvas)).transform;
        var slider = Engine.Prefab("UISlider");
        slider.AddComponent<RectTransform>();
        var bar = Child(Child(slider, "bg"), "bar");
        bar.AddComponent<Image>();
        var info = Child(slider, "info");
        var sliderComp = slider.AddComponent<UISlider>();
        sliderComp.detailInfo = info.AddComponent<Text>();
        um.UISliderPrefab = sliderComp;
        var buffIcons = Engine.Prefab("UIBuffIndicator");
        buffIcons.AddComponent<RectTransform>();
        um.UIBuffIndicatorPrefab = buffIcons.AddComponent<UIBuffIndicator>();
        var progress = Engine.Prefab("UICraftProgress");
        progress.AddComponent<RectTransform>();
        Child(progress, "DetailText").AddComponent<Text>();
        Child(progress, "Bar").AddComponent<Image>();
        Child(progress, "Image").AddComponent<Image>();
        um.UICraftProgressPrefab = progress.AddComponent<UICraftProgress>();
        ui.SetActive(true);
        var cutscene = new GameObject("CutsceneManager");
        new GameObject("VCam", typeof(Cinemachine.CinemachineVirtualCamera), typeof(Cinemachine.CinemachineTargetGroup)).transform.SetParent(cutscene.transform);
        cutscene.AddComponent<CutsceneManager>();
        new GameObject("BuildManager").AddComponent<BuildManager>();
        var land = new GameObject("LandManager", typeof(Grid));
        new GameObject("Wall", typeof(UnityEngine.Tilemaps.Tilemap), typeof(UnityEngine.Tilemaps.TilemapCollider2D)).transform.SetParent(land.transform);
        new GameObject("Bound").transform.SetParent(land.transform);
        var bg = new GameObject("BG", typeof(SpriteRenderer));
        bg.transform.SetParent(land.transform);
        bg.GetComponent<SpriteRenderer>().sharedMaterial = new Material((Shader)null);   // the sea backdrop material
        land.AddComponent<LandManager>();
        // Player input is not driven here: the controller wakes (its Instance is used by every HP bar) but does not tick.
        new GameObject("PlayerController").AddComponent<PlayerController>().enabled = false;
        return gm;
    }

    /// <summary>
    /// The battle scene manager as GameManager holds it once a level is entered (SetupScene), kept dormant: its
    /// Start builds a whole level, which these tests of single parts do not need.
    /// </summary>
    public static SceneManagerBattle DormantBattleScene()
    {
        var go = new GameObject("SceneManagerBattle");
        go.SetActive(false);
        var scene = go.AddComponent<SceneManagerBattle>();
        GameManager.Instance.SceneManager_TD = scene;
        return scene;
    }

    /// <summary>An AI unit as a prefab holds it: Prop, HP, the requirement→action table set before Awake.</summary>
    public static AIController Unit(string name, Vector3 pos, params FActionRequireInfo[] table) => Unit(name, pos, false, new System.Type[0], table);
    public static AIController Unit(string name, Vector3 pos, bool skeleton, params FActionRequireInfo[] table) => Unit(name, pos, skeleton, new System.Type[0], table);
    public static System.Type[] Components(params System.Type[] types) => types;

    /// <summary>extra: the card components the prefab holds after its AIController (they read its table in Awake).</summary>
    public static AIController Unit(string name, Vector3 pos, bool skeleton, System.Type[] extra, params FActionRequireInfo[] table)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        go.transform.position = pos;
        go.AddComponent<Prop>();
        go.AddComponent<HPComponent>().MaxHP = 100;
        if (skeleton) Skeleton(go);
        var ai = AI(go, table);
        foreach (var type in extra) if (!go.GetComponent(type)) go.AddComponent(type);
        go.SetActive(true);
        return ai;
    }

    /// <summary>Adds the AIController with its table to an inactive object (the caller activates it).</summary>
    public static AIController AI(GameObject inactive, params FActionRequireInfo[] table)
    {
        var ai = inactive.AddComponent<AIController>();
        ai.ActionRequirementList = new List<FActionRequireInfo>(table);
        return ai;
    }

    static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        go.AddComponent<RectTransform>();
        return go;
    }

    static void Record(string text, string stack, LogType type)
    {
        if (type == LogType.Error || type == LogType.Exception) Errors.Add(text + "\n" + stack);
    }

    /// <summary>A Spine skeleton (JSON export) with an attack animation firing "shoot" at 0.1 s.</summary>
    public static Spine.Unity.SkeletonAnimation Skeleton(GameObject owner, float atkLength = 0.3f)
    {
        var go = new GameObject("skeleton");
        go.SetActive(false);
        go.transform.SetParent(owner.transform, false);
        var data = ScriptableObject.CreateInstance<Spine.Unity.SkeletonDataAsset>();
        data.skeletonJSON = new TextAsset("{\"events\":{\"shoot\":{}},\"animations\":{\"idle\":{\"bones\":{}},\"run\":{},"
            + "\"atk\":{\"events\":[{\"time\":0.1,\"name\":\"shoot\"},{\"time\":" + atkLength + ",\"name\":\"end\"}]}}}");
        var anim = go.AddComponent<Spine.Unity.SkeletonAnimation>();
        anim.skeletonDataAsset = data;
        go.SetActive(true);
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

    /// <summary>A projectile prefab: trigger collider, rigidbody, AttackProp passing the owner's attack on (×1).</summary>
    public static GameObject Arrow()
    {
        var arrow = Engine.Prefab("arrow");
        arrow.AddComponent<Rigidbody2D>();
        arrow.AddComponent<CircleCollider2D>().isTrigger = true;
        arrow.AddComponent<AttackProp>().AtkPrm = new FAtkParam(1);
        return arrow;
    }

    /// <summary>A tower as its prefab holds it: no target → search the hit layers; a target → the given attack.</summary>
    public static AIController Tower(string name, Vector3 pos, AIAction attack)
    {
        var tower = Unit(name, pos, skeleton: true,
            Row(new AIRequirement[] { new AIRequireNoTarget() }, new AIActionSearchTarget()),
            Row(new AIRequirement[] { new AIRequireNoTarget { bOpposite = true } }, attack));
        tower.HitLayers = 1 << EnemyLayer;
        tower.AtkRange = new Vector3(8, 8, 0);
        tower.BaseAtk = 20;
        return tower;
    }

    /// <summary>The program's prop table (PropInfo.asset), read fresh.</summary>
    public static void PropTable() => ShippedPropTable.Use();

    /// <summary>A prop prefab registered with PropManager under its id (T: Building, Servant, Prop...).</summary>
    public static T PropPrefab<T>(EPropId id) where T : Prop
    {
        var prefab = Engine.Prefab(id.ToString());
        var prop = prefab.AddComponent<T>();
        prop.id = id;
        PropManager.Instance.idPropDict[id] = prop;
        return prop;
    }

    public static void Done() => PropManager.autoReimport = false;

    public static FActionRequireInfo Row(AIRequirement[] requirements, params AIAction[] actions) =>
        new FActionRequireInfo { requirements = requirements, actions = actions };
}
