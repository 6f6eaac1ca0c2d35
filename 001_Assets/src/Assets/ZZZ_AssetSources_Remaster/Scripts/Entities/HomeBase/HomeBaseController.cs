/*
 * Runs the single home base the player defends: it lands once the land map finishes initialising,
 * takes damage through its HP component, and loses hearts when enemies stand in its trigger area.
 * LvSettingDict maps each level to its settings, and ChangeLv applies them. When HP dies, the base
 * drops to LvDowngradeTo and records BrokenWave, and EndOfWave repairs it after RepairPerWave more
 * cleared waves. When hearts run out it first uses the configured revives, then offers an ad or
 * free revive dialog, and otherwise ends the mission. BackTown and Retry mark the mission, play a
 * leave animation and change scene after two seconds.
 */
using Builtin.Common.Framework;
using DG.Tweening;
using Framework.Language;
using MEC;
using Spine;
using Spine.Unity;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class HomeBaseController : CraftBarrack
{
    /// <summary>
    /// Numeric values run none = -1, lv1_break = 0, lv1 = 1, up to lv3 = 5. ChangeLv uses that
    /// number as the skeleton skin name, so lv2 selects skin "2".
    /// </summary>
    public enum HomeBaseLevel
    {
        none = -1,
        lv1_break,
        lv1,
        lv2_break,
        lv2,
        lv3_break,
        lv3,
    }

    /// <summary>
    /// Per-level data applied by ChangeLv. The three target fields chain levels together, and a
    /// level whose LvRepairTo is not none counts as broken.
    /// </summary>
    public class HomeBaseLevelSetting
    {
        public Vector2 ColSize;
        public Sprite groundSprite;
        public int GameObejctLayer;
        public bool bColTrigger;
        public HomeBaseLevel LvUpgradeTo;
        public HomeBaseLevel LvRepairTo;
        public HomeBaseLevel LvDowngradeTo;
        public AIAction ExplodeAction;
    }

    public static HomeBaseController Instance;
    /// <summary>
    /// Keeps the newest instance and destroys the GameObject of any earlier one, so Instance always
    /// points at the last base to wake.
    /// </summary>
    void Awake()
    {
        if (Instance)
        {
            Debug.LogError("Has more than one Instance in the scene.");
            Destroy(Instance.gameObject);
        }
        Instance = this;
    }
    public Dictionary<HomeBaseLevel, HomeBaseLevelSetting> LvSettingDict = new Dictionary<HomeBaseLevel, HomeBaseLevelSetting>();
    /// <summary>
    /// The Dictionary indexer throws if CurrentLevel has no entry, so every level the base can
    /// reach needs a setting.
    /// </summary>
    public HomeBaseLevelSetting CurrentSetting { get { return LvSettingDict[CurrentLevel]; } }
    public HomeBaseLevel CurrentLevel = HomeBaseLevel.lv1;
    protected HPComponent _HPComp;
    public HPComponent HpComp
    {
        get
        {
            if (!_HPComp)
                _HPComp = GetComponent<HPComponent>();
            return _HPComp;
        }
    }
    public int RepairPerWave = 6;
    [HideInInspector]
    public int BrokenWave;
    public bool BBroken => CurrentSetting.LvRepairTo != HomeBaseLevel.none;
    public int MaxHeart = 10;
    public bool imbaHeart;
    int _heart = 10;
    /// <summary>
    /// OnHeartMod receives the change before it is stored, so going from 10 to 7 invokes it with
    /// -3. Setting the same value still fires it with 0.
    /// </summary>
    public int Heart
    {
        get => _heart;
        set
        {
            OnHeartMod?.Invoke(value - _heart);
            _heart = value;
        }
    }
    /// <summary>
    /// For example, 5 hearts of 10 gives 0.5, and values outside 0 to 1 are clamped.
    /// </summary>
    public float HeartPctg { get { return Mathf.Clamp01((float)Heart / (float)MaxHeart); } }
    public UnityAction<int> OnHeartMod;
    public GameObject decHeartFx;
    [HideInInspector]
    public List<EPropId> LeakEnemy = new List<EPropId>();

    [HideInInspector]
    public BoxCollider2D col;
    [HideInInspector]
    public SkeletonAnimation skeleAnim;
    public UnityAction<int> OnChangeLv;

    public static readonly string homeBaseBreakDownAnimName = "coverBreakdown";

    public Sprite hitIndicatorImg;
    [Tooltip("Only count when off screen")]
    public float hitIndicatorShowCd;
    public float enemyInShowInterval;
    protected UIHomebaseHitIndicator hitIndicator;
    protected int reviveCount;
    float hitIndicatorShowTimer;
    protected int adReviveCount;

    /// <summary>
    /// Builds world bounds from the viewport corners at the near plane and recentres them on z 0,
    /// so the test depends on the base's x and y lying inside the visible area.
    /// </summary>
    bool homebaseInScreen
    {
        get
        {
            Camera cam = Camera.main;
            Vector3 bottomLeft = cam.ViewportToWorldPoint(new Vector3(0, 0, cam.nearClipPlane));
            Vector3 topRight = cam.ViewportToWorldPoint(new Vector3(1, 1, cam.nearClipPlane));
            Bounds screenBounds = new Bounds(cam.transform.position, Vector3.zero);
            screenBounds.Encapsulate(bottomLeft);
            screenBounds.Encapsulate(topRight);
            screenBounds.center = new Vector3(screenBounds.center.x, screenBounds.center.y, 0);
            return screenBounds.Contains(transform.position);
        }
    }


    /// <summary>
    /// The indicator timer starts at half the cooldown, so the first off-screen hit can show it
    /// after only half a cooldown. EndOfWave is subscribed later, in WaitLandInit.
    /// </summary>
    protected override void Start()
    {
        if (!col)
            col = GetComponent<BoxCollider2D>();
        if (!skeleAnim)
            skeleAnim = GetComponentInChildren<SkeletonAnimation>(true);
        if (skeleAnim)
            skeleAnim.AnimationState.Complete += AnimationState_Complete;
        if (HpComp)
        {
            HpComp.OnPreGetDamage += HpComp_OnPreGetDamage;
            HpComp.OnDie += HpComp_OnDie;
        }
        MEC.Timing.RunCoroutine(WaitLandInit(), Segment.RealtimeUpdate);
        hitIndicator = UIManager.Instance.CreateHomebaseHitIndicator(transform.position);
        hitIndicator.gameObject.SetActive(false);
        hitIndicator.homebase = this;
        hitIndicatorShowTimer = hitIndicatorShowCd * 0.5f;
        WaveManager.Instance.OnClearEnemyOfWave += PssbleRcvHeart;
    }

    /// <summary>
    /// Waits for LandManager because ChangeLv updates its graphs and cell tags. Only after that
    /// does it apply the starting level, land, and start tracking repairs.
    /// </summary>
    IEnumerator<float> WaitLandInit()
    {
        yield return Timing.WaitUntilTrue(() => LandManager.Instance.initCompleted);
        ChangeLv(CurrentLevel);
        Land();
        WaveManager.Instance.OnClearEnemyOfWave += EndOfWave;
    }

    /// <summary>
    /// Removes every handler that Start and WaitLandInit attached, guarding against a WaveManager
    /// or HP component that is already gone.
    /// </summary>
    protected override void OnDestroy()
    {
        if (skeleAnim)
            skeleAnim.AnimationState.Complete -= AnimationState_Complete;
        if (WaveManager.Instance != null)
        {
            WaveManager.Instance.OnClearEnemyOfWave -= PssbleRcvHeart;
            WaveManager.Instance.OnClearEnemyOfWave -= EndOfWave;
        }
        if (HpComp)
        {
            HpComp.OnPreGetDamage -= HpComp_OnPreGetDamage;
            HpComp.OnDie -= HpComp_OnDie;
        }
    }

    /// <summary>
    /// The cooldown timer only runs while the base is off screen. Once on screen, the indicator is
    /// hidden and the timer reset, except while the base is broken.
    /// </summary>
    protected override void Update()
    {
        base.Update();
        if (!homebaseInScreen)
        {
            hitIndicatorShowTimer += Time.deltaTime;
            return;
        }

        if (hitIndicator.gameObject.activeSelf && !BBroken)
        {
            hitIndicator.gameObject.SetActive(false);
            hitIndicatorShowTimer = 0;
        }
    }

    /// <summary>
    /// Counts cleared waves since the break. With BrokenWave 4 and RepairPerWave 6, the bar shows 1
    /// through 6 for waves 5 to 10, and the repair happens on wave 10.
    /// </summary>
    void EndOfWave(int wave)
    {
        if (BrokenWave <= 0 || CurrentSetting.LvRepairTo == HomeBaseLevel.none)
            return;
        progressBar.UpdateBar(wave - BrokenWave, RepairPerWave);
        if (wave - BrokenWave >= RepairPerWave)
            Repair();
    }

    /// <summary>
    /// Returns to a looping idle after "hit", "breakdown", or any animation whose name contains
    /// "land", such as "landing".
    /// </summary>
    private void AnimationState_Complete(TrackEntry trackEntry)
    {
        if (trackEntry.Animation.Name == "hit" || trackEntry.Animation.Name == "breakdown" || trackEntry.Animation.Name.Contains("land"))
            PlayAnim("idle", true);
    }

    public void Land()
    {
        col.enabled = true;
        PlayAnim("landing");
    }

    /// <summary>
    /// Disabling the collider stops further trigger contacts during the exit animation.
    /// </summary>
    public void Leave(bool noBreak)
    {
        col.enabled = false;
        if (noBreak)
            PlayAnim("leave");
        else
            PlayAnim("leaveBreakdown");
    }

    /// <summary>
    /// Uses track 0, so each call replaces whatever animation is playing.
    /// </summary>
    public void PlayAnim(string animName, bool loop = false)
    {
        if (skeleAnim)
            skeleAnim.AnimationState.SetAnimation(0, animName, loop);
    }

    /// <summary>
    /// A level missing from the dictionary changes nothing except the panel refresh. Child index 1
    /// is expected to hold the ground SpriteRenderer. The 3×3 area around the base is refreshed in
    /// the land graphs and cell tags, because the collider size and layer may have changed.
    /// </summary>
    public void ChangeLv(HomeBaseLevel newLv)
    {
        if (LvSettingDict.ContainsKey(newLv))
        {
            PlayAnim("upgrade");
            skeleAnim?.skeleton.SetSkin(((int)newLv).ToString());
            if (LvSettingDict[newLv].groundSprite)
            {
                transform.GetChild(1).GetComponent<SpriteRenderer>().sprite = LvSettingDict[newLv].groundSprite;
                transform.GetChild(1).gameObject.SetActive(true);
            }
            else
                transform.GetChild(1).gameObject.SetActive(false);
            col.size = LvSettingDict[newLv].ColSize;
            gameObject.layer = LvSettingDict[newLv].GameObejctLayer;
            col.isTrigger = LvSettingDict[newLv].bColTrigger;
            // Trigger levels have their HP set to 0, and Repair later restores it to the maximum.
            if (col.isTrigger)
                HpComp.HP = 0;
            Bounds bounds = new Bounds(transform.position, new Vector3(1, 1) * 3);
            LandManager.Instance.UpdateGraphs(bounds);
            LandManager.Instance.UpdateTGSCellTag(transform.position, 3, 3, default);
            CurrentLevel = newLv;
            OnChangeLv?.Invoke((int)CurrentLevel);
        }
        InteractUIPanel?.RefreshPanel(this);
    }


    /// <summary>
    /// Plays the hit animation on every incoming hit, then shows the off-screen indicator once the
    /// cooldown allows. For hits sent by an Enemy, Damage is replaced with the enemy's decHeart,
    /// and MDamage and CrtR are set to zero.
    /// </summary>
    private void HpComp_OnPreGetDamage(FHitInfo info)
    {
        PlayAnim("hit");
        if (hitIndicatorShowTimer >= hitIndicatorShowCd && !homebaseInScreen)
        {
            hitIndicator.gameObject.SetActive(true);
            hitIndicatorShowTimer = 0;
        }
        if (info.sender.GetComponent<Enemy>())
        {
            info.atkParam.Damage = info.sender.GetComponent<Enemy>().decHeart;
            info.atkParam.MDamage = 0;
            info.atkParam.CrtR = 0;
        }
    }

    /// <summary>
    /// Only levels with a downgrade target break: the break wave is recorded, the optional explode
    /// action is handed to the child AIController, and the level drops. For other levels the only
    /// effect is hiding the indicator.
    /// </summary>
    private void HpComp_OnDie(FHitInfo info)
    {
        if (LvSettingDict[CurrentLevel].LvDowngradeTo != HomeBaseLevel.none)
        {
            BrokenWave = WaveManager.Instance.WaveCount;
            if (LvSettingDict[CurrentLevel].ExplodeAction != null)
                GetComponentInChildren<AIController>().SetCurrentAction(LvSettingDict[CurrentLevel].ExplodeAction);
            ChangeLv(LvSettingDict[CurrentLevel].LvDowngradeTo);
        }
        hitIndicator.gameObject.SetActive(false);
    }

    /// <summary>
    /// Heart loss only happens while hearts remain and the current level has no downgrade target.
    /// Only live enemies on the enemy layers count, and Gull is excluded. The default cost is 1
    /// unless the Enemy's decHeart says otherwise.
    /// </summary>
    void OnTriggerStay2D(Collider2D collision)
    {
        if (Heart <= 0 || LvSettingDict[CurrentLevel].LvDowngradeTo != HomeBaseLevel.none)
            return;
        if (!GameManager.Instance.EnemyLayers.Contains(collision.gameObject.layer) || !collision.GetComponent<HPComponent>().IsAlive() || collision.GetComponent<Gull>())
            return;
        if (!collision.transform) return;
        var decVal = 1;
        if (collision.TryGetComponent<Enemy>(out var enemy))
            decVal = enemy.decHeart;
        Heart -= decVal;
        UIManager.Instance.UIMapPanel.transform.GetChild(0).GetChild(0).GetComponent<HeartText>().ShowRed();
        Vector3 pos = transform.position + Vector3.up * 1.0f;
        var fx = GameManager.Instance.Spawn(decHeartFx,
        pos, UIManager.Instance.WorldUICanvas);
        fx.GetComponentInChildren<Text>(true).text = "-" + decVal;
        fx.GetComponent<CanvasGroup>().alpha = 1;
        fx.DOMove(transform.position + Vector3.up * 2f + Vector3.right * Random.Range(-1, 1), 2f);
        fx.GetComponent<CanvasGroup>().DOFade(0, 2f);
        if (!hitIndicator.gameObject.activeSelf && !homebaseInScreen)
        {
            hitIndicator.gameObject.SetActive(true);
            UpdateEx.DelayRun(enemyInShowInterval, () => hitIndicator.gameObject.SetActive(false));
        }
        // Ids are appended once per leak, so the same id can appear many times.
        LeakEnemy.Add(collision.GetComponent<Prop>().id);
        // Clamps hearts to 0. While reviveCount is below the configured count it revives at once;
        // otherwise it falls through to the ad dialog or game over.
        if (Heart <= 0)
        {
            Heart = 0;
            if (reviveCount < GameManager.Instance.homebaseReviveCount.Value)
            {
                Revive();
                reviveCount++;
            }
            else
                ReviveByAdOrFail();
        }
        // Hearts stay above 0 unless the ad dialog is now pending. In that case the enemy is
        // killed through its own OnDie, reported to WaveManager, and either returned to its
        // barrack or despawned.
        if (Heart > 0)
        {
            FHitInfo info = new FHitInfo();
            info.sender = info.reciever = collision.transform;
            info.atkParam = new FAtkParam(1);
            collision.GetComponent<HPComponent>().RemoveFromSenderReciverDict();
            collision.GetComponent<HPComponent>().OnDie?.Invoke(info);
            WaveManager.Instance.HandleEnemyDie(collision.transform);
            if (collision.TryGetComponent<Servant>(out var servant) && servant.barrack)
                servant.barrack.ContainedServantDie(servant);
            else
                GameManager.Instance.Despawn(collision.transform, 0);
        }
        GameManager.Instance.CameraShaker?.ShakeCamera(0.2f);
    }

    /// <summary>
    /// Caps the gain at MaxHeart: with MaxHeart 10 and Heart 9, a request for 3 adds only 1.
    /// </summary>
    public void RecoverHeart(int val)
    {
        if (Heart >= MaxHeart)
            return;
        if (MaxHeart - Heart < val)
            val = MaxHeart - Heart;
        Heart += val;
    }

    /// <summary>
    /// Offers the dialog only when no ad revive has been used, ads are not blocked, and the
    /// mission's extra flag is false. Every other case kills running coroutines and starts game
    /// over. Without a TD scene manager it does nothing.
    /// </summary>
    public void ReviveByAdOrFail()
    {
        if (!GameManager.Instance.SceneManager_TD)
            return;
        var leftCount = GameManager.Instance.SceneManager_TD.currentMission.extra;
        if (adReviveCount <= 0 && !SdkManager.BlockAd() && !leftCount)
        {
            GameManager.Instance.GamePause("");
            ShowAdsDialog();
        }
        else
        {
            UIManager.Instance.UINextWavePanel?.SetActive(false);
            Timing.KillCoroutines();
            Timing.RunCoroutine(GameManager.Instance.SceneManager_TD.GameOver(false).CancelWith(gameObject));
        }

    }

    /// <summary>
    /// Adds homebaseReviveHeart, or 1 when that value is 0 or less. Each distinct wave enemy gets
    /// the revive debuff and invincibility for the rewind time. The collider stays off until one
    /// second before that time ends, so a rewind of 5 re-enables it after 4 seconds.
    /// </summary>
    public void Revive()
    {
        col.enabled = false;
        Heart += GameManager.Instance.homebaseReviveHeart.Value <= 0 ? 1 : GameManager.Instance.homebaseReviveHeart.Value;
        List<Transform> toRewinds = new List<Transform>();
        foreach (var item in WaveManager.Instance.WaveEnemyDict)
        {
            foreach (var enemy in item.Value)
            {
                if (!toRewinds.Contains(enemy))
                {
                    toRewinds.Add(enemy);
                    var bup = enemy.GetComponent<BuffComponent>();
                    bup.AddBuff(EBuffId.dbf_homebaseRevive, 2, GameManager.Instance.homebaseReviveRewindTime.Value, 0);
                    bup.AddBuff(EBuffId.bf_invincible, 0, GameManager.Instance.homebaseReviveRewindTime.Value, 0);
                }
            }
        }
        UpdateEx.DelayRun(GameManager.Instance.homebaseReviveRewindTime.Value - 1, () => col.enabled = true);
    }

    /// <summary>
    /// Moves to the current level's repair target and refills HP to ModedMaxHP, undoing the zero HP
    /// set by ChangeLv for trigger levels.
    /// </summary>
    public void Repair()
    {
        ChangeLv(Instance.CurrentSetting.LvRepairTo);
        HpComp.HP = HpComp.ModedMaxHP;
    }

    [HideInInspector]
    public UIInteractivePanel InteractUIPanel;

    /// <summary>
    /// A revive is free in encounter missions below advance 3. Confirming either revives for free
    /// or plays an ad and revives in its callback. If no ad is ready, it re-opens the dialog after
    /// 0.5 unscaled seconds, because the game is paused. Cancelling resumes the game and ends it as
    /// a failure.
    /// </summary>
    public void ShowAdsDialog()
    {
        bool bFreeReviveAdvance =
            GameManager.Instance.SceneManager_TD.MissionType == EMissionType.encounter &&
            GameManager.Instance.SceneManager_TD.thisAdvance < 3;
        string content = bFreeReviveAdvance ? Lang.T("UI/AdFreeReive/Info", "Free resurrect now") : Lang.T("UI/AdReive/Info", "Watch Ad to Revive");
        SdkManager.CallEntryAdScenario(SdkManager.AD.InGameTryAgain);
        DialogController.instance.ShowDialog(Lang.T("UI/AdReive/Title", "Revive"),
            content,
            Lang.T("UI/AdReive/Title", "Revive")
            , Lang.T("UI/FeedbackForm/Cancle", "Cancel"),
            true, bFreeReviveAdvance, false, () =>
            {
                if (bFreeReviveAdvance)
                {
                    GameManager.Instance.GameResume();
                    AnalyzeManager.PlayAd("revive");
                    Revive();
                    adReviveCount++;
                }
                else if (SdkManager.IsAdReady(SdkManager.AD.InGameTryAgain))
                {
                    SdkManager.PlayAd(SdkManager.AD.InGameTryAgain, () =>
                    {
                        GameManager.Instance.GameResume();
                        AnalyzeManager.PlayAd("revive");
                        Revive();
                        adReviveCount++;
                    });
                }
                else
                {
                    UIManager.Instance.ShowInfo(Lang.T("UI/AdReady", "Ads are preparing"));
                    UpdateEx.DelayRun(0.5f, ShowAdsDialog, timeType: UpdateEx.TimeType.Unscaled);
                }
            }, () =>
            {
                GameManager.Instance.GameResume();
                UIManager.Instance.UINextWavePanel?.SetActive(false);
                Timing.KillCoroutines();
                Timing.RunCoroutine(GameManager.Instance.SceneManager_TD.GameOver(false).CancelWith(gameObject));
            });
    }

    /// <summary>
    /// Each cleared wave has a homebaseRcvHeartPsblty chance to restore one heart, but not after
    /// game over.
    /// </summary>
    public void PssbleRcvHeart(int wave)
    {
        if (!GameManager.Instance.SceneManager_TD.bGameOver && Random.value < GameManager.Instance.homebaseRcvHeartPsblty.Value)
            RecoverHeart(1);
    }

    /// <summary>
    /// Both values are fixed constants.
    /// </summary>
    public int RetryCount()
    {
        return 999;
    }

    public int RetryCost()
    {
        return 50;
    }

    /// <summary>
    /// Reloads the saved list and makes the entry with the same Lv and Seed current, adding one to
    /// failCount when fail is true. If nothing matches, the current mission is unchanged but the
    /// list is still saved.
    /// </summary>
    public void CurrentMissionFail(bool fail = true)
    {
        var cur = GameManager.Instance.SceneManager_TD.currentMission;
        GameManager.Instance.LoadMissionList(cur.missionType, cur.advance);
        foreach (var item in MissionManager.Instance.AvailMissionList)
        {
            if (item.Lv == cur.Lv && item.Seed == cur.Seed)
            {
                GameManager.Instance.SceneManager_TD.currentMission = item;
                item.failCount += fail ? 1 : 0;
                break;
            }
        }
        GameManager.Instance.SaveMissionList(cur.missionType, cur.advance);
    }

    /// <summary>
    /// A passed mission leaves intact; otherwise it is marked and the base leaves broken. Infinity
    /// missions clear cards, treasures and curses, while others reset their mission state. The
    /// scene changes after the two-second leave.
    /// </summary>
    public void BackTown(bool fail = true)
    {
        var mission = GameManager.Instance.SceneManager_TD.currentMission;
        WaveManager.Instance.PauseSpawnEnemy();
        var gm = GameManager.Instance;
        gm.ResetTimeEffect();
        UIManager.Instance.UINextWavePanel.SetActive(false);
        if (mission.bPassed)
            Leave(true);
        else
        {
            CurrentMissionFail(fail);
            Leave(false);
        }
        if (mission.missionType == EMissionType.infinity)
        {
            BuildManager.Instance.AllCardTypeInfo.Clear();
            BuffManager.Instance.RemoveAllOwnedTreasure();
            CurseManager.Instance.ClearCurse();
        }
        else
            MissionManager.Instance.ResetMission(mission.missionType, mission.advance);
        UpdateEx.DelayRun(2, () => gm.SceneManager_TD.ChangeScene(gm.lastCampScene.Value));
    }

    /// <summary>
    /// Setting bGameOver stops PssbleRcvHeart from restoring hearts. The same mission scene is
    /// reloaded after the leave animation.
    /// </summary>
    public void Retry(bool fail = true)
    {
        WaveManager.Instance.PauseSpawnEnemy();
        GameManager.Instance.ResetTimeEffect();
        var td = GameManager.Instance.SceneManager_TD;
        td.bGameOver = true;
        UIManager.Instance.UINextWavePanel.SetActive(false);
        CurrentMissionFail(fail);
        Leave(true);
        UpdateEx.DelayRun(2, () => td.ChangeScene(td.currentMission.Scene));
    }
}
