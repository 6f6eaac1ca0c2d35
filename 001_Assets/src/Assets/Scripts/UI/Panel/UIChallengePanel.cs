/*
 * Drives the panel shown between waves of an extra challenge mission. Before the challenge it
 * offers start, back-to-camp and next-level buttons; during it, it offers continue and give-up,
 * chosen by inChallenge on each refresh. Starting makes MissionManager's extraMission the scene's
 * current mission, resets wave state and subscribes OnEnemyOfWaveClear. That handler pauses the
 * game and reopens the panel after each cleared wave except the last. Rewards come from
 * "ChallengeReward" server configs whose trigger key falls in the current advance's block of ten,
 * and each one is drawn by a UIChallengeReward. A give-up tip keeps showing until it has been
 * dismissed twice, and that count is kept in save data.
 */
using Cfg;
using Cysharp.Threading.Tasks;
using MEC;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIChallengePanel : MonoBehaviour
{
    public static string path = "Assets/Prefabs/UI/UIChallengePanel.prefab";

    public Text startTitle;
    public Text continueTitle;
    public Text startDesc;
    public Text continueDesc;
    public Button hideBtn;
    public Button backBtn;
    public Button startChallengeBtn;
    public Button continueChallengeBtn;
    public Transform rewardList;
    public Transform bgTsf;
    public Transform startBtns;
    public Button backCampBtn;
    public Button newLevelBtn;
    public Transform continueBtns;
    public Button giveUpBtn;
    public Transform giveUpTip;
    /// <summary>
    /// One reward row: the prop, its amount, and the wave it belongs to, which is the last digit of
    /// the config's trigger key.
    /// </summary>
    public struct ChallengeRewardData
    {
        public EPropId propId;
        public int num;
        public int wave;

        public ChallengeRewardData(EPropId id, int n, int w)
        {
            propId = id;
            num = n;
            wave = w;
        }
    }
    //用于记录配置表中获得的奖励物品数量
    private List<ChallengeRewardData> _rewardDataList;
    //是否在挑战过程中
    public bool inChallenge => MissionManager.Instance.extraMission != null &&
        GameManager.Instance.SceneManager_TD != null &&
        MissionManager.Instance.extraMission == GameManager.Instance.SceneManager_TD.currentMission;

    public List<ChallengeRewardData> rewardDataList
    {
        // Built once and then cached. It stays null while GameManager has no SceneManager_TD, and
        // UpdataRewardByAdvance replaces the cache.
        get
        {
            //尝试获取配置表中的物品数量
            if (_rewardDataList==null && GameManager.Instance.SceneManager_TD)
            {
                //刷新列表
                _rewardDataList = new List<ChallengeRewardData>();

                // A config counts when its trigger key lies in [advance*10, advance*10+9]. With
                // advance 3, keys 30 to 39 pass, and key 34 gives wave 4.
                foreach (ServerConfig config in ServerDataTable.GetConfigs("ChallengeReward"))
                {
                    int currentMissionWave = GameManager.Instance.SceneManager_TD.currentMission.advance;

                    if (config != null && CheckChallengeRewardConfigValid(config, currentMissionWave * 10 + 9, GameManager.Instance.SceneManager_TD.currentMission.advance))
                    {

                        foreach (var bean in config.beans)
                        {
                            if (bean.configType == "Reward")
                            {
                                // Only beans of type "Reward" whose enum lookup yields an EPropId
                                // are kept; all other beans are skipped.
                                if (EnumDataTable.instance.Get(bean.tid, bean.key).e is EPropId id)
                                {
                                    //从0开始的波次
                                    int waveCount = config.trigger.key % (10);

                                    _rewardDataList.Add(new ChallengeRewardData(id, (int)bean.cnt, waveCount));
                                }
                            }
                        }
                    }
                }
            }
            return _rewardDataList;
        }
    }

    /// <summary>
    /// 是否隐藏放弃挑战提示的次数
    /// </summary>
    public int hideChallengeGiveUpTipTime;
    /// <summary>
    /// 当前波次
    /// </summary>
    private int waveNum
    {
        get
        {
            // Starts at 1 and becomes the wave now in play, capped at the total: 3 cleared waves
            // out of 10 gives 4. A total of 999 or more leaves it at 1.
            int wave = 1;
            if (GameManager.Instance.SceneManager_TD)
            {
                var mission = GameManager.Instance.SceneManager_TD.currentMission;
                if (mission != null && mission.TotalWaveCount < 999)
                    wave = Mathf.Min(mission.TotalWaveCount, WaveManager.Instance.ClearedWaveCount + 1);
            }

            return wave;
        }
    }

    /// <summary>
    /// Shows back-to-camp and next-level only as allowed, then opens the panel with fresh rewards
    /// and button groups.
    /// </summary>
    public void Startup(bool canNext, bool canBack)
    {
        backCampBtn.gameObject.SetActive(canBack);
        newLevelBtn.gameObject.SetActive(canNext);
        Startup();
    }

    public void Startup()
    {
        gameObject.SetActive(true);
        transform.localScale = Vector3.one;

        //根据wave变化奖励物品
        UpdataReward();

        RefreshPanelState();
    }

    private void Awake()
    {
        hideBtn.onClick.AddListener(() => UpdateBgShow(false));
        backBtn.onClick.AddListener(() => UpdateBgShow(true));
        startChallengeBtn.onClick.AddListener(OnStartChallengeBtnClick);
        continueChallengeBtn.onClick.AddListener(OnContinueChallengeBtnClick);
        backCampBtn.onClick.AddListener(OnBackCampBtnClick);
        newLevelBtn.onClick.AddListener(OnNewLevelBtnClick);
        giveUpBtn.onClick.AddListener(OnGiveUpBtnClick);

        // Hidden right after the buttons are wired, so the panel stays closed until Startup or the
        // wave-clear handler opens it.
        gameObject.SetActive(false);
    }

    private void RefreshPanelState()
    {
        startChallengeBtn.gameObject.SetActive(!inChallenge);
        startDesc.gameObject.SetActive(!inChallenge);
        startTitle.gameObject.SetActive(!inChallenge);
        startBtns.gameObject.SetActive(!inChallenge);

        continueChallengeBtn.gameObject.SetActive(inChallenge);
        continueDesc.gameObject.SetActive(inChallenge);
        continueTitle.gameObject.SetActive(inChallenge);
        continueBtns.gameObject.SetActive(inChallenge);
        LoadPopEvaluatePanel();
        // The saved count is reloaded first, so the tip shows only while fewer than two dismissals
        // are recorded.
        giveUpTip.gameObject.SetActive(HideChallengeGiveUpTipTime < 2);
        if (inChallenge)
        {
            // The title names the last cleared wave and is never below 1. With 3 waves cleared,
            // waveNum is 4 and the title shows 3.
            continueTitle.text = string.Format(Framework.Language.Lang.T("UI/ChallengePanel/PassWaveTitle"), Mathf.Max(1, waveNum - 1));
        }
    }

    private void OnEnable()
    {
        // Rewards and button groups are refreshed only when a scene manager exists, because both
        // read its current mission.
        if (GameManager.Instance.SceneManager_TD)
        {
            UpdataReward();
            RefreshPanelState();
        }

        DualKawaseBlurCommandBuffer.Register(gameObject);
        UpdateBgShow(true);
    }

    private bool CheckChallengeRewardConfigValid(ServerConfig config, int end, int advance)
    {
        // Both bounds are inclusive.
        int start = advance * 10;
        if (config.trigger.key < start)
            return false;
        if (config.trigger.key > end)
            return false;

        return true;
    }

    private bool bChallenging = false;
    private void OnStartChallengeBtnClick()
    {
        // Stops repeated clicks from starting the challenge twice.
        if (bChallenging)
            return;
        bChallenging = true;

        gameObject.SetActive(false);

        GameManager.Instance.SceneManager_TD.bGameOver = false;
        // The extra mission takes the current mission's LandBound before it becomes the current
        // mission.
        MissionManager.Instance.extraMission.LandBound = GameManager.Instance.SceneManager_TD.currentMission.LandBound;
        GameManager.Instance.SceneManager_TD.currentMission = MissionManager.Instance.extraMission;
        // Its old wave data is cleared before InitializeCurrentMission builds it again.
        MissionManager.Instance.extraMission.waveData.Clear();
        GameManager.Instance.SceneManager_TD.InitializeCurrentMission(MissionManager.Instance.extraMission);

        // Wave counters and the per-wave dictionaries are reset, so the challenge counts from wave
        // zero.
        WaveManager.Instance.WaveCount = 0;
        WaveManager.Instance.ClearedWaveCount = 0;

        UIManager.Instance.UINextLevelPanel.SetActive(false);
        UIManager.Instance.UIDataPanel.SetActive(false);

        EnemySpawner.WaveSpawnerDict.Clear();
        WaveManager.Instance.WaveDeadNumDict.Clear();
        WaveManager.Instance.WaveEnemyBySpawnerDict.Clear();
        WaveManager.Instance.WaveBossBySpawnerDict.Clear();
        WaveManager.Instance.WaveEnemyDict.Clear();
        WaveManager.Instance.enemySetWave = 0;
        WaveManager.Instance.beginNextWaveCoroutineHandler = default(CoroutineHandle);

        // An infinity scene shows its own next-wave button and sets the saved cleared-wave count
        // for this advance back to 0. Other scenes spawn the next-wave button for wave 1 instead.
        if (GameManager.Instance.SceneManager_TD is SceneManagerInfinity sceneManagerInfinity)
        {
            sceneManagerInfinity.nextWaveBtn.gameObject.SetActive(true);

            var data = GameManager.Instance.LoadInfinityData(GameManager.Instance.SceneManager_TD.currentMission.advance);
            if (data != null)
            {
                //重开0波
                data.clearedWave = 0;
            }
        }
        else if (GameManager.Instance.SceneManager_TD != null)
        {
            WaveManager.Instance.SpawnNextWaveBtn(1);
            UIManager.Instance.UINextWavePanel.SetActive(true);
        }

        UIManager.Instance.UIRewardPanel.SetActive(true);
        UIManager.Instance.UIGameOverPanel.SetActive(false);
        UIManager.Instance.ReturnAllUI();

        // Subscribed last, so the panel reopens after each cleared wave of the challenge.
        // OnDestroy removes this handler.
        WaveManager.Instance.OnClearEnemyOfWave += OnEnemyOfWaveClear;
    }

    private void OnEnemyOfWaveClear(int wave)
    {
        if (GameManager.Instance.SceneManager_TD)
        {
            // Nothing happens after the final wave. For any other wave, the game is paused under
            // this object's name and the panel reopens.
            if (wave != GameManager.Instance.SceneManager_TD.currentMission.TotalWaveCount)
            {
                GameManager.Instance.GamePause(name);
                gameObject.SetActive(true);
            }
        }
    }

    private void OnContinueChallengeBtnClick()
    {
        GameManager.Instance.GameResume(true, "");
        HidePanel();
    }
    private void OnBackCampBtnClick()
    {
        gameObject.SetActive(false);
        UIManager.Instance.UIDataPanel.OnBackCampButtonClick();
    }
    private void OnNewLevelBtnClick()
    {
        gameObject.SetActive(false);
        UIManager.Instance.UIDataPanel.OnNextMissionButtonClick();
    }
    private void OnGiveUpBtnClick()
    {
        if (GameManager.Instance.SceneManager_TD)
        {
            // GiveUpHandle is called only when a scene manager exists, but the panel closes either
            // way.
            GameManager.Instance.SceneManager_TD.GiveUpHandle();
        }

        gameObject.SetActive(false);
    }

    private void OnDisable()
    {
        DualKawaseBlurCommandBuffer.UnRegister(gameObject);
    }

    private void UpdateBgShow(bool show)
    {
        // The hide button shows together with the background and the back button shows without it.
        // The blur follows the background.
        bgTsf.gameObject.SetActive(show);
        hideBtn.gameObject.SetActive(show);
        backBtn.gameObject.SetActive(!show);

        if (show)
            DualKawaseBlurCommandBuffer.Register(gameObject);
        else
            DualKawaseBlurCommandBuffer.UnRegister(gameObject);
    }

    private void HidePanel()
    {
        gameObject.SetActive(false);
    }

    private void UpdataReward()
    {
        // Rows are reused by index, and copies of the first child are spawned when there are more
        // rewards than rows. Each row gets the current wave and the challenge state to decide its
        // finished mark.
        for (int i = 0; i < rewardDataList.Count; i++)
        {
            var data = rewardDataList[i];
            if (rewardList.childCount <= i)
                GameManager.Instance.Spawn(rewardList.GetChild(0).gameObject, rewardList);

            var ui = rewardList.GetChild(i).GetComponent<UIChallengeReward>();
            if (ui)
                ui.SetData(data, waveNum, inChallenge);
        }
    }
    private void Update()
    {
        // A click while the tip is open closes it, unless the pointer is over UI inside the tip's
        // rectangle. A click outside all UI also closes it.
        if (Input.GetMouseButtonDown(0) && giveUpTip.gameObject.activeInHierarchy)
        {
            if (EventSystem.current.IsPointerOverGameObject())
            {
                if (!RectTransformUtility.RectangleContainsScreenPoint(giveUpTip.rectTransform(), Input.mousePosition, null))
                    HideTip();
            }
            else
            {
                HideTip();
            }
        }
    }

    private void HideTip()
    {
        giveUpTip.gameObject.SetActive(false);
        // Goes through the property, so each dismissal is saved at once.
        HideChallengeGiveUpTipTime++;
    }
    /// <summary>
    /// 是否隐藏放弃挑战提示的次数，隐藏2次后不再显示
    /// </summary>
    public int HideChallengeGiveUpTipTime
    {
        get => hideChallengeGiveUpTipTime;
        // Each set writes the value to save data under "hideTipTime".
        set
        {
            hideChallengeGiveUpTipTime = value;
            SaveHideTipTime();
        }
    }
    /// <summary>
    /// 保存放弃挑战提示的次数
    /// </summary>
    private void SaveHideTipTime()
    {
        GameManager.Save("hideTipTime", hideChallengeGiveUpTipTime);
    }
    /// <summary>
    /// 初始化放弃挑战提示次数
    /// </summary>
    public void LoadPopEvaluatePanel()
    {
        // Reads the saved count, defaulting to 0, and writes the field directly so nothing is
        // saved back.
        hideChallengeGiveUpTipTime = GameManager.Load("hideTipTime", 0);
    }
    /// <summary>
    /// Rebuilds the cache for the given advance instead of the current mission's, using the same
    /// key range and wave rule. It then redraws the reward rows.
    /// </summary>
    public void UpdataRewardByAdvance(int advance)
    {
        _rewardDataList = new List<ChallengeRewardData>();

        foreach (ServerConfig config in ServerDataTable.GetConfigs("ChallengeReward"))
        {
            if (config != null && CheckChallengeRewardConfigValid(config, advance * 10  + 9, advance))
            {

                foreach (var bean in config.beans)
                {
                    if (bean.configType == "Reward")
                    {
                        if (EnumDataTable.instance.Get(bean.tid, bean.key).e is EPropId id)
                        {
                            //从0开始的波次
                            int waveCount = config.trigger.key % (10);

                            _rewardDataList.Add(new ChallengeRewardData(id, (int)bean.cnt, waveCount));
                        }
                    }
                }
            }
        }
        UpdataReward();
    }

    private void OnDestroy()
    {
        hideBtn.onClick.RemoveAllListeners();
        startChallengeBtn.onClick.RemoveAllListeners();
        continueChallengeBtn.onClick.RemoveAllListeners();
        backCampBtn.onClick.RemoveAllListeners();
        newLevelBtn.onClick.RemoveAllListeners();
        giveUpBtn.onClick.RemoveAllListeners();
        // Unsubscribes only while WaveManager still exists.
        if (WaveManager.Instance)
        {
            WaveManager.Instance.OnClearEnemyOfWave -= OnEnemyOfWaveClear;
        }

        //移除本次获得的所有物品
        BuffManager.Instance.RemoveAllOwnedTreasure();
    }
}
