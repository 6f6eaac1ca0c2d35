using UnityEngine;

// Shared setup for the battle rule tests: a clean engine with the managers a battle scene holds (built from the real
// classes as the persistent prefabs would hold them), and props made as their prefabs would be (fields set before Awake).
public static class BattleRulesFixture
{
    public static GameManager Managers()
    {
        Engine.Reset();
        new GameObject("Pool").AddComponent<PathologicalGames.SpawnPool>().poolName = "Pool";
        var gm = new GameObject("GameManager").AddComponent<GameManager>();
        var loading = Engine.Prefab("Loading");
        loading.AddComponent<Loading>();
        Engine.RegisterAsset("Assets/Prefabs/Others/Loading.prefab", loading);
        var cutscene = new GameObject("CutsceneManager");
        new GameObject("VCam", typeof(Cinemachine.CinemachineVirtualCamera), typeof(Cinemachine.CinemachineTargetGroup)).transform.SetParent(cutscene.transform);
        cutscene.AddComponent<CutsceneManager>();
        new GameObject("PlayerController").AddComponent<PlayerController>().enabled = false;   // woken, input not ticked
        new GameObject("UIManager").AddComponent<UIManager>();     // no world canvas: no bars or buff icons
        return gm;
    }

    /// <summary>An inactive object: add components, set their inspector fields, then SetActive(true).</summary>
    public static GameObject Prefab(string name, Vector3 pos = default)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        go.transform.position = pos;
        return go;
    }

    /// <summary>A unit with HP and buffs (the components every battle prop carries).</summary>
    public static HPComponent Unit(string name, float maxHp, Vector3 pos = default)
    {
        var go = Prefab(name, pos);
        var hp = go.AddComponent<HPComponent>();
        hp.MaxHP = maxHp;
        hp.bHideSlider = true;
        go.AddComponent<BuffComponent>();
        go.SetActive(true);
        return hp;
    }

    public static FHitInfo Hit(float dmg, Transform to, float mDmg = 0) =>
        new FHitInfo { atkParam = new FAtkParam { Damage = dmg, MDamage = mDmg }, reciever = to };
}
