/*
 * Runs one enemy spawn point for a tower-defense wave. Setup stores the wave index and squad
 * lists, registers the transform under that wave in WaveManager and calls SpawnEnemy; the
 * OnEnterNight event can also call it. SpawnEnemy adds up the spawn time of the squads placed at
 * this point and starts WaveManager's SpawnEnemySquad coroutine. FixedUpdate then counts
 * beginTimer down, which drives the progress bar and, through Update, the particle effect. While
 * no countdown runs, ShowWaveBtn can swap the spawner object for a next-wave button. The path line
 * canvas moves to the UI layer while the land grid is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MEC;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI.Extensions;

public class EnemySpawner : MonoBehaviour
{
    [HideInInspector]
    public CoroutineHandle spawnCoroutineHandler;
    [SerializeField]
    private GameObject spawnerObject;
    /// <summary>
    /// -1 means no wave is assigned; Setup returns early for any negative wave, before it registers
    /// or spawns anything.
    /// </summary>
    private int waveIndex = -1;

    private List<WaveManager.FEnemySquadInfo> squads = new List<WaveManager.FEnemySquadInfo>();
    private List<WaveManager.FEnemySquadInfo> bossSquads = new List<WaveManager.FEnemySquadInfo>();
    private FLandInfo onLand;

    private UICraftProgress progressBar;
    float spawnDuration;
    private float beginTimer;

    private NextWaveBtn waveBtn;
    private ParticleSystem _particle;
    
    private Transform _lineCanvas;
    private int orgSortingOrder;
    private int orgSortingLayer;
    private Canvas lineCanvasComp;
    private UILineRenderer _uILineRenderer;
    private UILineRenderer _uISkyLineRenderer;
    /// <summary>
    /// Created lazily on first read of WaveSpawnerDict.
    /// </summary>
    private static Dictionary<int, List<EnemySpawner>> _waveSpawnerDict;

    public static Dictionary<int, List<EnemySpawner>> WaveSpawnerDict
    {
        get
        {
            if (_waveSpawnerDict == null)
            {
                _waveSpawnerDict = new Dictionary<int, List<EnemySpawner>>();
            }

            return _waveSpawnerDict;
        }
        set => _waveSpawnerDict = value;
    }

    /// <summary>
    /// Caches the first child as the line canvas and the renderers on its first two children.
    /// BeginUpdatePath and EndUpdatePath read the cached fields directly, so they depend on this
    /// getter having run first; OnEnable does this through HideSkyPath.
    /// </summary>
    private Transform lineCanvas
    {
        get
        {
            if (!_lineCanvas)
            {
                _lineCanvas = transform.GetChild(0);
                _uILineRenderer = _lineCanvas.GetChild(0).GetComponent<UILineRenderer>();
                _uISkyLineRenderer = _lineCanvas.GetChild(1).GetComponent<UILineRenderer>();
            }
            
            return _lineCanvas;
        }
    }

    /// <summary>
    /// Fraction of the spawn time still left, not time elapsed: beginTimer 3 of spawnDuration 12
    /// gives 0.25. A zero duration returns 0 instead of dividing by zero.
    /// </summary>
    public float ProgressPctg
    {
        get
        {
            if (spawnDuration == 0) return 0f;
           return Mathf.Clamp01(beginTimer / spawnDuration);
        }
    }
    
    private void Awake()
    {
        lineCanvasComp = GetComponentInChildren<Canvas>(true);
        _particle = GetComponentInChildren<ParticleSystem>();
        // The original sorting values are saved so OnHideLandGrid can restore them after
        // OnShowLandGrid changes them.
        orgSortingOrder = lineCanvasComp.sortingOrder;
        orgSortingLayer = lineCanvasComp.sortingLayerID;
        
        LandManager.Instance.OnShowGird += OnShowLandGrid;
        LandManager.Instance.OnHideGird += OnHideLandGrid;
    }

    private void OnDestroy()
    {
        LandManager.Instance.OnShowGird -= OnShowLandGrid;
        LandManager.Instance.OnHideGird -= OnHideLandGrid;
    }

    void OnShowLandGrid()
    {
        lineCanvasComp.sortingOrder = 3;
        lineCanvasComp.sortingLayerName = "UI";
    }
    
    void OnHideLandGrid()
    {
        lineCanvasComp.sortingOrder = orgSortingOrder;
        lineCanvasComp.sortingLayerID = orgSortingLayer;
    }


    /// <summary>
    /// The squad lists are kept as given and passed on to WaveManager when spawning starts.
    /// </summary>
    public void Setup(FLandInfo land, List<WaveManager.FEnemySquadInfo> sqds,
        List<WaveManager.FEnemySquadInfo> bossSqds, int wave)
    {
        onLand = land;
        squads = sqds;
        bossSquads = bossSqds;
        waveIndex = wave;
        if (waveIndex < 0) return;
        
        WaveManager.Instance.WaveSpawnerDict.AddOrDiscard(waveIndex, new List<Transform>());
        WaveManager.Instance.WaveSpawnerDict[waveIndex].AddNew(transform);

        // The progress bar is created once and reused by later Setup calls.
        if (progressBar == null)
        {
            progressBar = UIManager.Instance.CreateCraftProgress(transform, Vector3.up * 0.5f);
            progressBar.SetImgSprite(null);
        }
        SpawnEnemy(waveIndex);
        HideWaveBtn();
    }

    /// <summary>
    /// Does nothing while a countdown runs. Otherwise it hides the spawner object and puts the
    /// button half a unit above the spawner, snapped to the grid.
    /// </summary>
    public void ShowWaveBtn()
    {
        if (beginTimer > 0f) return;
        
        spawnerObject.SetActive(false);
        Vector3 pos = this.transform.position + Vector3.up * 0.5f;
        GameObject go = WaveManager.Instance.NextWaveBtnForSpawner;
        Transform parent = UIManager.Instance.UINextWaveSpawnerPanel.transform;
        waveBtn = GameManager.Instance.Spawn(go, pos, parent).GetComponent<NextWaveBtn>();
        waveBtn.transform.position = LandManager.Instance.SnapToGridPos(pos);
    }

    /// <summary>
    /// A no-op when no button is shown; otherwise it despawns the button and shows the spawner
    /// object again.
    /// </summary>
    private void HideWaveBtn()
    {
        if (waveBtn == null) return;
        
        GameManager.Instance.Despawn(waveBtn.transform, 0.0f);
        spawnerObject.SetActive(true);
    }

    void Update()
    {
        // Checks particle state every 7th frame. The effect pauses when the timer is at or above
        // the duration (the moment spawning starts), stops and clears at zero, and plays while the
        // countdown is in between.
        if (Time.frameCount % 7 == 0)
        {
            if (beginTimer >= spawnDuration && _particle.isPlaying)
            {
                _particle.Pause(true);
                return;
            }
            else if (beginTimer <= 0f && _particle.isPlaying)
            {
                _particle.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                return;
            }
            else if (beginTimer > 0f && beginTimer < spawnDuration && !_particle.isPlaying)
            {
                _particle.Play(true);

            }
        }
        
    }
    
    void FixedUpdate()
    {
        // Counting starts only after a coroutine handle is set, and it is frozen during cutscenes
        // and while that coroutine is paused.
        if (beginTimer > 0f && !CutsceneManager.Instance.bOnCutscene)
        {
            if (spawnCoroutineHandler != default(CoroutineHandle))
            {
                if (Timing.IsAliveAndPaused(spawnCoroutineHandler))
                    return;
                beginTimer -= Time.fixedDeltaTime;
                progressBar?.UpdateBar(this.beginTimer, this.spawnDuration);
            }
        }
    }

    protected void OnEnable()
    {
        HideSkyPath();
        _particle.Play(true);
        WaveManager.Instance.OnEnterNight += SpawnEnemy;
        // Resetting the handle lets SpawnEnemy's guard allow a new spawn after the object is
        // re-enabled.
        spawnCoroutineHandler = default;
    }

    /// <summary>
    /// Clears the timers, land, button and coroutine so a re-enabled spawner starts with no spawn
    /// in progress.
    /// </summary>
    void OnDisable()
    {    
        HideSkyPath();
        Timing.KillCoroutines(spawnCoroutineHandler);
        onLand = null;
        WaveManager.Instance.OnEnterNight -= SpawnEnemy;
        beginTimer = 0f;
        spawnDuration = 0f;
        if (progressBar)
        {
            progressBar.UpdateBar(0f, spawnDuration);
        }
        waveBtn = null;
    }
    
    public void SpawnEnemy(int wave)
    {
        // Spawning is skipped for another wave, while a countdown or coroutine is running, or
        // after game over.
        if (this.waveIndex != wave || beginTimer > 0 || GameManager.Instance.SceneManager_TD.bGameOver || spawnCoroutineHandler != default)
            return;
        
        // waveData is indexed from 1 here: wave 1 reads waveData[0]. Wave 0 or a wave past the
        // list's end is logged and ignored.
        if (wave-1 < 0 || GameManager.Instance.SceneManager_TD.currentMission.waveData.Count <= wave -1)
        {
            Debug.Log($"bughere:{wave}/{GameManager.Instance.SceneManager_TD.currentMission.waveData.Count}");
            return;
        }
        
        HideWaveBtn();
        HideSkyPath();
        var useSkyPath = false;

        var spawnInfo = GameManager.Instance.SceneManager_TD.currentMission.waveData[wave - 1].spawnInfo;
        for (int i = 0; i < spawnInfo.spawnList.Count; i++)
        {
            var squad = spawnInfo.spawnList[i];
            // Only squads within sqrt(0.1), about 0.32 units of this spawner in XY, add time. That
            // time is interval × (enemies − 1), plus nxtInterval unless the squad is last. For
            // example, 5 enemies at interval 2 with nxtInterval 3 add 8 + 3 = 11.
            if (((Vector2)((Vector3)squad.spawnPos - transform.position)).sqrMagnitude < 0.1f)
            {
                spawnDuration += squad.interval * (squad.enemies.Count - 1);
                if (i < spawnInfo.spawnList.Count - 1)
                    spawnDuration += squad.nxtInterval;
            }

            // Every squad in the wave is checked here, not only those at this spawner. One enemy
            // whose prefab is on layer 19 turns on the sky path.
            for (int j = 0; j < squad.enemies.Count; j++)
            {
                if (PropManager.GetPropGO(squad.enemies[j]).layer == 19)
                {
                    useSkyPath = true;
                    break;
                }
            }
        }

        if (useSkyPath)
            ShowSkyPath();
        // The squad coroutine is wrapped with a condition on bGameOver. The countdown starts at
        // the full summed duration.
        var cor = MECExtensionMethods2.CancelWith(
            WaveManager.Instance.SpawnEnemySquad(waveIndex, squads, bossSquads, transform),
            () => !GameManager.Instance.SceneManager_TD.bGameOver);
        spawnCoroutineHandler = Timing.RunCoroutine(cor);
        beginTimer = spawnDuration;
    }

    public void BeginUpdatePath()
    {
        _uILineRenderer.enabled = true;
        _uISkyLineRenderer.enabled = true;
    }
    
    public void EndUpdatePath()
    {
        _uILineRenderer.enabled = false;
        _uISkyLineRenderer.enabled = false;
    }

    /// <summary>
    /// The sky renderer is toggled only when the line canvas has at least two children.
    /// </summary>
    public void ShowSkyPath()
    {
        if (lineCanvas.transform.childCount > 1)
            _uISkyLineRenderer.enabled = true;
    }
    
    public void HideSkyPath()
    {
        if (lineCanvas.transform.childCount > 1)
            _uISkyLineRenderer.enabled = false;
    }
}
