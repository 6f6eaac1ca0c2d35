/*
 * Runs an endless tower-defense mission: it places enemy spawners on the outermost lands, builds
 * each wave's squads, boss entries and reward options when that wave begins, and moves the
 * spawners outward as new land is generated. Start waits in StartSetting for time scale, home
 * base, a selected team and the initial land, then places spawners or restores them from saved
 * data. A wave begins from the next-wave button (NextWaveHandle) or when TickTimeClock's countdown
 * runs out, and both paths start the one BeginNextWave coroutine tracked by
 * beginNextWaveCoroutineHandler. After a boss wave is cleared, SaveInfinityData writes lands,
 * spawners, buildings, coins and rewards into InfinitySaveData, and SetupScene and OnSpawnLand
 * rebuild the scene from that data on the next load. lastLand holds each lane's frontier land and
 * initialSpawner the spawners on them, and wave code picks between them by wave number modulo
 * lastLand's count.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BraroNia.Services.Accounts;
using BraroNia.Services.Core;
using DG.Tweening;
using MEC;
using Proxima;
using Sirenix.OdinInspector;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class SceneManagerInfinity : SceneManagerTowerDefense
{
    /// <summary>
    /// Number of lanes StartSetting creates when there is no save to restore; each pass of its loop
    /// claims one frontier land and places one spawner on it.
    /// </summary>
    [Tooltip("determine how many enemyspawner in total")]
    public int spawnerCount = 1;

    public Button nextWaveBtn;

    public Image spawnEnemyTimeBar;

    /// <summary>
    /// Evaluated at the upcoming wave number for normal waves; a random value above the curve
    /// empties that wave's reward options, so a curve value of 0.3 keeps rewards in about 30% of
    /// waves.
    /// </summary>
    [Tooltip("reward spawn possibility of each wave")]
    public AnimationCurve spawnRewardCurve;

    [Tooltip("reward spawn possibility of boss wave")]
    public AnimationCurve spawnBossRewardCurve;
    
    /// <summary>
    /// Evaluated at a wave number and truncated to int to get how many spawners fire that wave; its
    /// value at 0 decides how many spawners start updating their path when the scene begins.
    /// </summary>
    [Tooltip("determine how many enemyspawner should each wave spawn")]
    public AnimationCurve spawnerCountWaveCurve;

    /// <summary>
    /// Fraction of the preparation countdown that has elapsed, written by TickTimeClock; a value
    /// above 1 starts the next wave automatically, and ShowNextWvBtn also watches it.
    /// </summary>
    [HideInInspector] public float PortionOfWaveNow;

    /// <summary>
    /// default means no BeginNextWave is running; both start paths check it so two waves can't
    /// begin at once, and BeginNextWave resets it when it finishes or bails out.
    /// </summary>
    [HideInInspector] public CoroutineHandle beginNextWaveCoroutineHandler;
    
    /// <summary>
    /// Seconds of preparation between waves, reloaded from the preset after each wave starts; a
    /// value of 999 or more keeps the countdown bar frozen at zero, which SetupScene uses after
    /// restoring a save.
    /// </summary>
    protected float WavePrepTime = 30;

    protected WaveManager wm;
    /// <summary>
    /// Game time at which the preparation countdown starts; 0 means no countdown is armed and
    /// TickTimeClock does nothing.
    /// </summary>
    protected float _waveBtnCountDownTimestamp = 0f;

    /// <summary>
    /// Current frontier land of each lane; BeginNextWave replaces an entry with the newly generated
    /// land on the same lane.
    /// </summary>
    protected List<FLandInfo> lastLand = new List<FLandInfo>();

    /// <summary>
    /// Spawners placed at scene start or restored from the save; they are moved to new frontier
    /// lands rather than replaced, and each wave spawns separate EnemySpawner copies at their
    /// positions.
    /// </summary>
    protected List<EnemySpawner> initialSpawner = new List<EnemySpawner>();

    /// <summary>
    /// Save data loaded in SetupScene; a null value or a clearedWave of 0 or less means a fresh run
    /// with nothing to restore.
    /// </summary>
    [HideInInspector] public InfinitySaveData InfinityData;

    /// <summary>
    /// Preset possibilities saved before SetupScene zeroes them during a restore; OnSpawnLand and
    /// OnDestroy write them back only when they are above 0, so 0 means nothing to put back.
    /// </summary>
    protected float orgInstallationPsblt = 0f;
    protected float orgPreSpawnBdPsblt = 0f;

    /// <summary>
    /// GameTime recorded when a boss wave is cleared; GetMatToEarn measures the time since then to
    /// scale the birdfood reward.
    /// </summary>
    protected float _lastBossGameTime = 0f;

    /// <summary>
    /// Unscaled time of the last accepted button press, used to ignore presses less than 1.5
    /// seconds apart.
    /// </summary>
    protected float lastBtnClickTime = 0f;
    /// <summary>
    /// WaveManager is disabled before base.Start; here waves are started by BeginNextWave calling
    /// BeginSpawningEnemy.
    /// </summary>
    protected override void Start()
    {
        wm = WaveManager.Instance;
        wm.enabled = false;
        base.Start();
        
        // Clearing listeners first makes NextWaveHandle the only handler, even if the button
        // already had listeners attached.
        nextWaveBtn.onClick.RemoveAllListeners();
        nextWaveBtn.onClick.AddListener(NextWaveHandle);
        // A run restored at wave 90 or later shows the auto-next button at once;
        // OnClearEnemyOfWave shows it when wave 90 is cleared during play.
        if(WaveManager.Instance.WaveCount >= 90)
        {
            InfAutoNextBtn autoBtn = nextWaveBtn.transform.parent.GetComponentInChildren<InfAutoNextBtn>(true);
            if(autoBtn != null)
                autoBtn.gameObject.SetActive(true);
        }
        // CancelWith ties the setup coroutine to this object, so it stops if the scene manager is
        // destroyed before land is ready.
        Timing.RunCoroutine(StartSetting().CancelWith(gameObject));
    }

    protected virtual IEnumerator<float> StartSetting()
    {
        Debug.Log($"SceneManagerInfinity _ wait TimeScale :{Time.timeScale} col:{!(bool)HomeBaseController.Instance.col}");
        yield return Timing.WaitUntilTrue(() => Time.timeScale > 0 && HomeBaseController.Instance.col);
        Debug.Log($"SceneManagerInfinity _ wait SelectedTeams :{TeamManager.Instance.SelectedTeams.Count}");
        yield return Timing.WaitUntilTrue(() => TeamManager.Instance.SelectedTeams.Count > 0);
        UIManager.Instance.UIEnemySelectPanel.btnInfoRewards.gameObject.SetActive(true);
        Debug.Log($"SceneManagerInfinity _ wait spawnedInitLand :{LandManager.spawnedInitLand}");
        yield return Timing.WaitUntilTrue(() => LandManager.spawnedInitLand);
        // Spawners whose loop index is below this value start path updates, so a curve value of
        // 1.5 at wave 0 starts spawners 0 and 1.
        float beginSpawnerCount = spawnerCountWaveCurve.Evaluate(0f);
        Debug.Log($"SceneManagerInfinity _ wait spawnerCount :{spawnerCount}");

        // A successful restore has already spawned the saved spawners, so fresh placement is
        // skipped.
        if (TryLoadLastLandAndSpawner())
        {
            yield break;
        }

        for (var i = 0; i < spawnerCount; i++)
        {
            // Each pass starts at the center land and moves to any unclaimed land with a larger
            // id, so successive passes claim the lands with the highest ids, largest first.
            FLandInfo currentLand = LandManager.Instance.posLandDict[CenterLandPos];
            foreach (FLandInfo land in LandManager.Instance.posLandDict.Values)
            {
                // Marks valued none are spawner markers; they are stripped from every land on
                // every pass before a new marker is placed.
                land.PosLandMarkDict.RemoveAll((p) => land.PosLandMarkDict[p] == EPropId.none);
                
                if (land.id > currentLand.id && !lastLand.Contains(land))
                    currentLand = land;
            }

            lastLand.Add(currentLand);

            // Takes the first blue dot that has no mark; a default (zero) result counts as none
            // free, and the first marked position is reused instead.
            var spawnPos = currentLand.landPrefab.BlueDotPosList.FirstOrDefault((p) => !currentLand.PosLandMarkDict.ContainsKey(p));
            if (spawnPos == default)
                spawnPos = (Vector2)currentLand.PosLandMarkDict.First().Key;
            // The none value marks this dot as the spawner spot; SaveInfinityData later reads the
            // none-valued mark as the land's spawnerPos.
            currentLand.PosLandMarkDict[spawnPos] = EPropId.none;
            // Blue dot positions are relative to the land, so the land center is added to get the
            // world position.
            spawnPos += (Vector2)currentLand.CenterPos;
            var parent = currentLand.transform;
            var objSpawner = GameManager.Instance.Spawn(EnemySpawner, spawnPos, parent)
                .GetComponent<EnemySpawner>();
            initialSpawner.Add(objSpawner);
            if (i < beginSpawnerCount)
                objSpawner.BeginUpdatePath();
        }
    }

    /// <summary>
    /// 是否成功加载最后的地块，和最后用以刷怪的偷渡地块。
    /// </summary>
    public bool TryLoadLastLandAndSpawner()
    {
        // Restoring needs a cleared wave plus non-empty land and spawner lists; on any failure
        // both lists are emptied, false is returned and StartSetting falls back to fresh
        // placement.
        if (InfinityData != null && InfinityData.clearedWave > 0
                                 && InfinityData.lastLands != null && InfinityData.lastLands.Count != 0
                                 && InfinityData.spawnerPos != null && InfinityData.spawnerPos.Count != 0)
        {
            foreach (var landId in InfinityData.lastLands)
            {
                // Saved land ids are matched against spawned lands; one id with no match aborts
                // the whole restore.
                lastLand.Add(LandManager.Instance.posLandDict.Values.FirstOrDefault((l) => l.id == landId));
                if (lastLand.Last() == null)
                {
                    lastLand.Clear();
                    return false;
                }
            }

            foreach (var spnPos in InfinityData.spawnerPos)
            {
                // Each saved spawner position must lie on one of the restored frontier lands; it
                // is then spawned on that land and starts its path update.
                var spawnL = lastLand.FirstOrDefault((l) => l.IsPosOnLand(spnPos));
                if (spawnL == null)
                {
                    initialSpawner.Clear();
                    lastLand.Clear();
                    return false;
                }

                var spawner = GameManager.Instance.Spawn(EnemySpawner, spnPos, spawnL.transform);
                initialSpawner.Add(spawner.GetComponent<EnemySpawner>());
                spawner.GetComponent<EnemySpawner>().BeginUpdatePath();
            }

            return true;
        }

        return false;
    }
    
    
    /// <summary>
    /// Handles the next-wave button: it ignores presses while loading or within 1.5 unscaled
    /// seconds of the last one, and makes the player claim boss rewards before moving on.
    /// </summary>
    public void NextWaveHandle()
    {
        if (GameManager.Instance.loading) 
            return; 
        if(Time.unscaledTime - lastBtnClickTime <= 1.5f)
            return;
        lastBtnClickTime = Time.unscaledTime;
        // When the current wave is a boss wave and auto-next is off, a reward with interactions
        // left (interactCount below MaxInteractNum plus offset) takes the press instead: the hint
        // text shows and the player interacts with that reward.
        if(currentMission.selectedLevelPreset.GetEnmWaveInfo(wm.WaveCount).bossWave && !bAutoNextWave)
        {
            var unclaimed = UIManager.Instance.UIRewardPanel.AllActiveReward.FirstOrDefault(rwd => rwd.interactCount < rwd.MaxInteractNum + rwd.MaxInteractNumOffset);
            if (unclaimed != null)
            {
                nextWaveBtn.GetComponent<InfPickEnemyBtn>().ShowTxt();
                PlayerController.Instance.Interact(unclaimed);
                return;
            }
            else
            {
                // With every reward claimed, the leftover reward objects are despawned before the
                // next wave starts.
                foreach (var rw in UIManager.Instance.UIRewardPanel.AllActiveReward)
                {
                    GameManager.Instance.Despawn(rw.transform, 0f);
                }
            }
        }
        nextWaveBtn.GetComponent<InfPickEnemyBtn>().HideTxt();

        // Only one BeginNextWave may run; its handle is tied to the WaveManager object so the
        // coroutine ends with it.
        if (beginNextWaveCoroutineHandler == default)
        {
            beginNextWaveCoroutineHandler =
                Timing.RunCoroutine(BeginNextWave(true).CancelWith(WaveManager.Instance.gameObject));
        }
    }
    
    protected override void OnDestroy()
    {
        //add for clean up cache land
        base.OnDestroy();
        //fot tutorial level
        if(currentMission.missionType != EMissionType.infinity && currentMission.advance != thisAdvance)
        {
            return;
        }
        
        // Empties the saved land and bridge lists so the restored layout isn't fed to the
        // generator again, and writes back the possibilities SetupScene zeroed.
        currentMission.selectedLevelPreset.landGenerator.savedLands = new();
        currentMission.selectedLevelPreset.landGenerator.savedBridges =  new();
        if(orgInstallationPsblt > 0)
            currentMission.selectedLevelPreset.installationPssblt = orgInstallationPsblt;
        if(orgPreSpawnBdPsblt > 0)
            currentMission.selectedLevelPreset.prespawnedBdPssblt = orgPreSpawnBdPsblt;
    }

    public override void InitializeSkill()
    {
        // After the base skills are set up, restored buildings that belonged to a placement skill
        // are linked back to it, only when a save was loaded.
        base.InitializeSkill();
        
        if(InfinityData == null || InfinityData.clearedWave <= 0)
            return;
        
        foreach (var bp in InfinityData.posBuildDict)
        {
            if (bp.inSkillId != -1)
            {
                // Entries whose saved skill id matches no current skill are skipped.
                var sk = SkillManager.Instance.SkillList.Find((mSk) => (int)mSk.id == bp.inSkillId);
                if(sk == null)
                    continue;
                //there could be more than one particular building at around the pos, so use magnitude to confirm at most close building
                var newBd = BuildManager.Instance.PlacedBuildingsList.Find((bd) => bd.id == bp.id && Vector2.SqrMagnitude(bd.transform.position - bp.pos) < 0.05f);
                // A building matches when its id is equal and it lies within squared distance 0.05
                // (about 0.22 units) of the saved position.
                if (newBd)
                {
                    (sk as PlayerSkillPlaceItem).AddPlacedBd(newBd);
                    newBd.inSkill = sk as PlayerSkillPlaceItem;
                }
            }
        }
    }

    protected override void OnSpawnLand(FLandInfo landInfo)
    {
        // Runs for each spawned land; the saved layout and preset possibilities are reset on every
        // call before the base handler runs.
        currentMission.selectedLevelPreset.landGenerator.savedLands = new();
        currentMission.selectedLevelPreset.landGenerator.savedBridges = new();
        if(orgInstallationPsblt > 0)
            currentMission.selectedLevelPreset.installationPssblt = orgInstallationPsblt;
        if(orgPreSpawnBdPsblt > 0)
            currentMission.selectedLevelPreset.prespawnedBdPssblt = orgPreSpawnBdPsblt;
        base.OnSpawnLand(landInfo);
        
        bool isInfinityData = InfinityData != null && InfinityData.clearedWave > 0;
        if (isInfinityData)
        {
            // Counts lands that already have a spawned transform; with 12 saved lands and 9
            // spawned, it returns and stays subscribed until the last saved land arrives, so the
            // restore below runs once.
            if(LandManager.Instance.posLandDict.Count(l => l.Value.transform) < InfinityData.landData.Count)
            {
                return;
            }
            // Coins and active rewards come back first; each reward is respawned with the cleared
            // wave number.
            PlayerController.Instance.Coin.Value = InfinityData.coin;
            foreach (var propId in InfinityData.activeRewards)
            {
                UIManager.Instance.UIRewardPanel.SpawnReward(WaveManager.CreatePropIdData(propId), InfinityData.clearedWave);
            }
            //remove built installation, servant etc
            for (int i = BuildManager.Instance.PlacedBuildingsList.Count - 1; i >= 0; i--)
            {
                if (BuildManager.Instance.PlacedBuildingsList[i].id != EPropId.none)
                    BuildManager.Instance.RemoveBuild(BuildManager.Instance.PlacedBuildingsList[i].transform, false);
            }
            
            for (int j = 0; j < InfinityData.posBuildDict.Count; j++)
            {
                var bd = InfinityData.posBuildDict[j];
                // Each saved building is spawned at its saved world position from the prop prefab
                // for its id.
                var newBd = GameManager.Instance.Spawn(PropManager.GetPropGO(bd.id), bd.pos);

                // Card-bound buildings get back their card, space and direction, their rotation is
                // rebuilt, and the card type's buffs are applied again; an unknown card index
                // skips the rest of that entry.
                if (bd.inCardIndex != -1)
                {
                    FCardInfo c = BuildManager.Instance.AllCards.Find((c) => c.index == bd.inCardIndex);
                    if (c == null)
                        continue;
                    Building building = newBd.GetComponent<Building>();
                    building.inCard = c;
                    building.space = bd.space;
                    building.dir = bd.dir;
                    building.SetRotateSpace();
                    var cardTypeInfo = BuildManager.Instance.GetCardTypeInfo(c.id);
                    if (cardTypeInfo != null)
                    {
                        foreach (var buffOvrd in cardTypeInfo.buffInfos)
                        {
                            newBd.GetComponent<Building>().GetComponent<BuffComponent>()?.AddBuff(buffOvrd);
                        }
                    }
                }
                else if(bd.installationBuffs != null && bd.installationBuffs.Count > 0)
                {
                    for (int k = 0; k < bd.installationBuffs.Count; k++)
                    {
                        newBd.GetComponent<BuffComponent>().AddBuff(bd.installationBuffs[k]);
                    }
                }

                // Patch land saved with direction DN is switched to place-out, then snapped to the
                // grid by setting the placement pivot to its position for one call and clearing it
                // afterward, before its surrounding tiles refresh.
                if (newBd.TryGetComponent<PatchLand>(out var pl))
                {
                    var outPlace = bd.dir == EDir.DN;
                    if (newBd.TryGetComponent<PlaceInOutToggle>(out var pio) && outPlace)
                    {
                        pio.SwitchToPlaceOut();
                    }
                    PlayerController.Instance.placingTargetPosPivot = newBd.position;
                    PlayerController.Instance.MoveNewBdToGrid(newBd.GetComponent<Building>());
                    PlayerController.Instance.placingTargetPosPivot = default;
                    pl.RefreshSurroundingTile(true);
                }

                // Interaction data is keyed by exact world position, so it is found only when the
                // building spawned at the same vector it was saved with.
                if (InfinityData.installationInteractCount.ContainsKey(newBd.transform.position))
                {
                    if (newBd.TryGetComponent<Stele>(out var stele))
                    {
                        // For a stele the saved Vector2 holds servant count in x and removeBdCount
                        // in y; one summon is respawned per counted servant.
                        Vector2 data = (Vector2)InfinityData.installationInteractCount[newBd.transform.position];
                        for (int k = 0; k < (int)data.x; k++)
                        {
                            stele.SpawnSummonSv();
                        }

                        stele.removeBdCount = (int)data.y;
                    }
                    else if (newBd.TryGetComponent<Interactable>(out var interact))
                    {
                        if (newBd.TryGetComponent<CraftBarrack>(out var barrack))
                        {
                            // The level-three assembly robot keeps a single PropTimeNumDict entry,
                            // rekeyed to the saved robot level with the first entry's time value;
                            // an unknown level falls back to sv_sRobot_i.
                            if (barrack.GetComponent<Prop>().id == EPropId.pi_assemblySRobot_iii)
                            {
                                var fKeyTime = barrack.PropTimeNumDict.FirstOrDefault();
                                barrack.PropTimeNumDict.Clear();
                                if (bd.sRobotLv != EPropId.sv_sRobot_i && bd.sRobotLv != EPropId.sv_sRobot_ii &&
                                    bd.sRobotLv != EPropId.sv_sRobot_iii)
                                {
                                    bd.sRobotLv = EPropId.sv_sRobot_i;
                                }
                                barrack.PropTimeNumDict.Add(bd.sRobotLv, fKeyTime.Value);
                            }
                            if (barrack.bServantRecruit)
                            {
                                // Recruit barracks store (servant count, interactCount); the count
                                // to respawn rises to interactCount minus UgTimes when that is
                                // larger, so (2, 5) with UgTimes 1 respawns 4.
                                var data = (Vector2Int)InfinityData.installationInteractCount[newBd.transform.position];
                                barrack.interactCount = data.y;
                                if (barrack.interactCount - barrack.UgTimes > data.x)
                                {
                                    data.x = barrack.interactCount - barrack.UgTimes;
                                }

                                // Servants spawn on the next frame, each with an id picked at
                                // random from PropTimeNumDict, and barracks that follow a rally
                                // flag are registered with BuildManager first.
                                UpdateEx.NextFrameRun(() =>
                                {
                                    for (int i = 0; i < data.x; i++)
                                    {
                                        var id = barrack.PropTimeNumDict.Keys.ToList().RandomItem();
                                        if (barrack.followFlagId != EPropId.none)
                                        {
                                            BuildManager.Instance.AddFollowRallyFlagBarrack(barrack);
                                        }
                                        barrack.SpawnServant(id);
                                    }
                                },UpdateEx.UpdateType.Default);
                            }
                            
                            // Saved servant buffs are applied by SetupSpawnedServant as servants
                            // appear; it unsubscribes itself once done.
                            barrack.OnServantSpawn += SetupSpawnedServant;
                        }
                        else
                        {   
                            int count;
                            // Other interactables store a plain count; it is parsed from the boxed
                            // value's string form and falls back to 0 if parsing fails.
                            int.TryParse(InfinityData.installationInteractCount[newBd.transform.position].ToString(),
                                out count);
                            interact.interactCount = count;
                        }
                    }
                }
                if (newBd)
                {
                    // The restored building goes through the same set-and-confirm path as a newly
                    // built one so listeners and bookkeeping see it.
                    BuildManager.Instance.newBuilding = newBd;
                    BuildManager.Instance.OnSetNewBuilding?.Invoke(newBd.GetComponent<Building>());
                    BuildManager.Instance.ConfirmBuild(newBd, true);
                }
            }
            // A zero position means no pirate boat was active at save time; otherwise it is
            // respawned at its stop position and bribed again if it was.
            if (InfinityData.pirateBoatPos != Vector3.zero)
            {
                Transform pb = GetComponent<SpawnPirateBoat>()?.SpawnBoat(InfinityData.pirateBoatPos);
                if (InfinityData.bPirateBribed)
                    pb?.GetComponent<PirateBoat>().Bribed();
            }
        }

        // Reached when there is no save, or once the restore has run, so this handler runs its
        // restore at most once.
        LandManager.Instance.OnSpawnLand -= OnSpawnLand;
    }

    protected void SetupSpawnedServant(Servant newSv)
    {
        var barrack = newSv.barrack;
        // The barrack's saved entry is matched by building id and a squared distance below 0.05,
        // the same rule InitializeSkill uses.
        var bdInfo = InfinityData.posBuildDict.Find((pb)=>pb.id == barrack.GetComponent<Building>().id && Vector2.SqrMagnitude(pb.pos - barrack.transform.position) < 0.05f);
        // Waits until the barrack holds at least as many servants as saved buff lists; with 3
        // lists, the first two spawns return here and the third applies them all.
        if(barrack.containServants.Count < bdInfo.servantBuffs.Count)
            return;
            
        for (int i = 0; i < bdInfo.servantBuffs.Count; i++)
        {
            if (i >= barrack.containServants.Count)
                break;
            var sv = barrack.containServants[i];
            {
                // Duplicated servants keep their buffs; every other servant has its current buffs
                // replaced by the saved list at the same index.
                if(sv.isDuplication)
                    continue;
                var svBuffComp = sv.GetComponent<BuffComponent>();
                // Removed from the end, with a bounds check, because removing one buff may shrink
                // InBuff by more than one.
                for (var j = svBuffComp.InBuff.Count - 1; j >= 0; j--)
                {
                    if (j < svBuffComp.InBuff.Count)
                        svBuffComp.RemoveBuff(svBuffComp.InBuff[j]);
                }
                for (int j = 0; j < bdInfo.servantBuffs[i].Count; j++)
                {
                    svBuffComp.AddBuff(bdInfo.servantBuffs[i][j]);
                }

            }
        }

        barrack.OnServantSpawn -= SetupSpawnedServant;
    }
    
    protected override void Update()
    {
        base.Update();
        TickTimeClock();
    }

    private void TickTimeClock()
    {
        // Keeps the division below away from zero; a prep time of 0 becomes 0.1 seconds.
        if (WavePrepTime <= 0)
            WavePrepTime = 0.1f;
        // Nothing happens until a countdown is armed and its start time has passed, or after game
        // over.
        if (Time.time < _waveBtnCountDownTimestamp || _waveBtnCountDownTimestamp == 0)
            return;
        if (GameManager.Instance.SceneManager_TD.bGameOver)
            return;

        // Armed at time 100 with a 30-second prep, at time 115 the portion is 0.5 and the bar
        // shows half full.
        PortionOfWaveNow = (Time.time - _waveBtnCountDownTimestamp) / WavePrepTime;
        
        //if set necessary in build panel is 0 and next wave not begin (e.g. boss)
        if (wm.WaveCount <= 0 || WavePrepTime >= 999)
            PortionOfWaveNow = 0f;

        spawnEnemyTimeBar.fillAmount = 1 - PortionOfWaveNow;
        
        // The countdown only starts waves while the mission still has waves left; BeginNextWave
        // itself clears the portion when it finishes.
        if(currentMission != null && wm.WaveCount < currentMission.TotalWaveCount)
        {
            if (PortionOfWaveNow > 1)
            {
                if (beginNextWaveCoroutineHandler == default)
                {
                    _waveBtnCountDownTimestamp += 5f; //for avoid duplicated begin next wave
                    var cor = BeginNextWave().CancelWith(WaveManager.Instance.gameObject);
                    beginNextWaveCoroutineHandler = Timing.RunCoroutine(cor);
                    PortionOfWaveNow = 0f;
                }
            }
        }
    }

    protected IEnumerator<float> BeginNextWave(bool bClicked = false)
    {
        // The coroutine can start running before the caller stores its handle, so it waits until
        // the handle is set before doing anything that later resets it.
        yield return Timing.WaitUntilTrue(() => beginNextWaveCoroutineHandler != default);
        var mission = GameManager.Instance.SceneManager_TD?.currentMission;
        // Bails out, clearing the handle, when there is no mission or waveData already has more
        // entries than WaveCount.
        if(mission == null || mission.waveData.Count > wm.WaveCount)
        {
            beginNextWaveCoroutineHandler = default;
            yield break;
        }
        
        var nextWave = wm.WaveCount + 1;
        var enemyPreset = currentMission.selectedLevelPreset;
        var bBossWave = enemyPreset.GetEnmWaveInfo(nextWave).bossWave;
        
        // Cached land and bridges spawn first, and the half-second wait lets them appear before
        // spawners are used.
        LandManager.Instance.SpawnAllCachedBridge();
        LandManager.Instance.SpawnAllCachedLand();
        //wait for spawn land, and then spawn monsters
        yield return Timing.WaitForSeconds(.5f);
        
        // Spawners moved to new lands at the end of the last wave were deactivated there, and are
        // switched back on here.
        initialSpawner.ForEach(s => s.gameObject.SetActive(true));
        if(wm.breaking)
        {
            wm.breaking = false;
            wm.OnEndBreak?.Invoke();
        }
        // Events fire in a fixed order: the end of the break, the pre-click event only for button
        // presses, then pre-begin.
        if(bClicked)
            wm.OnPreClickNextWaveBtn?.Invoke();
        wm.OnPreBeginNextWave?.Invoke();
        #region Generate combat info
        
        var spawnInfoDict = currentMission.waveEnemyDataDict;
        var enemyPresetOfWave = currentMission.waveSelectSquadDict;
        // Two squad presets are drawn at random from the preset's possible-enemy list for the next
        // wave; the loop then builds one wave of spawn data for each preset stored for that wave.
        var enemyPresetSquads = enemyPreset.wavePssbleEnemyList.LastAvailItem(nextWave).RandomItems(2, true);
        enemyPresetOfWave.AddOrDiscard(nextWave, enemyPresetSquads);
        foreach (var nextPreset in enemyPresetOfWave[nextWave])
        {
            var generatedWaveInfo = enemyPreset.GenerateOneWave(nextPreset, nextWave);
            spawnInfoDict.AddOrDiscard(nextPreset, new Dictionary<int, WaveManager.FSpawnInfo>());
            spawnInfoDict[nextPreset].AddOrDiscard(nextWave, generatedWaveInfo);
        }
        //choose monster and boss both
        
        var randomBossWaveInfo = enemyPreset.wavePssbleBossSpawnInfo.LastAvailItem(nextWave);
        var selectBossWaveInfo = new List<WaveManager.FSpawnInfo>();
        // Boss waves take two boss entries: a single candidate is used twice, while two or more
        // are sampled at random.
        if (bBossWave && randomBossWaveInfo != null && randomBossWaveInfo.Count > 0)
        {
            if (randomBossWaveInfo.Count <= 1)
            {
                selectBossWaveInfo.Add(randomBossWaveInfo.First());
                selectBossWaveInfo.Add(randomBossWaveInfo.First());
            }
            else
            {
                selectBossWaveInfo = randomBossWaveInfo.RandomItems(2);
            }
        }
        currentMission.waveSelectBossDict.AddOrDiscard(nextWave, selectBossWaveInfo);

        var rewards = enemyPreset.GetRewardOptions(nextWave, bBossWave);
        // Rewards are emptied when the random roll beats the normal or boss curve for the wave
        // type, or when the wave is flagged noRwd; for example a normal wave whose curve gives 0.4
        // loses rewards on a roll of 0.7.
        if ((UnityEngine.Random.value > spawnRewardCurve.Evaluate(nextWave) && !bBossWave)
            || (UnityEngine.Random.value > spawnBossRewardCurve.Evaluate(nextWave) && bBossWave ||
                enemyPreset.GetEnmWaveInfo(nextWave).noRwd))
        {
            rewards = new ();
        }

        currentMission.waveSelectRewardsDict.AddOrDiscard(nextWave, rewards);

        var waveEnemyInfo = new List<WaveManager.FEnemySquadInfo>();
        var bossEnemyInfo = new List<WaveManager.FEnemySquadInfo>();
        var enmWaveData = new FMission.WaveEnemyData();
        // Enemy spawn data comes from the first squad preset chosen for this wave.
        enmWaveData.spawnInfo =
            spawnInfoDict[currentMission.waveSelectSquadDict.LastAvailItem(nextWave)[0]][nextWave];
        var spawnNum = (int)spawnerCountWaveCurve.Evaluate(nextWave);
        currentMission.waveSelectBossDict.TryGetValue(nextWave, out randomBossWaveInfo);
        if (bBossWave && randomBossWaveInfo != null && randomBossWaveInfo.Count > 0)
        {
            enmWaveData.bossSpawnInfo = new();
            enmWaveData.bossSpawnInfo.spawnList = new();
            // One boss entry is built for each spawn slot of the first boss candidate, and the
            // lane rotates with the wave: with WaveCount 7 and 3 lanes, slot 0 uses lane 1.
            for (int i = 0; i < randomBossWaveInfo[0].spawnList.Count; i++)
            {
                enmWaveData.bossSpawnInfo.spawnList.Add(new());
                FLandInfo bossLand = lastLand[(wm.WaveCount + i) % lastLand.Count];
                enmWaveData.bossSpawnInfo.spawnList[i].spawnLand = bossLand;

                // find land whose land bound contains bossSpawner's position
                var landBounds = new Bounds(bossLand.CenterPos, Vector3.one * 5);
                var chosenSpawner = initialSpawner.FirstOrDefault(s =>
                    landBounds.Contains(s.transform.position));

                if (chosenSpawner != default)
                {
                    enmWaveData.bossSpawnInfo.spawnList[i].spawnPos = chosenSpawner.transform.position;
                }

                // The boss entry overrides its curves with the preset's hp, attack and speed
                // multipliers for this wave.
                float hpMul = currentMission.selectedLevelPreset.GetHpMul(nextWave);
                float atkMul = currentMission.selectedLevelPreset.GetAtkMul(nextWave);
                float spdMul = currentMission.selectedLevelPreset.GetSpdMul(nextWave);
                enmWaveData.bossSpawnInfo.ovrdCurve = true;
                enmWaveData.bossSpawnInfo.hpMul = hpMul;
                enmWaveData.bossSpawnInfo.atkMul = atkMul;
                enmWaveData.bossSpawnInfo.spdMul = spdMul;
                
                //override randomBossWaveInfo to with only one enemy
                var enemies = new List<EPropId>();
                enemies.Add(randomBossWaveInfo[0].spawnList[i].enemies[0]);
                enmWaveData.bossSpawnInfo.spawnList[i].enemies = enemies;
                
                bossEnemyInfo.Add(enmWaveData.bossSpawnInfo.spawnList[i]);
            }

            // Boss enemies add to the wave's enemy count and to its total HP, which scales max HP
            // by the multiplier and by the shield, so ShieldPoint 5 multiplies HP by 1.5.
            enmWaveData.totalEnemyNum +=
                enmWaveData.bossSpawnInfo.spawnList.Sum(s => s.enemies.Count);

            foreach (var l in enmWaveData.bossSpawnInfo.spawnList)
            {
                foreach (var e in l.enemies)
                {
                    var nHp = PropManager.GetProp(e)
                        .TryGetComponent<HPComponent>(out var hpComp)
                        ?
                        hpComp.MaxHP
                        :
                        0;
                    enmWaveData.totalEnemyHp += nHp * enmWaveData.bossSpawnInfo.hpMul * (1f + hpComp.ShieldPoint / 10f);
                }
            }
        }

        // Each squad entry is given a lane in turn, using the same rotation and 5-unit box search
        // as the boss entries; with no spawner in the box the position is zero.
        for (int i = 0; i < enmWaveData.spawnInfo.spawnList.Count; i++)
        {
            //1 squads for each land
            FLandInfo enmLand = lastLand[(wm.WaveCount + i) % lastLand.Count];
            enmWaveData.spawnInfo.spawnList[i].spawnLand = enmLand;

            var landBounds = new Bounds(enmLand.CenterPos, Vector3.one * 5);
            var chosenSpawner = initialSpawner.FirstOrDefault(s =>
                landBounds.Contains(s.transform.position));

            enmWaveData.spawnInfo.spawnList[i].spawnPos = chosenSpawner == default ? Vector3.zero : chosenSpawner.transform.position;
            
            waveEnemyInfo.Add(enmWaveData.spawnInfo.spawnList[i]);
        }
        // Normal enemies count once per spawner that fires, so two entries of 4 enemies with
        // spawnNum 3 add 24.
        enmWaveData.totalEnemyNum += enmWaveData.spawnInfo.spawnList.Sum(s => s.enemies.Count) * spawnNum;
        foreach (var l in enmWaveData.spawnInfo.spawnList)
        {
            foreach (var e in l.enemies)
            {
                var nHp = PropManager.GetProp(e)
                    .TryGetComponent<HPComponent>(out var hpComp)
                    ?
                    hpComp.MaxHP
                    :
                    0;
                enmWaveData.totalEnemyHp += nHp * enmWaveData.spawnInfo.hpMul * (1f + hpComp.ShieldPoint / 10f);
            }
        }
        
        currentMission.waveData.Add(enmWaveData, nextWave - currentMission.waveData.Count);
        #endregion

        // Path updates stop on all lane spawners; this wave's enemies come from new EnemySpawner
        // copies spawned at their positions.
        initialSpawner.ForEach(s=>s.EndUpdatePath());
        // Each copy gets its lane's land, all squad entries, and the boss entries whose spawn
        // position is within squared distance 0.1 of that spawner.
        for (int i = 0; i < spawnNum; i++)
        {
            var pos = initialSpawner[(wm.WaveCount + i) % lastLand.Count].transform.position;
            var squad = new List<WaveManager.FEnemySquadInfo>();
            foreach (var sq in bossEnemyInfo)
            {
                if (Vector2.SqrMagnitude(sq.spawnPos - (Vector2)pos) <= 0.1f)
                {
                    squad.Add(sq);
                }
            }

            var parent = initialSpawner[(wm.WaveCount + i) % lastLand.Count].transform.parent;

            GameManager.Instance.Spawn(EnemySpawner, pos, parent)
                .GetComponent<EnemySpawner>()
                .Setup(lastLand[(wm.WaveCount + i) % lastLand.Count], waveEnemyInfo, squad, nextWave);
        }
        
        // The prep time for the coming countdown is reloaded from the preset before spawning
        // begins.
        WavePrepTime = enemyPreset.GetNextWavePrepTime(nextWave);
        wm.BeginSpawningEnemy(nextWave);
        // While waves remain, the button shrinks away using unscaled time; a normal wave arms the
        // countdown to start after spawnDuration plus nextWaveCountDownDelay (never below 0),
        // while a boss wave leaves it unarmed until the wave is cleared.
        if (nextWave < currentMission.TotalWaveCount)
        {
            nextWaveBtn.transform.DOScale(0f, 0.2f).SetUpdate(true).SetLink(gameObject);
            if (!bBossWave)
            {
                var nextBtnCountDownDelay = Mathf.Max(
                    0,
                    enmWaveData.spawnInfo.spawnDuration + enmWaveData.spawnInfo.nextWaveCountDownDelay
                );
                _waveBtnCountDownTimestamp = Time.time + nextBtnCountDownDelay;
                yield return Timing.WaitForSeconds(0.25f);
                Timing.RunCoroutine(ShowNextWvBtn(nextWave));
            }

            // Spawners for next wave's lanes, chosen with the same rotation, begin updating their
            // path ahead of time.
            var nextSpawnNum = (int)spawnerCountWaveCurve.Evaluate(nextWave + 1);
            for (int i = 0; i < nextSpawnNum; i++)
            {
                var pos = initialSpawner[(nextWave + i) % lastLand.Count].transform.position;
                initialSpawner.Find(s => Vector3.SqrMagnitude(s.transform.position - pos) < 0.5f).BeginUpdatePath();
            }
        }
        else
        {
            nextWaveBtn.gameObject.SetActive(false);
        }

        // Lands planned for the wave after next are set up with their marks and props emptied, so
        // the spawner mark can be placed on a blank land.
        var landInfoOfWave = enemyPreset.landGenerator.SetupLandInfoOfCertainWave(nextWave + 1);
        var hasLandOfWave = landInfoOfWave != null && landInfoOfWave.Count > 0;
        if (hasLandOfWave)
        {
            landInfoOfWave.ForEach((l) =>
            {
                l.PosLandMarkDict.Clear();
                l.PosPropDict.Clear();
            });
        }

        //bridge to land should be back to worldLandDict first, then evaluate land again
        for (int i = 0; i < lastLand.Count && hasLandOfWave; i++)
        {
            // For each lane, the last planned land on the same lane becomes the new frontier, and
            // a random blue dot on it is marked as the spawner spot.
            var nextLand = landInfoOfWave.LastOrDefault((l) => l.IsSameLane(lastLand[i]));
            if (nextLand != null)
            {
                var lastPos = nextLand.landPrefab.BlueDotPosList.RandomItem();
                nextLand.PosLandMarkDict[lastPos] = EPropId.none;
                //the monster position in each lane
                var landBounds = new Bounds(lastLand[i].CenterPos, Vector3.one * 5);
                // The lane's spawner is found around the old frontier land, so this search must
                // run before lastLand[i] is replaced.
                var spawner =initialSpawner.FirstOrDefault(s =>
                        landBounds.Contains(s.transform.position));
                
                lastLand[i] = nextLand;
                //point spawn position with same lane to land
                if (spawner != null)
                {
                    // The spawner moves to the marked dot's world position and stays inactive
                    // until the next BeginNextWave reactivates it.
                    spawner.transform.position = nextLand.PosLandMarkDict.First((p) => p.Value == EPropId.none).Key + nextLand.CenterPos;
                    spawner.gameObject.SetActive(false);
                }
            }
        }

        if (hasLandOfWave)
        {
            // Marks and props are generated only after the spawner marks are in place.
            landInfoOfWave.ForEach((l) => enemyPreset.landGenerator.SetupLandMarkAndLandProp(l));
        }
        enemyPreset.landGenerator.SpawnAllConnectedCachedBridge();

        // Clearing the handle allows the next press or countdown to start a wave, and the
        // countdown portion starts over from zero.
        beginNextWaveCoroutineHandler = default;
        
        PortionOfWaveNow = 0f;
        
        wm.OnBeginNextWave?.Invoke();
        if(bClicked)
            wm.OnClickNextWaveBtn?.Invoke();
    }

    protected IEnumerator<float> ShowNextWvBtn(int nextWave)
    {
        var enemyPreset = currentMission.selectedLevelPreset;
        // The button reappears after the preset's delay, once the countdown has finished, or once
        // every spawned wave is cleared, whichever comes first, after a fixed half-second wait.
        float delay = enemyPreset.GetNextWaveBtnDelay(nextWave);
        float localTime = Timing.LocalTime;
        yield return Timing.WaitForSeconds(0.5f);
        yield return Timing.WaitUntilTrue(() => 
            Timing.LocalTime-localTime>delay || 
            PortionOfWaveNow >= 1 || 
            WaveManager.Instance.ClearedWaveCount >= WaveManager.Instance.WaveCount);
        // The button's color reflects whether the wave after this one is a boss wave, and the bar
        // is refilled when the button finishes growing.
        nextWaveBtn.GetComponent<InfPickEnemyBtn>()?.SetColor(enemyPreset.GetBossWave(nextWave + 1));
        nextWaveBtn.transform.DOScale(1f, 0.2f).SetUpdate(true).SetLink(gameObject).OnComplete(()=>
        {
            spawnEnemyTimeBar.fillAmount = 1;
        });
    }

    protected override void OnClearEnemyOfWave(int waveIndex)
    {
        base.OnClearEnemyOfWave(waveIndex);

        // Clearing wave 90 or later reveals the auto-next button.
        if(waveIndex >= 90)
        {
            InfAutoNextBtn autoBtn = nextWaveBtn.transform.parent.GetComponentInChildren<InfAutoNextBtn>(true);
            if(autoBtn != null)
                autoBtn.gameObject.SetActive(true);
        }
        var enemyPreset = currentMission.selectedLevelPreset;
        // A wave counts as fully cleared when no enemy waves remain, the highest dead-record key
        // has reached WaveCount, and no spawners are left.
        if (wm.EnemyWaveDict.Count <= 0)
        {
            if (wm.WaveDeadNumDict.Max(kv => kv.Key) >= wm.WaveCount && wm.WaveSpawnerDict.Count == 0)
            {
                // Only a cleared boss wave shows the button again here, since BeginNextWave left
                // its countdown unarmed, and it revives every barrack's servants.
                if (enemyPreset.GetEnmWaveInfo(wm.ClearedWaveCount).bossWave)
                {
                    nextWaveBtn.transform.DOScale(1, 0.2f).SetUpdate(true).SetLink(gameObject);
                    nextWaveBtn.GetComponent<InfPickEnemyBtn>()
                        ?.SetColor(enemyPreset.GetBossWave(waveIndex + 1));
                    
                    foreach (var bd in BuildManager.Instance.PlacedBuildingsList)
                    {
                        if(bd.TryGetComponent<CraftBarrack>(out var barrack))
                            barrack.ReviveAllServant(true);
                    }

                    if(MissionType != EMissionType.infinity)
                        return;
                    
                    // In infinity missions the materials earned so far are sent to the SDK, the
                    // best record is saved, the run is snapshotted, and the boss time is reset for
                    // the next reward calculation.
                    var request = new ItemOperateRequest("towerDefense");
                    foreach (var p in GetMatToEarn(false, request).Item1)
                    {
                        request.Add(p.id, p.num);
                        if (p.id == EPropId.misc_birdfood)
                        {
                            UIManager.Instance.UIBirdfoodPanel.SetActive(true, 4);
                        }
                    }
                    SdkManager.InfinityGamePlay(request).Subscribe();
                    SaveBestClearRecord();
                    Timing.RunCoroutine(SaveInfinityData());
                    _lastBossGameTime = GameTime;
                }
            }
        }
    }

    protected override (List<FPropNum>, List<FPropNum>) GetMatToEarn(bool bGameClear, ItemOperateRequest request)
    {
        // A cleared game, or a mission that is not infinity, gets only the base rewards; otherwise
        // a birdfood reward is added to both lists.
        var defMat = base.GetMatToEarn(bGameClear, request);
        if (MissionType != EMissionType.infinity || bGameClear)
        {
            return defMat;
        }
        float earnMatMax = AdvanceManager.basicBfRwdPerMinute; 
        earnMatMax *= bfRwdMultiplier * expectedClearMinutes;
        float expectTime = expectedClearMinutes * 60f * GetClearTimeMultiplier();
        float timeDelta = GameTime - _lastBossGameTime;
        // The reward scales with how fast the boss came compared with expected time: with a base
        // of 50, expected 300 s and actual 200 s, the ratio 1.5 clamps to 1.3, giving a factor of
        // 1.15 and 57 birdfood; the factor always stays between 0.85 and 1.15.
        earnMatMax *= ((Mathf.Clamp(expectTime / timeDelta, 0.7f, 1.3f) - 1f) * 0.5f + 1f);
        var birdfoodReward = new FPropNum{id = EPropId.misc_birdfood};
        birdfoodReward.num = (int)earnMatMax;
        defMat.Item1.Add(birdfoodReward);
        defMat.Item2.Add(birdfoodReward);
        return defMat;
    }

    public IEnumerator<float> SaveInfinityData()
    { 
        // The first yield waits one MEC frame before taking the snapshot.
        yield return float.NegativeInfinity;
       
        if(InfinityData == null)
            InfinityData = new InfinitySaveData();
        
        InfinityData.landData.Clear();
        InfinityData.bridgeData.Clear();
        if (InfinityData.landData.Count <= 0)
        {
            // Every spawned land is stored with its prefab path and spawner mark; a land without a
            // none-valued mark saves a zero spawnerPos, which SetupScene treats as no mark.
            foreach (var land in LandManager.Instance.posLandDict)
            {
                InfinityData.landData.Add(new InfinitySaveData.LandSaveInfo()
                {
                    id = land.Value.id,
                    pos = land.Value.CenterPos,
                    parentLandDir = land.Value.parentLandDir,
                    prefabPath = land.Value.landPrefabPath,
                    spawnerPos = land.Value.PosLandMarkDict.FirstOrDefault((p) => p.Value == EPropId.none).Key
                });
            }
            foreach (var bridge in LandManager.Instance.posBridgeDict)
            {
                InfinityData.bridgeData.Add(new InfinitySaveData.LandSaveInfo{
                    id = bridge.Value.id,
                    pos = bridge.Value.CenterPos,
                    pivot = bridge.Value.PivotPos,
                    prefabPath = bridge.Value.bridgePrefabPath
                });
            }
        }
        
        // Lanes are saved as land ids and spawners as world positions, which
        // TryLoadLastLandAndSpawner matches back on load.
        InfinityData.lastLands.Clear();
        foreach (var ld in lastLand)
        {
            InfinityData.lastLands.Add(ld.id);
        }
        
        InfinityData.spawnerPos.Clear();
        foreach (var spn in initialSpawner)
        {
            InfinityData.spawnerPos.Add(spn.transform.position);
        }

        InfinityData.clearedWave = wm.ClearedWaveCount;
        InfinityData.nextSquads.Clear();
        if (currentMission.waveSelectSquadDict.ContainsKey(wm.ClearedWaveCount + 1))
        {
            // For each squad chosen for the next wave, one random enemy id is saved; SetupScene
            // picks back every squad whose possible enemies include a saved id.
            InfinityData.nextSquads = currentMission.waveSelectSquadDict[wm.ClearedWaveCount + 1].Select((sq) => sq.pssbleEnemies.RandomItem()).ToList();
        }

        if (currentMission.waveSelectRewardsDict.ContainsKey(wm.ClearedWaveCount + 1))
        {
            InfinityData.nextRewards = currentMission.waveSelectRewardsDict[wm.ClearedWaveCount + 1];
        }

        GameManager.Instance.SaveCardAndTypeInfo(currentMission.missionType, currentMission.advance);
        InfinityData.refreshCount = RefreshCount;
        GameManager.Instance.SaveOwnedTreasureBuff(currentMission.missionType, currentMission.advance);
        GameManager.Instance.SaveSkillIdList(currentMission.missionType, currentMission.advance);
        InfinityData.coin = PlayerController.Instance.Coin.Value;
        InfinityData.activeRewards = UIManager.Instance.UIRewardPanel.AllActiveReward.Select(rw => rw.GetComponent<Prop>().id).ToList();
        InfinityData.posBuildDict.Clear();
        InfinityData.installationInteractCount.Clear();
        foreach (var bd in BuildManager.Instance.PlacedBuildingsList)
        {
            if (bd.id != EPropId.none)
            {
                var newBd = new InfinitySaveData.BuildPos()
                {
                    id = bd.id,
                    pos = bd.transform.position,
                    space = bd.space,
                    dir = bd.dir,
                    inCardIndex = bd.inCard == null ? -1 : bd.inCard.index,
                    inSkillId = (int)(bd.inSkill == null ? ESkillId.none : bd.inSkill.id)
                };
                //installation need to store only once vary with building instances, servant need its own BuffComp stuff 
                if (bd.TryGetComponent<Stele>(out var stele))
                {
                    InfinityData.installationInteractCount.AddOrEdit(bd.transform.position,
                        new Vector2((float)stele.containServants.Count, stele.removeBdCount));
                }
                else if (bd.TryGetComponent<Interactable>(out var interact))
                {
                    if (bd.TryGetComponent<CraftBarrack>(out var barrack))
                    {
                        if (bd.id == EPropId.pi_assemblySRobot_iii)
                        {
                            // The level-three assembly robot's level is saved from its first
                            // PropTimeNumDict key, or sv_sRobot_i when the dictionary is empty.
                            newBd.sRobotLv = (EPropId)(barrack.PropTimeNumDict.Count > 0
                                ? (int)barrack.PropTimeNumDict.First().Key
                                : (int)EPropId.sv_sRobot_i);
                        }
                        //only store servantBuff for prop which has same id in propTimeNumDict
                        var extractedSv = barrack.containServants.FindAll((sv) => barrack.PropTimeNumDict.ContainsKey(sv.id));
                        foreach (var sv in extractedSv)
                        {
                            var getBuffInfo = SaveBuffToList(sv.GetComponent<BuffComponent>());
                            if(getBuffInfo != null)
                                newBd.servantBuffs.Add(getBuffInfo);
                        }
                        // Recruit barracks and the level-three assembly robot store a Vector2Int
                        // of saved servant count and interactCount; other interactables store a
                        // plain int.
                        if(barrack.bServantRecruit || newBd.id == EPropId.pi_assemblySRobot_iii)
                            InfinityData.installationInteractCount.AddOrEdit(bd.transform.position,
                                new Vector2Int(extractedSv.Count, barrack.interactCount)); 
                    }
                    else
                    {
                        InfinityData.installationInteractCount.AddOrEdit(bd.transform.position,
                            interact.interactCount);
                    }

                    // Card-free installations save all of their buffs, not just the ones that last
                    // after death.
                    if (bd.inCard == null && bd.TryGetComponent<BuffComponent>(out var installComp))
                    {
                        var getBuffInfo = SaveBuffToList(installComp, false);
                        if (getBuffInfo != null)
                            newBd.installationBuffs = getBuffInfo;
                    }
                }
                
                InfinityData.posBuildDict.Add(newBd);
            }
        }

        // The pirate boat's stop position and bribe state are saved only while the boat exists and
        // is active; otherwise zero and false are stored.
        InfinityData.pirateBoatPos = GetComponent<SpawnPirateBoat>()?.pirateBoat &&
                                (GetComponent<SpawnPirateBoat>().pirateBoat).gameObject.activeSelf
            ? (GetComponent<SpawnPirateBoat>().pirateBoat).GetComponent<PirateBoat>().stopPos
            : Vector3.zero;
        InfinityData.bPirateBribed = GetComponent<SpawnPirateBoat>()?.pirateBoat &&
                                     GetComponent<SpawnPirateBoat>().pirateBoat.gameObject.activeSelf
            ? GetComponent<SpawnPirateBoat>().pirateBoat.GetComponent<PirateBoat>().bBribed
            : false;
        
        //current update stage save only 1 info
        GameManager.Instance.SaveInfinityData(currentMission.advance);
        //saving all other info should be placed before saving mainbase and misson list, cuz on gameOver, homebase will be spawn so that info is collected when save loc&mission
        GameManager.Instance.SaveHomeBase(currentMission.missionType, currentMission.advance);
        // Game time for this stretch is added to the mission total and the counter restarts before
        // the mission list is saved.
        currentMission.gameTime += GameTime;
        GameTime = 0;
        UIManager.Instance.UIMapPanel.UpdateTimerTxt();
        GameManager.Instance.SaveMissionList(currentMission.missionType, currentMission.advance);
        yield return float.NegativeInfinity;
    }


    private List<FBuffOvrdInfo> SaveBuffToList(BuffComponent buffComp, bool onlyBuffExistAfterDie = true)
    {
        // A missing component gives null, which callers treat as nothing to save.
        if (buffComp == null)
            return null;
        List<FBuffOvrdInfo> list = new List<FBuffOvrdInfo>();
        foreach (var b in buffComp.InBuff)
        {
            // With the default filter, buffs not marked bExistAfterDie are skipped, so servants
            // keep only their lasting buffs.
            if (onlyBuffExistAfterDie && !b.bExistAfterDie)
                continue;
            // Multi-buffs save their own id, value and duration along with a copy of each
            // sub-buff.
            if (b is FMultiBuff multiBuff)
            {
                var nextMultiBuff = new FMultiBuffOvrdInfo();
                nextMultiBuff.id = b.id;
                nextMultiBuff.ovrdVal = b.val;
                nextMultiBuff.ovrdDuration = b.duration;
                foreach (var sub in multiBuff.subBuffs)
                {
                    nextMultiBuff.subBuffInfoList.AddNew(
                        new FBuffOvrdInfo { id = sub.id, ovrdVal = sub.val, ovrdDuration = sub.duration });
                }

                list.Add(nextMultiBuff);
            }
            else
            {
                FBuffOvrdInfo nextBuff = new FBuffOvrdInfo();
                nextBuff.id = b.id;
                nextBuff.ovrdVal = b.val;
                nextBuff.ovrdDuration = b.duration;
                list.Add(nextBuff);
            }
        }
        return list;
    }

    public override IEnumerator<float> GameOver(bool gameClear = false)
    {
    
        // Repeated calls after game over do nothing; the running wave coroutine is killed and the
        // button hidden before the end screen.
        if (bGameOver)
            yield break;
        Timing.KillCoroutines(beginNextWaveCoroutineHandler);
        nextWaveBtn.gameObject.SetActive(false);
        if (MissionType == EMissionType.infinity)
        {
            // Infinity runs always end as cleared, and their save data is written through
            // GameManager with the extra flag set.
            gameClear = true;
            GameManager.Instance.SaveInfinityData(currentMission.advance, true);
        }
        
        GameManager.Instance.SceneManager_TD.gameOverShowEnd = true;
        Timing.RunCoroutine(base.GameOver(gameClear));
    }

    public override void SetupScene(GameSceneManager inScene)
    {
        base.SetupScene(inScene);

        if (MissionType != EMissionType.infinity)
            return;

        // Only infinity missions load save data; with no cleared wave the run starts fresh.
        var infinityData = GameManager.Instance.LoadInfinityData(currentMission.advance);
        InfinityData = infinityData; // should have no disk operation; because the if bool assigned true at the above data operation
        if (infinityData.clearedWave > 0)
        {
            var preset = currentMission.selectedLevelPreset;
            List<FLandInfo> nextLands = new List<FLandInfo>();
            // Saved lands and bridges are turned back into generator input; a saved spawner
            // position is put back as a none-valued mark.
            foreach (var land in infinityData.landData)
            {
                var newLand = new FLandInfo();
                newLand.id = land.id;
                newLand.CenterPos = land.pos;
                newLand.parentLandDir = land.parentLandDir;
                newLand.landPrefabPath = land.prefabPath;
                if (land.spawnerPos != default)
                {
                    newLand.PosLandMarkDict[land.spawnerPos] = EPropId.none;
                }

                nextLands.Add(newLand);
                //when spawn lands, propContainer will be refresh with spawnedBlock balance           
            }

            preset.landGenerator.savedLands = nextLands;
            
            var nextBridges = new List<FBridgeInfo>();
            foreach (var bridge in infinityData.bridgeData)
            {
                var newBridge = new FBridgeInfo();
                newBridge.id = bridge.id;
                newBridge.CenterPos = bridge.pos;
                newBridge.PivotPos = bridge.pivot;
                newBridge.bridgePrefabPath = bridge.prefabPath;
                nextBridges.Add(newBridge);
            }

            preset.landGenerator.savedBridges = nextBridges;

            // Installation and prespawned-building possibilities are saved and then zeroed while
            // the saved layout is restored; OnSpawnLand or OnDestroy put them back.
            orgInstallationPsblt = preset.installationPssblt;
            orgPreSpawnBdPsblt = preset.prespawnedBdPssblt;
            preset.installationPssblt = 0f;
            preset.prespawnedBdPssblt = 0f;
            // WaveCount and ClearedWaveCount both resume at the saved cleared wave, and the squad
            // and reward choices for the next wave are restored.
            WaveManager.Instance.ClearedWaveCount = WaveManager.Instance.WaveCount = infinityData.clearedWave;
            var forwardWave = WaveManager.Instance.WaveCount + 1;
            if (infinityData.nextSquads != null && infinityData.nextSquads.Count > 0)
            {
                var selecetedSquad = preset.wavePssbleEnemyList.LastAvailItem(forwardWave).
                    FindAll((ps) => ps.pssbleEnemies.Any((sq) => infinityData.nextSquads.Contains(sq)));
                currentMission.waveSelectSquadDict.AddOrDiscard(forwardWave, selecetedSquad);
            }
            if (infinityData.nextRewards != null && infinityData.nextRewards.Count > 0)
            {
                currentMission.waveSelectRewardsDict.AddOrDiscard(forwardWave, infinityData.nextRewards);
            }

            RefreshCount = infinityData.refreshCount;
            UIManager.Instance.UIBuildPanel.RefreshPanel();

            // 999 keeps TickTimeClock's portion at zero until BeginNextWave loads a real prep
            // time.
            WavePrepTime = 999;
        }
    }

    /// <summary>
    /// Snapshot of an infinity run written by SaveInfinityData and read by SetupScene, OnSpawnLand,
    /// InitializeSkill and TryLoadLastLandAndSpawner.
    /// </summary>
    public class InfinitySaveData
    {
        public int clearedWave;
        public int refreshCount;
        public int coin;
        public bool bPirateBribed;
        public List<LandSaveInfo> landData = new List<LandSaveInfo>();
        public List<int> lastLands = new List<int>();
        public List<Vector3> spawnerPos = new List<Vector3>();
        public List<LandSaveInfo> bridgeData = new List<LandSaveInfo>();
        public List<WaveManager.FEnemyWaveInfo> waveInfos = new List<WaveManager.FEnemyWaveInfo>();
        public List<EPropId> nextSquads = new List<EPropId>();
        public List<List<FMission.PropIdData>> nextRewards = new List<List<FMission.PropIdData>>();
        public List<EPropId> activeRewards = new List<EPropId>();
        public List<BuildPos> posBuildDict = new List<BuildPos>();
        public Vector3 pirateBoatPos = Vector3.zero;
        /// <summary>
        /// Values depend on the building type: Vector2 for steles, Vector2Int for recruit barracks
        /// and the level-three assembly robot, and int for other interactables.
        /// </summary>
        public Dictionary<Vector3, object> installationInteractCount = new Dictionary<Vector3, object>();

        public InfinitySaveData()
        {
            landData = new List<LandSaveInfo>();
            bridgeData = new List<LandSaveInfo>();
            waveInfos = new List<WaveManager.FEnemyWaveInfo>();
            nextSquads = new List<EPropId>();
            nextRewards = new List<List<FMission.PropIdData>>();
            activeRewards = new List<EPropId>();
            posBuildDict = new List<BuildPos>();
            installationInteractCount = new Dictionary<Vector3, object>();
        }

        /// <summary>
        /// Shared by lands and bridges: only lands fill spawnerPos and parentLandDir, and only
        /// bridges fill pivot.
        /// </summary>
        public class LandSaveInfo
        {
            public Vector3 spawnerPos;
            public int id = -1;
            public EDir parentLandDir = EDir.All;
            public Vector3 pos = Vector3.zero;
            public Vector3 pivot = Vector3.zero;
            public string prefabPath = "";
        }

        /// <summary>
        /// One placed building; inCardIndex -1 means it belongs to no card, and servantBuffs holds
        /// one buff list per saved servant in barrack order.
        /// </summary>
        public class BuildPos
        {
            public EPropId id = EPropId.none;
            public Vector3 pos = Vector3.zero;
            public ESpace space = ESpace.none;
            public EDir dir = EDir.All;
            public int inCardIndex = -1;
            public List<FBuffOvrdInfo> installationBuffs = new List<FBuffOvrdInfo>();
            public List<List<FBuffOvrdInfo>> servantBuffs = new List<List<FBuffOvrdInfo>>();
            public EPropId sRobotLv = EPropId.sv_sRobot_i;
            public int inSkillId = -1;
        }
    }
}
