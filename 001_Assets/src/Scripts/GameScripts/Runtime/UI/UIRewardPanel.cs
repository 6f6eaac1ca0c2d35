/*
 * Turns spawned reward shops into buttons on this panel. When a wave is cleared,
 * OnClearEnemyOfWave gathers rewards into a queue and spawns each one through ShowReward.
 * ShowReward attaches each prop's RewardShop to a RewardItem button taken from rewardPool, where a
 * button is reused or created. SetRewardItem and SetupBtn then decorate the button and show or
 * hide it. Every frame, Update drops shops whose objects went inactive and refreshes their
 * buttons. Shops receive GetNextInteractable so that they can hand off to another open shop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Framework.App;
using Framework.Log;
using Framework.Resource;
using Framework.Systems.Resource;
using I2.Loc;
using Proxima;
using Proxima.UtilityScript.FormulaStuff.GeneratedCode;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using Debug = Builtin.Log.Debugger;
using Random = UnityEngine.Random;

public class UIRewardPanel : UIPanel
{
    /// <summary>
    /// One button in the panel, pairing a reward description with the shops spawned for it;
    /// SetupBtn keeps the button visible exactly while rewardShops is non-empty.
    /// </summary>
    [Serializable]
    public class RewardItem
    {
        public FMission.PropIdData reward;
        public GameObject gameObject;
        public List<RewardShop> rewardShops = new List<RewardShop>();
    }

    /// <summary>
    /// Grows only when FindRewardItem spawns a new button; an entry whose button is inactive is
    /// reused for the next unmatched reward.
    /// </summary>
    public List<RewardItem> rewardPool = new List<RewardItem>();
    /// <summary>
    /// Work queue filled and fully drained within OnClearEnemyOfWave, so it is empty between calls.
    /// </summary>
    protected List<FMission.PropIdData> rewards = new List<FMission.PropIdData>();
    public Transform homebaseRepairShopBtn;
    private List<RewardShop> _allActiveReward;
    /// <summary>
    /// Rebuilds the same cached list on every get, so a reference kept from an earlier get changes
    /// on the next one; e.g. an active item with 2 shops plus an inactive item with 1 yields 2
    /// entries.
    /// </summary>
    public List<RewardShop> AllActiveReward
    {
        get
        {
            if (_allActiveReward == null)
            {
                _allActiveReward = new List<RewardShop>();
            }
            _allActiveReward.Clear();
            foreach (var rewardItem in rewardPool)
            {
                if (rewardItem != null)
                {
                    if(rewardItem.gameObject != null && rewardItem.gameObject.activeSelf && rewardItem.rewardShops != null)
                    {
                        _allActiveReward.AddRange(rewardItem.rewardShops);
                    }
                }
            }

            return _allActiveReward;
        }
    }

    [SerializeField] private EPropId rewardToSpawn;

    public GameObject rewardPrefab;

    /// <summary>
    /// Wraps a bare id into reward data with no team and passes wave index 0.
    /// </summary>
    private void SpawnReward(EPropId propId)
    {
        FMission.PropIdData reward = new FMission.PropIdData(){propId = propId};
        SpawnReward(reward, 0);
    }

    /// <summary>
    /// Hides every child first, then re-shows only pool buttons that still hold shops; the template
    /// prefab stays hidden.
    /// </summary>
    public void ShowNewPlan()
    {
        transform.DeactivateAllChild();
        foreach (var item in rewardPool)
        {
            item.gameObject.SetActive(item.rewardShops.Count != 0);
        }

        rewardPrefab.gameObject.SetActive(false);
    }

    /// <summary>
    /// Inverse of ShowNewPlan: all children visible except pool buttons and the template.
    /// </summary>
    public void ShowOldPlan()
    {
        transform.ActivateAllChild();
        foreach (var item in rewardPool)
        {
            item.gameObject.SetActive(false);
        }

        rewardPrefab.gameObject.SetActive(false);
    }

    /// <summary>
    /// Only shops behind visible buttons are re-enabled, since AllActiveReward skips hidden items.
    /// </summary>
    public override void OnActivate(params object[] objs)
    {
        foreach (var rewardShop in AllActiveReward)
        {
            rewardShop.canInteract = true;
        }
        base.OnActivate(objs);
    }

    public override void OnDeactivate(params object[] objs)
    {
        foreach (var rewardShop in AllActiveReward)
        {
            rewardShop.canInteract = false;
        }
        base.OnDeactivate(objs);
    }

    /// <summary>
    /// Guarantees a non-null pool for the loops in Update, GetNextInteractable and FindRewardItem.
    /// </summary>
    private void Awake()
    {
        if (rewardPool == null)
        {
            rewardPool = new List<RewardItem>();
        }
    }

    protected override void Start()
    {
        base.Start();

        // Subscribes only when a WaveManager exists; OnDestroy repeats the same check so
        // unsubscription mirrors it.
        if (WaveManager.Instance)
        {
            WaveManager.Instance.OnClearEnemyOfWave += OnClearEnemyOfWave;
            var sceneManager = GameManager.Instance.SceneManager_TD;
            sceneManager.OnGameOver += OnGameOver;
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (WaveManager.Instance)
        {
            WaveManager.Instance.OnClearEnemyOfWave -= OnClearEnemyOfWave;
            var sceneManager = GameManager.Instance.SceneManager_TD;
            sceneManager.OnGameOver -= OnGameOver;
        }
    }

    /// <summary>
    /// Iterates shops backwards so Remove does not shift an unvisited element; e.g. with [A,B,C]
    /// and B inactive, i=2 keeps C, i=1 removes B, i=0 keeps A. SetupBtn then hides the button once
    /// its count reaches zero.
    /// </summary>
    private void Update()
    {
        foreach (var rewardItem in rewardPool)
        {
            for (int i = rewardItem.rewardShops.Count - 1; i >= 0; i--)
            {
                var rewardShop = rewardItem.rewardShops[i];
                if (!rewardShop.gameObject.activeSelf)
                {
                    rewardShop.GetNextInteractable = GetNextInteractable;
                    rewardItem.rewardShops.Remove(rewardShop);
                }
            }

            SetupBtn(rewardItem);
        }
    }

    /// <summary>
    /// Two passes. First, items holding the interactable or sharing its shop family (both prop id
    /// names contain the same one of four markers) are searched for another active shop. If none is
    /// found, any item is searched, except that curse shops are excluded. Returns null when nothing
    /// qualifies.
    /// </summary>
    private Interactable GetNextInteractable(Interactable interactable)
    {
        Interactable next = null;

        EPropId propId = interactable.GetComponent<Prop>().id;
        foreach (var rewardItem in rewardPool)
        {
            bool hasOtherShop = false;

            // E.g. if the interactable's id name and an item's reward id name both contain
            // "BdShop", that item counts as the same family even though it holds different shops.
            if (propId.ToString().Contains("BdShop") && rewardItem.reward.propId.ToString().Contains("BdShop") ||
                propId.ToString().Contains("enchantShop") && rewardItem.reward.propId.ToString().Contains("enchantShop")||
                propId.ToString().Contains("treasureSupply") &&  rewardItem.reward.propId.ToString().Contains("treasureSupply") ||
                propId.ToString().Contains("infntSkillShop") && rewardItem.reward.propId.ToString().Contains("infntSkillShop"))
            {
                hasOtherShop = true;
            }
            
            if (rewardItem.rewardShops.Contains(interactable) || hasOtherShop)
            {
                next = rewardItem.rewardShops.FirstOrDefault(x => x.gameObject.activeSelf && x != interactable);
                if (next)
                {
                    break;

                }
            }
        }

        if (next != null)
        {
            return next;
        }


        foreach (var rewardItem in rewardPool)
        {
            // Curse shops are excluded in both directions here: a curse shop never falls back to
            // other items, and other shops never land on a curse shop item.
            if (propId != EPropId.itr_curseShop && rewardItem.reward.propId != EPropId.itr_curseShop)
            {
                next = rewardItem.rewardShops.FirstOrDefault(x => x.gameObject.activeSelf && x != interactable);
                if (next)
                {
                    break;
                }
            }
        }

        return next;
    }

    /// <summary>
    /// Hides the panel when the current mission's level is at or past the count of available
    /// missions.
    /// </summary>
    private void OnGameOver(bool gameClear)
    {
        //T202208180808 上一波是最后一波的时候，关闭无法建造面板
        if ((GameManager.Instance.SceneManager_TD.currentMission.Lv >=
             MissionManager.Instance.AvailMissionList.Count))
        {
            SetActive(false);
        }
    }

    private void OnClearEnemyOfWave(int waveIndex)
    {
        if (!GameManager.Instance.SceneManager_TD) //只在战斗场景执行
            return;

        var waveMgr = WaveManager.Instance;
        FMission curMssList = GameManager.Instance.SceneManager_TD.currentMission;
        LevelWaveEnemyPreset lvWaveInfo = curMssList.selectedLevelPreset;
        //确定进入建造时段
        bool isBossWaveEnd = waveMgr.EnemyWaveDict.Count <=
                        0 && waveMgr.WaveDeadNumDict.Max(kv=>kv.Key)
                             >= waveMgr.WaveCount && waveMgr.WaveSpawnerDict.Count == 0 && lvWaveInfo.GetEnmWaveInfo(waveMgr.ClearedWaveCount).bossWave;

        if (rewards == null)
        {
            rewards = new List<FMission.PropIdData>();
        }

        //胜利奖励T202207172218
        if (waveIndex == curMssList.TotalWaveCount)
        {
            List<EPropId> tempRewardList =
                curMssList.selectedLevelPreset.lvClearRewards.ToList();
            rewards.AddRange(tempRewardList.Select(i=> new FMission.PropIdData(){propId = i}));
        }

        //big wave reward select
        if (curMssList.missionType == EMissionType.infinity && isBossWaveEnd)
        {
            // For infinity missions at a boss wave end, this collects the first reward set of each
            // of the last bossWaveInterval waves; e.g. wave 10 with interval 3 checks waves 10, 9
            // and 8, and skips any with no entry or an empty list.
            for (int waveIndexOffset = 0; waveIndexOffset < lvWaveInfo.bossWaveInterval; waveIndexOffset++)
            {
                var offsetWaveIndex = waveIndex - waveIndexOffset;
                if (!(curMssList.waveSelectRewardsDict.TryGetValue(offsetWaveIndex, out var offsetWaveRewardsList) &&
                      offsetWaveRewardsList.Count > 0)) continue;
                rewards.AddRange(offsetWaveRewardsList[0]);
            }
        }
        else if(curMssList.missionType != EMissionType.infinity && curMssList.waveSelectRewardsDict.TryGetValue(waveIndex, out var waveRewardsList) && waveRewardsList.Count > 0)
        {
            rewards.AddRange(waveRewardsList[0]);
        }

        // Drains front-first, so spawn order matches the order in which rewards were added.
        while (rewards.Count > 0)
        {
            SpawnReward(rewards[0], waveIndex);
            rewards.RemoveAt(0);
        }
        // After a boss wave, the first open shop is opened automatically, but only when more waves
        // remain, the scene is not the tutorial, and auto next wave is off.
        if (isBossWaveEnd && AllActiveReward.Count > 0)
        {
            if(waveMgr.WaveCount < curMssList.TotalWaveCount && !( GameManager.Instance.SceneManager_TD is SceneManagerTutorial ) && !GameManager.Instance.SceneManager_TD.bAutoNextWave)
            {
                PlayerController.Instance.Interact(AllActiveReward.First());
            }
        }
    }

    /// <summary>
    /// Spawns the prop at zero scale. Only props carrying a RewardShop get a button; on spawn
    /// failure, a warning is logged and nothing is listed.
    /// </summary>
    public void ShowReward(FMission.PropIdData reward, int waveIndex)
    {
        var rewardTS = GameManager.Instance.Spawn(PropManager.GetPropGO(reward.propId));
        if (!rewardTS)
        {
            Debug.Warning(string.Format("reward prop not found: {0} : {1}",reward , reward.propId), "W", true);
            return;
        }

        var rewardTransform = rewardTS.transform;
        rewardTransform.localScale = Vector3.zero;

        if (rewardTransform.TryGetComponent(out RewardShop rewardShop))
        {
            var rewardItem = FindRewardItem(reward);

            rewardItem.rewardShops.Add(rewardShop);
            rewardShop.GetNextInteractable = GetNextInteractable;
            rewardShop.waveIndex = waveIndex;
            //shop更新以后无法刷新商店队伍。T202207152346
            if (rewardShop is MajorShop majorShop)
            {
                // teamId is nullable; the exclusive team is overwritten only when the reward names
                // one.
                if (reward.teamId != null)
                    majorShop.exclusiveTeam = (ETeamId)reward.teamId;
            }

            SetRewardItem(reward, rewardItem);
        }
    }

    /// <summary>
    /// Resolves in three steps: a visible button whose reward equals this one, else a hidden button
    /// whose reward is overwritten, else a new hidden clone of rewardPrefab. New buttons stay
    /// hidden until SetupBtn activates them.
    /// </summary>
    public RewardItem FindRewardItem(FMission.PropIdData reward)
    {
        var rewardItem = rewardPool.Find(x => x.gameObject.activeSelf && x.reward != null && x.reward == reward);
        if (rewardItem != null)
        {
            return rewardItem;
        }

        rewardItem = rewardPool.Find(x => !x.gameObject.activeSelf);
        if (rewardItem != null)
        {
            rewardItem.reward = reward;

            return rewardItem;
        }

        var btn = GameManager.Instance.Spawn(rewardPrefab, transform).gameObject;
        btn.gameObject.SetActive(false);

        var re = new RewardItem() {gameObject = btn, reward = reward};
        // The click handler captures the item, so it opens whichever shop is first in the list at
        // click time.
        re.gameObject.transform.GetComponent<Button>().onClick.AddListener(
        (() =>

        {
            PlayerController.Instance.Interact(re.rewardShops.First());
        }));

        rewardPool.Add(re);
        return re;
    }

    /// <summary>
    /// The three boss shop ids get a child named "Particle"; it is created once, then found by name
    /// on reuse. Other ids hide it if it exists.
    /// </summary>
    private void SwitchParticle(EPropId propId, RewardItem item)
    {
        if (item == null) return;

        //增加区分种类的显示方式。T202207140908
        var particle = item.gameObject.transform.Find("Particle");
        switch (propId)
        {
            case EPropId.itr_enchantShop_infiniteBoss:
            case EPropId.itr_majorBdShop_infiniteBoss:
            case EPropId.itr_treasureSupply_infiniteBoss:
                if (!particle)
                {
                    var assetGo = AssetsLoader.LoadAssetSync<GameObject>("Assets/Prefabs/Res/Lands/effects/SkilButtonParticle_0.prefab");
                    if (assetGo)
                    {
                        particle = UnityEngine.Object.Instantiate(assetGo, item.gameObject.transform).transform;
                        particle.name = "Particle";
                    }
                }
                particle.gameObject.SetActive(true);
                break;
            default:
                if (particle)
                {
                    particle.gameObject.SetActive(false);
                }
                break;
        }
    }

    public void SetRewardItem(FMission.PropIdData reward, RewardItem item)
    {
        var prop = PropManager.GetProp(reward.propId);
        var btnImg = item.gameObject.GetComponent<Image>();
        var text = item.gameObject.transform.Find("Text")
            .GetComponent<Text>();
        var icon = item.gameObject.transform.Find("Image")
            .GetComponent<Image>();

        var counterDownGO = item.gameObject.transform.Find("CurseCountDown");

        SwitchParticle(reward.propId, item);

        // The count text is shown only above 1; e.g. 2 shops display "2" and a single shop shows
        // no number.
        btnImg.sprite = prop.Image;
        text.text = item.rewardShops.Count.ToString();
        text.gameObject.SetActive(item.rewardShops.Count > 1);

        //T202207180912 增加诅咒商店显示的特例
        if (reward.propId == EPropId.itr_curseShop)
        {
            item.gameObject.AddComponent<CurseShopBtn>().curseShop = item.rewardShops.Last() as CurseShop;
        }
        else
        {
            if (item.gameObject.TryGetComponent<CurseShopBtn>(out var curseShopBtn))
            {
                counterDownGO.gameObject.SetActive(false);
                UnityEngine.Object.Destroy(curseShopBtn);
            }
        }

        //重制图片方法
        if (reward.teamId != null)
        {
            icon.gameObject.SetActive(true);
            icon.sprite = TeamManager.Instance.TeamPresetDict[(ETeamId)reward.teamId].img;
        }
        else
        {
            icon.gameObject.SetActive(false);
        }

        SetupBtn(item);
    }

    public void SpawnReward(FMission.PropIdData reward, int waveIndex)
    {
        ShowReward(reward, waveIndex);
    }
    /// <summary>
    /// Handles three cases. A hidden button that has shops is shown with a punch scale and an
    /// endless shake loop that waits 5 s before each shake. A visible button with no shops is
    /// shrunk, hidden and its tweens killed. Otherwise, only the count text is updated. The layout
    /// is rebuilt only when visibility changed.
    /// </summary>
    protected void SetupBtn(RewardItem item)
    {
        bool needRebuildLayout = false;
        var activeSelf = item.gameObject.activeSelf;
        if (item.rewardShops.Count > 0 && !activeSelf)
        {
            // Completing and killing leftover tweens by the gameObject id keeps a re-shown button
            // from stacking loops.
            DOTween.Kill(item.gameObject, true);
            item.gameObject.SetActive(true);

            item.gameObject.transform.localScale = Vector3.one;
            // SetUpdate(true) makes these tweens ignore Time.timeScale, so they still play while
            // the game is paused.
            item.gameObject.transform.DOPunchScale(Vector3.one, 1f, 10, 1f).SetUpdate(true);
            //随机摇晃动画
            var rotationSequence = DOTween.Sequence();
            item.gameObject.transform.eulerAngles = Vector3.zero;
            rotationSequence.Append(item.gameObject.transform
                .DOPunchRotation(Vector3.forward * 45, 1.2f, 3, 1f).SetUpdate(true).SetDelay(5f));
            rotationSequence.SetUpdate(true).SetLoops(-1).SetId(item.gameObject);
            needRebuildLayout = true;
        }
        else if (activeSelf && item.rewardShops.Count <= 0)
        {
            item.gameObject.transform.localScale = Vector3.zero;
            item.gameObject.gameObject.SetActive(false);
            DOTween.Kill(item.gameObject, true);
            needRebuildLayout = true;
        }
        else
        {
            var text = item.gameObject.transform.Find("Text")
                .GetComponent<Text>();
            text.text = item.rewardShops.Count.ToString();
            if (text.gameObject.activeSelf && item.rewardShops.Count <= 1)
            {
                text.gameObject.SetActive(false);
            }
            else if (!text.gameObject.activeSelf && item.rewardShops.Count > 1)
            {
                text.gameObject.SetActive(true);
            }
        }

        if (needRebuildLayout)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
        }
    }


    /// <summary>
    /// Restarts an endless 15 degree shake on every direct child. These tweens use the child
    /// Transform as id, so they are stopped by killing that Transform.
    /// </summary>
    public void HintAllBtn()
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            var btn = transform.GetChild(i);
            DOTween.Kill(btn, true);
            var rotationSequence = DOTween.Sequence();
            btn.eulerAngles = Vector3.zero;
            rotationSequence.Append(btn.DOPunchRotation(Vector3.forward * 15, 3f, 10, 1f));
            rotationSequence.SetLoops(-1).SetUpdate(true).SetId(btn);
        }
    }
}
