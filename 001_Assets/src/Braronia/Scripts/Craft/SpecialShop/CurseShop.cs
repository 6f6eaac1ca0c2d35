/*
 * Offers two curse choices, each optionally paired with a reward list, and applies the chosen
 * curse when the next wave is about to begin. Choices are drawn from the mission's wave selection
 * preset. A static Random.State, seeded from the mission seed, is restored before each draw and
 * saved after it, so successive shops in one mission continue the same sequence. BeginInteract
 * builds the choices on demand, and OnInteract records the chosen slot.
 * AddRemoveCursePreNextWaveBegin, hooked to the wave manager, then adds the curses and schedules
 * their rewards, or closes and removes the shop if nothing was picked.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class CurseShop : RewardShop
{
    /* Deterministically pick what will be selected in the shop (using the seed). */
    protected static int seed = -1;
    /// <summary>
    /// Shared across all shops, so each draw continues from where the previous shop's draw stopped,
    /// unaffected by other Random calls in between.
    /// </summary>
    protected static Random.State curseShopRandomState;

    public List<List<Curse>> pickList = new List<List<Curse>>();
    public List<List<FPropNum>> rewardSet = new List<List<FPropNum>>();

    public override UIPanel InteractUIPanel
    {
        // If the stored panel is not in a valid scene, it is instantiated under the window canvas
        // and the instance replaces the stored reference.
        get
        {
            if (InteractPanel == null && UIManager.Instance)
            {
                InteractPanel = UIManager.Instance.UICurseSelectPanel;
            }
            if (InteractPanel.gameObject.scene.IsValid())
            {
                return InteractPanel;
            }
            InteractPanel = Framework.Factory.SpawnFactory.Spawn<UIPanel, RectTransform>(InteractPanel, UIManager.Instance.WindowUICanvas);
            return InteractPanel;
        }
        set
        {
            InteractPanel = value;
        }
    }
    public override void OnEnable()
    {
        base.OnEnable();
        // Reseeds only when the mission seed differs from the last one used, so re-enabling in the
        // same mission keeps the sequence going.
        if (seed != GameManager.Instance.SceneManager_TD.currentMission.Seed)
        {
            UnityEngine.Random.InitState(GameManager.Instance.SceneManager_TD.currentMission.Seed);
            curseShopRandomState = UnityEngine.Random.state;
            seed = GameManager.Instance.SceneManager_TD.currentMission.Seed;
        }

        // Nulling the lists makes the next BeginInteract rebuild the choices.
        pickList = null;
        rewardSet = null;
        pickedIndex = -1;
    }
    protected override void Start()
    {
        if (!InteractUIPanel)
        {
            InteractUIPanel = UIManager.Instance.UICurseSelectPanel;
        }
        if (WaveManager.Instance)
        {
            WaveManager.Instance.OnPreBeginNextWave += AddRemoveCursePreNextWaveBegin;
        }
        base.Start();
    }
    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (WaveManager.Instance)
        {
            WaveManager.Instance.OnPreBeginNextWave -= AddRemoveCursePreNextWaveBegin;
        }
    }
    public override int GetBtnNum()
    {
        if (pickList != null)
        {
            return pickList.Count;
        }
        return 0;
    }
    public override void BeginInteract()
    {
        // Rebuilds when there is no list yet or it holds fewer choices than ModedChoiceNum minus
        // interactCount.
        if (pickList == null || pickList.Count < ModedChoiceNum - interactCount)
        {
            InitPickList();
        }
        base.BeginInteract();
    }
    public void InitPickList()
    {
        pickList = new List<List<Curse>>();
        rewardSet = new List<List<FPropNum>>();
        Random.state = curseShopRandomState;
        FMission mission = GameManager.Instance.SceneManager_TD.currentMission;
        LevelWaveEnemyPreset preset = mission.selectedLevelPreset;
        WaveSelectionPreset selectionPreset = preset.waveSelectionPool[mission.selectionPoolIndex];
        List<Curse> curses = selectionPreset.GetMultiCurses(waveIndex, 2);

        for (int i = 0; i < 2; i++)
        {
            pickList.Add(new List<Curse>());
            pickList.Last().Add(curses[i]);
            // A reward list is added only when rewards exist, so rewardSet is either empty or
            // indexed like pickList.
            List<FPropNum> v = selectionPreset.curseRewardWaveDict.LastAvailItem(waveIndex);
            int count = v == null ? 0 : v.Count;
            if (count > 0)
            {
                rewardSet.Add(new List<FPropNum>());
            }

            for (int j = 0; j < count; j++)
            {
                FPropNum f = new FPropNum();
                f.id = v[j].id;
                f.teamId = v[j].teamId;
                //for now, duped buff score penalty is not applied to shop reward
                float n = v[j].num * GameManager.Instance.SceneManager_TD.GetBfRwdMultiplier;
                n *= preset.GetBossWave(waveIndex) ? selectionPreset.bossWaveRwdNumMod : 1f;
                f.num = Mathf.RoundToInt(n);
                rewardSet.Last().Add(f);
            }
        }
        curseShopRandomState = UnityEngine.Random.state;
    }
    protected int pickedIndex = -1;
    public override void OnInteract(Transform btn = null)
    {
        base.OnInteract(btn);
        // The choice index is taken from the button's parent, so each choice's buttons share one
        // parent.
        pickedIndex = btn.parent.GetSiblingIndex();
        // Once the shop is no longer interactable, it removes its build immediately.
        if (!CheckInteractable())
        {
            BuildManager.Instance.RemoveBuild(transform, false);
            return;
        }
        InteractUIPanel.RefreshPanel(this);
    }
    public void AddRemoveCursePreNextWaveBegin()
    {
        if (!WaveManager.Instance)
        {
            return;
        }
        if (WaveManager.Instance.WaveCount == waveIndex) // the shop after wave N (UIRewardPanel: waveIndex = N) acts as wave N + 1 begins
        {
            if (pickedIndex >= 0)
            {
                List<Curse> curses = pickList[pickedIndex];
                int maxWaveRemain = 0;
                for (int i = 0; i < curses.Count; i++)
                {
                    Curse curse = curses[i];
                    if (curse.waveRemain > maxWaveRemain)
                    {
                        maxWaveRemain = curse.waveRemain;
                    }
                    CurseManager.Instance.AddCurse(curse);
                }

                if (rewardSet.Count > 0)
                {
                    List<FPropNum> rewards = rewardSet[pickedIndex];
                    // Rewards become due after the longest curse ends, e.g. WaveCount 4 with a
                    // maximum waveRemain of 3 gives wave 7.
                    int validWave = WaveManager.Instance.WaveCount + maxWaveRemain;
                    CurseManager.Instance.AddCurseRewardWave(validWave, rewards);
                }
                pickList.Clear();
                rewardSet.Clear();
                pickedIndex = -1;
            }
            else
            {
                // With nothing picked, the shop closes and removes itself when the wave begins.
                EndInteract();
                BuildManager.Instance.RemoveBuild(transform, false);
            }
        }
    }

    /// <summary>
    /// Forces a reseed on the next OnEnable unless the mission seed is 0.
    /// </summary>
    public static void ResetSeed()
    {
        seed = 0;
    }
}
