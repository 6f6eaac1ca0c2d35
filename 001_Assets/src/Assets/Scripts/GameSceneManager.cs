/*
 * Drives scene changes through a transit panel animation. ChangeScene on the outgoing manager,
 * which is kept across loads by DontDestroyOnLoad, picks and instantiates a transit panel and
 * plays its out animation. It starts the async load either at once or, when waitAnimPlayEnd is
 * set, after that animation ends. When the load completes, each other GameSceneManager found gets
 * SetupScene with the outgoing manager. That call takes over the tower-defense event delegates,
 * swaps in the matching panel, waits for land initialisation, plays the transit in and destroys
 * the outgoing manager. OnTransitionInComplete then restores interaction and clears the loading
 * flag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using MEC;
using Cinemachine;
using TEngine;
using System;
using System.Linq;
using Builtin.Log;
using Debug = UnityEngine.Debug;
using DG.Tweening;
using Extensions;
using Framework.Resource;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using Object = UnityEngine.Object;

public class GameSceneManager : SerializedMonoBehaviour
{
    /// <summary>
    /// Serialized scene id. When it is left at none, thisScene fills it from the active scene's
    /// name on first read and keeps it.
    /// </summary>
    [SerializeField]
    protected EScene _thisScene = EScene.none;

    /// <summary>
    /// 遊戲接下來要跳轉的場景名稱
    /// </summary>
    [HideInInspector]
    public EScene loadScene = EScene.none;
    /// <summary>
    /// 當下場景的名稱
    /// </summary>
    public EScene thisScene
    {
        get
        {
            if (_thisScene == EScene.none)
                Enum.TryParse(SceneManager.GetActiveScene().name, out _thisScene);
            return _thisScene;
        }
    }

    /// <summary>
    /// The stage is the scene id text before its first underscore, so camp_default parses the text
    /// camp as an EStage.
    /// </summary>
    public EStage thisStage
    {
        get
        {
            var stage = EStage.none;
            Enum.TryParse(thisScene.ToString().Split('_')[0], out stage);
            return stage;
        }
    }

    /// <summary>
    /// Maps a target scene to the transit panel prefab for that change. ChangeScene reads this
    /// manager's entries on the outgoing side, and SetupScene reads the outgoing manager's entry
    /// for thisScene on the incoming side.
    /// </summary>
    public Dictionary<EScene, UITransitPanel> SceneTransitDict = new Dictionary<EScene, UITransitPanel>();

    protected UITransitPanel _UILoadPanel;
    /// <summary>
    /// Lazily finds the first UITransitPanel among the children, inactive ones included.
    /// ChangeScene and SetupScene overwrite the cached field with a newly instantiated panel.
    /// </summary>
    public UITransitPanel UILoadPanel
    {
        get
        {
            if (gameObject && transform && !_UILoadPanel)
            {
                _UILoadPanel = GetComponentInChildren<UITransitPanel>(true);
            }
            return _UILoadPanel;
        }
    }
    public bool waitAnimPlayEnd = false;

    /// <summary>
    /// 隨機種子
    /// </summary>
    public int Seed = -1;


    /// <summary>
    /// Every subclass except SceneManagerTitle sets G.isEnteredFromOther. The manager has to
    /// outlive its scene until the next scene's WaitAsyncLoading destroys it.
    /// </summary>
    protected virtual void Awake()
    {
        if (GetType() != typeof(SceneManagerTitle))
        {
            G.isEnteredFromOther = true;
        }
        //通常是Title第一次進入時的前置Scene
        DontDestroyOnLoad(this);
    }

    /// <summary>
    /// Detaches this manager's handlers from the panel and from any pending load handle, so they
    /// are not called on a destroyed object.
    /// </summary>
    private void OnDestroy()
    {
        UILoadPanel.OnTransitInComplete = null;
        UILoadPanel.OnTransitOutComplete = null;
        if (UILoadPanel.progressHandle != null)
        {
            UILoadPanel.progressHandle.completed -= LoadSceneComplete;
        }
    }

    //初始化時撥放暗鏡頭的關閉(淡出)
    protected virtual async void OnTransitionOutComplete()
    {
        UILoadPanel.OnTransitOutComplete -= OnTransitionOutComplete;
        if (waitAnimPlayEnd)
        {
            StartLoadingScene();
        }
    }

    /// <summary>
    /// 讀取場景完成
    /// </summary>
    /// <param name="obj"></param>
    protected void LoadSceneComplete(IProgressHandle obj)
    {
        // Clearing the handle means OnDestroy will not detach again. The requesting manager skips
        // itself and hands itself to each other manager now loaded.
        if (UILoadPanel.progressHandle != null)
        {
            UILoadPanel.progressHandle.completed -= LoadSceneComplete;
            UILoadPanel.progressHandle = null;
        }

        var scenes = FindObjectsOfType<GameSceneManager>();
        //刪除舊場景之後，通知各場景自行調整
        foreach (var s in scenes)
        {
            if (s != this) s.SetupScene(this);
        }
    }

    public virtual IEnumerator<float> GameOver(bool gameClear = false)
    {
        // The base version only waits one frame; subclasses override it.
        yield return Timing.WaitForOneFrame;
    }

    /// <summary>
    /// 換場景，然後等待當前場景離開
    /// </summary>
    /// <param name="sceneName"></param>
    public virtual void ChangeScene(EScene sceneName)
    {
        // A change already in progress wins, and later calls are dropped until loadScene returns
        // to none.
        if (loadScene != EScene.none)
            return;

        enabled = false;

        if (GameManager.Instance != null)
        {
            GameManager.Instance.DoTweenCompleteKill();
            GameManager.Instance.loading = true;
        }
        loadScene = sceneName;

        // With no entry for the target, the existing panel is kept and reused for the out
        // transition.
        if (SceneTransitDict.ContainsKey(loadScene))
        {
            //資源回收
            Destroy(UILoadPanel.gameObject);

            // A null entry is filled from any encounter advance scene manager that holds a
            // non-null panel for the target. LazyGet with the path dictionary supplies each key's
            // list, and when several match, the last one found wins.
            if (SceneTransitDict[loadScene] == null)
            {
                Debugger.Warning(name + "is missing scenetrasitdict to " + loadScene, "W");
                foreach (var kv in AdvanceManager.Instance.EncounterAdvanceSceneManagerDict)
                {
                    foreach (var sceneMgr in AdvanceManager.Instance.EncounterAdvanceSceneManagerDict.LazyGet(kv.Key, AdvanceManager.Instance.encounterAdvanceSceneManagerPathDict[kv.Key]))
                    {
                        if (sceneMgr.SceneTransitDict.ContainsKey(loadScene) && sceneMgr.SceneTransitDict[loadScene] != null)
                        {
                            SceneTransitDict[loadScene] = sceneMgr.SceneTransitDict[loadScene];
                        }
                    }
                }
            }

            //轉場過度animation
            if (loadScene.ToString().Contains("camp") && loadScene != EScene.camp_default)
            {
                _UILoadPanel = Instantiate(SceneTransitDict[EScene.camp_default], GetComponentInChildren<Canvas>(true).transform).GetComponent<UITransitPanel>();
            }
            else
            {
                _UILoadPanel = Instantiate(SceneTransitDict[loadScene], GetComponentInChildren<Canvas>(true).transform).GetComponent<UITransitPanel>();
            }
        }

        Debug.Log($"Loading Start~ currentTime:{UnityEngine.Time.time}");

        // Runs on the next frame. Without waitAnimPlayEnd the load starts now and runs alongside
        // the out animation; otherwise OnTransitionOutComplete starts it.
        UpdateEx.NextFrameRun(() =>
        {
            if (!waitAnimPlayEnd)
            {
                StartLoadingScene();
            }

            UILoadPanel.OnTransitOutComplete += OnTransitionOutComplete;
            // Stamps the start time that OnTransitionInComplete uses for its load-time report.
            OnTransitionOutBegin();
            UILoadPanel?.SetTransitOut(true);
        });
    }

    protected async void StartLoadingScene()
    {
        // The asset path is built from the enum name, for example camp_default becomes
        // Assets/Scenes/Main/camp_default.unity, loaded from DefaultPackage.
        var sceneName = "Assets/Scenes/Main/" + loadScene + ".unity";
        UILoadPanel.progressHandle = AssetsLoader.LoadSceneAsyncWithProgress(sceneName, "DefaultPackage");
        UILoadPanel.progressHandle.completed += LoadSceneComplete;
        await UILoadPanel.progressHandle.task;
        // Cleared only after the load task ends, so ChangeScene stays blocked for the whole load.
        loadScene = EScene.none;
    }

    /// <summary>
    /// 轉場中
    /// </summary>
    protected virtual void OnTransitionInComplete()
    {
        UILoadPanel.OnTransitInComplete -= OnTransitionInComplete;
        // Interaction comes back only when no cutscene is running. The announce panel is created
        // now, and the start event follows after a 1 second DelayRun.
        if (!CutsceneManager.Instance || !CutsceneManager.Instance.bOnCutscene)
        {
            PlayerController.Instance.canInteract = true;
        }
        if (GameManager.Instance != null)
            GameManager.Instance.loading = false;
        UIManager.Instance.CreatePanel<UIAnnouncePanel>(UIAnnouncePanel.path);

        UpdateEx.DelayRun(1f, () =>
        {
            GameEvent.Send(EventIds.event_announce_start);
        });

        // Load time is unscaled seconds measured from OnTransitionOutBegin. It is reported only if
        // it lies between 3 and 60, for a random 10 percent, and while fewer than 2 reports were
        // made. For example, a 5 second load with one earlier report has a 10 percent chance.
        if (GameManager.Instance && GameManager.Instance.sceneLoadingTimestamp > 0)
        {
            var loadingTime = Time.unscaledTime - GameManager.Instance.sceneLoadingTimestamp;
            if (loadingTime > 3 && loadingTime < 60 && UnityEngine.Random.value < 0.1f && GameManager.Instance.sceneLoadingReportTimes < 2)
            {
                GameManager.Instance.sceneLoadingReportTimes++;
                GameManager.Instance.OnSceneLoadingReport?.Invoke(loadingTime);
            }
        }

        Debug.Log($"Loading Scene End~ currentTime:{UnityEngine.Time.time}");
    }

    protected virtual void OnTransitionOutBegin()
    {
        if (GameManager.Instance)
        {
            GameManager.Instance.sceneLoadingTimestamp = Time.unscaledTime;
        }
    }

    /// <summary>
    /// 被其他GameSceneManager通知要進行對接設定
    /// </summary>
    /// <param name="inScene">轉入場景的起始設定</param>
    public virtual void SetupScene(GameSceneManager inScene)
    {
        // Interaction stays off until OnTransitionInComplete. Delegates and registration switch at
        // once, while the panel swap and loading wait run next frame on unscaled time and stop if
        // this object is gone.
        PlayerController.Instance.canInteract = false;
        SwitchScene(inScene);

        UpdateEx.NextFrameRun(() =>
        {
            if (!transform) return;
            //轉畫面執行效果
            if (inScene.SceneTransitDict.ContainsKey(thisScene))
            {
                // The outgoing manager's panel for this scene replaces this scene's own panel for
                // the in transition.
                Destroy(UILoadPanel.gameObject);
                //轉環場景轉場效果
                _UILoadPanel = Instantiate(inScene.SceneTransitDict[thisScene], GetComponentInChildren<Canvas>(true).transform).GetComponent<UITransitPanel>();
            }

            Timing.RunCoroutine(WaitAsyncLoading(inScene), Segment.RealtimeUpdate);
            GameEvent.Send(EventIds.event_announce_check);
        }, UpdateEx.UpdateType.Default, UpdateEx.TimeType.Unscaled);
    }

    private void SwitchScene(GameSceneManager inScene)
    {
        // Copies every tower-defense event delegate from the previously registered tower-defense
        // manager to this one, so handlers attached earlier keep firing. It must run before the
        // registration below replaces that reference.
        if (GameManager.Instance && GameManager.Instance.SceneManager_TD && this is SceneManagerTowerDefense)
        {
            (this as SceneManagerTowerDefense).OnGameOver = GameManager.Instance.SceneManager_TD.OnGameOver;
            (this as SceneManagerTowerDefense).OnInitializeSkill = GameManager.Instance.SceneManager_TD.OnInitializeSkill;
            (this as SceneManagerTowerDefense).OnDrawCard = GameManager.Instance.SceneManager_TD.OnDrawCard;
            (this as SceneManagerTowerDefense).OnUseInstallation = GameManager.Instance.SceneManager_TD.OnUseInstallation;
            (this as SceneManagerTowerDefense).OnRecruitMercenary = GameManager.Instance.SceneManager_TD.OnRecruitMercenary;
            (this as SceneManagerTowerDefense).OnUseLastCard = GameManager.Instance.SceneManager_TD.OnUseLastCard;
            (this as SceneManagerTowerDefense).OnGameStart = GameManager.Instance.SceneManager_TD.OnGameStart;
            (this as SceneManagerTowerDefense).OnInteractWithNeutralNPC = GameManager.Instance.SceneManager_TD.OnInteractWithNeutralNPC;
            (this as SceneManagerTowerDefense).OnInitializeDeck = GameManager.Instance.SceneManager_TD.OnInitializeDeck;
            (this as SceneManagerTowerDefense).OnAddCard = GameManager.Instance.SceneManager_TD.OnAddCard;
            (this as SceneManagerTowerDefense).OnAddCardType = GameManager.Instance.SceneManager_TD.OnAddCardType;
            (this as SceneManagerTowerDefense).OnClearAllLvOfEncounterAdvance = GameManager.Instance.SceneManager_TD.OnClearAllLvOfEncounterAdvance;
            (this as SceneManagerTowerDefense).OnBeginFight = GameManager.Instance.SceneManager_TD.OnBeginFight;
            (this as SceneManagerTowerDefense).OnEndFight = GameManager.Instance.SceneManager_TD.OnEndFight;
        }

        // Registers this as the current tower-defense or camp manager; other types leave both
        // references unchanged. ValueListener then re-adds its tower-defense delegates.
        if (this is SceneManagerTowerDefense)
        {
            GameManager.Instance.SceneManager_TD = this as SceneManagerTowerDefense;
        }
        else if (this is SceneManagerCamp)
        {
            GameManager.Instance.SceneManager_CMP = this as SceneManagerCamp;
        }

        ValueListener.AddTdDelegate();
    }

    /// <summary>
    /// 等待非同步載入完成
    /// </summary>
    /// <returns></returns>
    IEnumerator<float> WaitAsyncLoading(GameSceneManager inScene)
    {
        // The in transition waits for LandManager to finish initialising. The outgoing manager is
        // destroyed only after the in transition starts, which also runs its OnDestroy cleanup.
        yield return Timing.WaitUntilTrue(() => LandManager.Instance.initCompleted);

        //場景過渡動畫結束後，開啟上場景轉場
        UILoadPanel.OnTransitInComplete += OnTransitionInComplete;
        UILoadPanel.SetTransitOut(false);

        //刪除沒用到的場景
        Destroy(inScene.gameObject);
    }
}
