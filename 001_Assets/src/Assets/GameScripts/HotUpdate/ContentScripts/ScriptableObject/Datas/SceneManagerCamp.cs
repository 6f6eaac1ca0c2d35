/*
 * Runs the camp scene: Start loads saved camp data in a fixed order, shows or hides buildings,
 * builds the land graphs and cell tags, spawns up to three NPCs, then reseeds Random with a value
 * it drew before loading. Update adds unscaled time to a counter. On pause, on destroy, and before
 * logout or return to title, that time is added to the play-time totals, a save upload is
 * requested, and the counter is reset. Once the logout, logoff or return-title handlers set
 * _willLogout, later pause and destroy calls neither add time nor upload. Event listeners
 * registered in Awake are disposed in OnDestroy.
 */
using System.Collections.Generic;
using Builtin.Common.Framework;
using I2.Loc;
using Proxima;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Events;

public class SceneManagerCamp : GameSceneManager {
    public Vector3 CenterLandPos;
    /// <summary>
    /// Its size is cast to int for the cell tag grid, so fractions truncate: a size of 20.7 by 15
    /// gives a 20 by 15 grid.
    /// </summary>
    public Bounds worldBound = new(Vector2.zero, Vector2.zero);

    public Vector3 LandSize = new(5, 5);

    [HideInInspector]
    public List<Vector3> AllAvailLandPos = new();

    [HideInInspector]
    public FMission selectMission;

    [HideInInspector]
    public UnityAction OnEnterCamp;

    [HideInInspector]
    public UnityAction OnExitCamp;

    /// <summary>
    /// Static and shared by every instance. UpdateCampLand shows only buildings whose id is listed
    /// here, and Logout clears it, after which every building is hidden until entries are added
    /// again.
    /// </summary>
    public static List<EPropId> CampBuildingList = new() {
        EPropId.cst_missionHub
    };

    /// <summary>
    /// Seconds spent in camp since the last flush. Each flush resets it to 0 so the same time is
    /// never added to the totals twice.
    /// </summary>
    protected float startSceneTime = 0;

    /// <summary>
    /// Set by the logout, logoff and return-title handlers so that OnDestroy, UploadSave and
    /// OnApplicationPause do not flush again.
    /// </summary>
    private bool _willLogout;

    private EventGroup _eventGroup;
    protected override void Awake() {
        base.Awake();
        _eventGroup = new EventGroup();
        _eventGroup.AddListener<Events.BeforeLogout>(OnBeforeLogout);
        _eventGroup.AddListener<Events.BeforeLogoff>(OnBeforeLogoff);
        _eventGroup.AddListener<Events.BeforeReturnTitle>(OnBeforeReturnTitle);
    }

    private void Start() {
        // Drawn before loading and passed to Random.InitState once loading finishes. After that,
        // UnityEngine.Random follows from this value, not from how many random calls the loading
        // steps made.
        var state = Random.Range(-10000, 10000);
        GameManager.Instance.LoadCampBd();
        UpdateCampLand();
        LandManager.Instance.SetupGraphsTGS(worldBound, false);

        for (var i = 0; i < LandManager.Instance.transform.childCount; i++) {
            var child = LandManager.Instance.transform.GetChild(i);
            // Each active Land-layer child needs a child named "wall". Without it, Find returns
            // null and GetComponent throws.
            if (child.gameObject.activeSelf && child.gameObject.layer == (int)ELayer.Land) {
                LandManager.Instance.SetupLandCellTag(child.GetComponent<UnityEngine.Tilemaps.Tilemap>(),
                    child.Find("wall").GetComponent<UnityEngine.Tilemaps.Tilemap>(),
                    CenterLandPos);
                child.Find("wall").gameObject.SetActive(false);

                LandManager.Instance.posLandDict.Add(CenterLandPos, new FLandInfo {
                    CenterPos = CenterLandPos,
                    transform = child
                });
            }
        }


        // Turning the collider off and on makes Unity rebuild its shape from the wall tiles as
        // they now stand, before the graphs are updated.
        LandManager.Instance.WallMap.GetComponent<UnityEngine.Tilemaps.TilemapCollider2D>().enabled = false;
        LandManager.Instance.WallMap.GetComponent<UnityEngine.Tilemaps.TilemapCollider2D>().enabled = true;

        LandManager.Instance.UpdateGraphs(worldBound, false);
        // With worldBound centered at (0,0) and sized (40,30), this tags a 40 by 30 grid whose
        // offset is (-20,-15) plus CenterLandPos.
        LandManager.Instance.UpdateTGSCellTag(worldBound.center, (int)worldBound.size.x, (int)worldBound.size.y,
            -worldBound.extents + CenterLandPos);

        // Set only after the graphs and cell tags are built.
        LandManager.Instance.initCompleted = true;

        GameManager.Instance.LoadUnlockedNPC();

        SpawnNpcInCamp();

        GameManager.Instance.LoadBestAdvanceClearInfo();
        GameManager.Instance.LoadTreasure();
        GameManager.Instance.LoadPlayerUpgrade();
        GameManager.Instance.LoadTeamInfo();
        GameManager.Instance.LoadUnlockedEnemyList();
        GameManager.Instance.LoadInstallationDict();
        GameManager.Instance.LoadUnlockedBtSvList();
        GameManager.Instance.LoadCampSceneList();
        GameManager.Instance.LoadSeenCutsceneList();
        // Cleared only after every load call above has run.
        GameManager.Instance.dataLoading = false;
        Random.InitState(state);
        GetComponent<AudioComponent>()?.PlayAudio(AudioManager.AudioType.st_music);
        GameManager.Instance.AnalyticsTrackUserSetting();
        var mainCam = Camera.main;
        if (mainCam && mainCam.GetComponent<OffScreenParticleCamera>() == null) {
            mainCam.gameObject.AddComponent<OffScreenParticleCamera>();
        }

        SingletonClass<RedNoteMgr>.instance.StartUp();
        SingletonClass<RedNoteMgr>.instance.InitCampRedNoteRelation();

        GameManager.Instance.LoadPopEvaluatePanel();

        // The panel starts only if it has not popped before, x is at least 2 and no guide is
        // running. The PopEvaluatePanel flag is read after LoadPopEvaluatePanel has run.
        var maxHeight = AdvanceManager.maxEncounterAdvanceLv.Value.x;
        if (!GameManager.Instance.PopEvaluatePanel && maxHeight >= 2 && !GameManager.Instance.IsGuiding()) {
            UIManager.Instance.EvaluatePanel.Startup();
        }

        AdvanceManager.Instance.LoadAllInfinityAdvanceSceneManagerDictData();
    }

    private void Update() {
        startSceneTime += Time.unscaledDeltaTime;
    }

    /// <summary>
    /// Listeners are removed first so no logout event reaches this destroyed object. If a logout
    /// handler already flushed, no second upload is made.
    /// </summary>
    protected virtual void OnDestroy() {
        _eventGroup.Dispose();

        if (_willLogout) {
            return;
        }

        UploadSave();
    }

    /// <summary>
    /// Skipped when GameManager no longer exists. The upload is always tagged with the OnDestroy
    /// name, whichever caller runs it.
    /// </summary>
    public void UploadSave() {
        if (_willLogout) {
            return;
        }

        if (GameManager.Instance) {
            GameManager.Instance.TotalPlayTime.Value += startSceneTime;
            GameManager.Instance.CampStayTime.Value += startSceneTime;
            GameManager.Instance.AnalyticsTrackUserSetting();
            SdkManager.UploadSaveToServer(nameof(SceneManagerCamp) + "." + nameof(OnDestroy), -1L);
            startSceneTime = 0;
        }
    }

    /// <summary>
    /// Flushes only when pausing; resuming does nothing.
    /// </summary>
    protected virtual void OnApplicationPause(bool pause) {
        if (_willLogout) {
            return;
        }

        if (pause) {
            GameManager.Instance.TotalPlayTime.Value += startSceneTime;
            GameManager.Instance.CampStayTime.Value += startSceneTime;
            SdkManager.UploadSaveToServer(nameof(SceneManagerCamp) + "." + nameof(OnApplicationPause), -1L);
            GameManager.Instance.AnalyticsTrackUserSetting();
            startSceneTime = 0;
        }
    }

    /// <summary>
    /// The SaveEx callback is added before the upload starts. That callback completes the logout
    /// and hides the loading screen, so the logout waits for the save callback.
    /// </summary>
    private void OnBeforeLogout(Events.BeforeLogout beforeLogout) {
        Loading.Show();
        SaveEx.AddCallback(() => {
            beforeLogout.SetResult(true);
            Loading.Hide();
        });
        GameManager.Instance.TotalPlayTime.Value += startSceneTime;
        GameManager.Instance.CampStayTime.Value += startSceneTime;
        SdkManager.UploadSaveToServer(nameof(SceneManagerCamp) + "." + nameof(OnDestroy), -1L);
        GameManager.Instance.AnalyticsTrackUserSetting();
        startSceneTime = 0;
        _willLogout = true;
    }

    /// <summary>
    /// Unlike logout, this adds no time and uploads nothing, so the time counted since the last
    /// flush is not added.
    /// </summary>
    private void OnBeforeLogoff(Events.BeforeLogoff beforeLogoff) {
        Loading.Show();
        _willLogout = true;
        beforeLogoff.SetResult(true);
        Loading.Hide();
    }

    private void OnBeforeReturnTitle(Events.BeforeReturnTitle beforeReturnTitle) {
        Loading.Show();
        SaveEx.AddCallback(() => {
            beforeReturnTitle.SetResult(true);
            Loading.Hide();
        });

        GameManager.Instance.TotalPlayTime.Value += startSceneTime;
        GameManager.Instance.CampStayTime.Value += startSceneTime;
        SdkManager.UploadSaveToServer(nameof(SceneManagerCamp) + "." + nameof(OnDestroy), -1L);
        GameManager.Instance.AnalyticsTrackUserSetting();
        startSceneTime = 0;
        _willLogout = true;
    }

    protected override void OnTransitionInComplete() {
        base.OnTransitionInComplete();
        OnEnterCamp?.Invoke();
    }

    /// <summary>
    /// Registers this object as the camp manager and clears the tower-defense reference. Arriving
    /// from the tutorial also sends the event that loads all interactables.
    /// </summary>
    public override void SetupScene(GameSceneManager inScene) {
        base.SetupScene(inScene);
        GameManager.Instance.SceneManager_TD = null;
        GameManager.Instance.SceneManager_CMP = this;
        if (inScene is SceneManagerTutorial) {
            TEngine.GameEvent.Send(EventIds.event_loadAllInteractable);
        }
    }

    /// <summary>
    /// get camp building by BuildingId in hierarchy
    /// </summary>
    public Transform GetCampBuilding(EPropId bdId) {
        // Searches only the direct children of "Buildings" and returns the first with a matching
        // id, or null.
        var buildings = UnityExtension.FindDeepChild(LandManager.Instance.transform, "Buildings");
        for (var i = 0; i < buildings.childCount; i++) {
            var child = buildings.GetChild(i);
            var bd = child.GetComponent<Building>();
            if (bd && bd.id == bdId) {
                return child;
            }
        }

        return null;
    }

    /// <summary>
    /// 在营地上刷新所有建筑的状态
    /// </summary>
    public void UpdateCampLand() {
        if (LandManager.Instance == null) {
            return;
        }

        var buildingsTrans = UnityExtension.FindDeepChild(LandManager.Instance.transform, "Buildings");
        for (var i = 0; i < buildingsTrans.childCount; i++) {
            var childTrans = buildingsTrans.GetChild(i);
            var bd = childTrans.GetComponent<Building>();
            if (bd) {
                // cst_missionHub is shown because it is listed. Any unlisted id is hidden, and
                // cst_postman is hidden under the B test even if listed.
                var canShow = CampBuildingList.Contains(bd.id);
                if (bd.id == EPropId.cst_postman) {
                    //根据AB测试需求, 邮箱建筑屏蔽掉, 仅留下默认邮箱内容
                    if (SdkManager.IsBTest()) {
                        canShow = false;
                    }
                }

                bd.gameObject.SetActive(canShow);

                var sp = childTrans.GetComponentInChildren<SpriteRenderer>(true);
                if (sp) {
                    sp.enabled = canShow;
                }

                // Inactive children are searched too. Each building must have an Interactable
                // child, or this line throws.
                childTrans.GetComponentInChildren<Interactable>(true).canInteract = canShow;
                childTrans.GetComponentInChildren<SkeletonAnimation>(true)?.gameObject.SetActive(canShow);
                UnityExtension.FindDeepChild(childTrans, "Canvas")?.gameObject.SetActive(canShow);
            }
        }

        RefreshAvailLandPos();
    }

    /// <summary>
    /// AddRange copies the positions before the pooled list is handed back, so AllAvailLandPos
    /// keeps them.
    /// </summary>
    public void RefreshAvailLandPos() {
        AllAvailLandPos.Clear();
        foreach (var pair in LandManager.Instance.posLandDict) {
            var list = LandManager.Instance.GetAllAvailableLandPosNonAlloc(pair.Value, true);
            AllAvailLandPos.AddRange(list);
            LandManager.Instance.ReleaseGetAllAvailableLandPos(list);
        }
    }

    /// <summary>
    /// Collects every preset whose requirement is met, then removes random ids and random NPC
    /// points so neither repeats. There must be at least as many NPC points as spawns.
    /// </summary>
    public void SpawnNpcInCamp() {
        var spawnCount = 3;

        var tempUnlockedList = new List<EPropId>();
        foreach (var pair in NpcManager.Instance.NPCPresetDict) {
            if (pair.Value.require.IsSatisfied()) {
                tempUnlockedList.AddNew(pair.Key);
            }
        }

        NpcManager.Instance.UnlockedNPC.AddNew(EPropId.npc_assistant);

        if (CampBuildingList.Contains(EPropId.cst_decorationMan)) {
            NpcManager.Instance.UnlockedNPC.AddNew(EPropId.npc_penguin);
        }

        var tempNpcPointList = new List<Vector2>();
        var npcs = UnityExtension.FindDeepChild(LandManager.Instance.transform, "NPCs");
        for (var i = 0; i < npcs.childCount; i++) {
            var child = npcs.GetChild(i);
            tempNpcPointList.AddNew(child.transform.position);
        }

        var listCount = tempUnlockedList.Count;
        // Spawns min(unlocked, 3): 5 unlocked presets give 3 NPCs, 2 give 2. A missing prefab
        // still uses up its id and point.
        for (var i = 0; i < (listCount > spawnCount ? spawnCount : listCount); i++) {
            var id = tempUnlockedList.RemoveRandom();
            var pos = tempNpcPointList.RemoveRandom();
            var prefab = PropManager.GetPropGO(id);
            if (prefab == null) {
                continue;
            }

            var go = GameManager.Instance.Spawn(prefab, pos);
            var npc = go.GetComponent<NPC>();

            // Each spawned NPC is added to the unlocked list and saved right away.
            NpcManager.Instance.UnlockedNPC.AddNew(id);
            GameManager.Instance.SaveUnlockedNPC();
        }
    }

    protected override void OnTransitionOutBegin() {
        base.OnTransitionOutBegin();
        OnExitCamp?.Invoke();
    }
    
    /// <summary>
    /// Empties the shared building list, which hides every building on the next UpdateCampLand.
    /// </summary>
    public static void Logout() {
        CampBuildingList.Clear();
    }
}
