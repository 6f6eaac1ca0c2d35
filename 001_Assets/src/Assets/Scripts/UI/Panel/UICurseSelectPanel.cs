/*
 * Lets the player pick one set of curses, each set paired with an optional reward list, shown on
 * cards built from reused children. OnActivate takes either a CurseShop, whose pickList and
 * rewardSet are used, or the lists themselves. SetupCurseSetAndReward copies them, and one
 * selection card is filled per set. A pick goes to the shop when there is one; otherwise
 * OnBtnClick adds the curses through CurseManager and schedules that set's rewards. While the
 * panel is open the game is paused under "indiePanel" and player interaction is off, and
 * OnDeactivateComplete restores both.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UICurseSelectPanel : UIPanel
{
    public static string path = "Assets/Prefabs/UI/TowerDefenseUI/UICurseSelectPanel.prefab";

    /// <summary>
    /// The two lists are parallel: curseReward[i] holds the rewards for curseSet[i], and
    /// curseReward may be shorter or empty.
    /// </summary>
    protected List<List<Curse>> curseSet = new List<List<Curse>>();
    protected List<List<FPropNum>> curseReward = new List<List<FPropNum>>();
    public Transform selectionContainer;
    protected CurseShop curseShop;

    public void OnClickBgBtn()
    {
        SetActive(false);
    }

    public override void OnActivate(params object[] objs)
    {
        var gm = GameManager.Instance;
        base.OnActivate(objs);

        // 参数是pickList or a list of curse and reward
        if (objs == null || objs.Length < 1) return;
        curseShop = null; // a wave's own choice: its pick goes to no shop
        if (objs[0] is CurseShop)
        {
            curseShop = objs[0] as CurseShop;
            SetupCurseSetAndReward(curseShop.pickList, curseShop.rewardSet);
        }
        else
        {
            SetupCurseSetAndReward(objs);
        }

        // 给每个诅咒选项赋值
        selectionContainer.DeactivateAllChild();
        int selectionIndex = 0;

        for (int i = 0; i < curseSet.Count; i++)
        {
            var curses = curseSet[i];
            List<FPropNum> rewards = new List<FPropNum>();
            // A set with no matching reward entry gets an empty list, so its reward row stays
            // hidden.
            if (curseReward.Count > i)
                rewards = curseReward[i];
            SetupSelection(curses, rewards, ref selectionIndex);
        }

        // 刷新布局
        LayoutRebuilder.ForceRebuildLayoutImmediate(selectionContainer.GetComponent<RectTransform>());

        PlayerController.Instance.canInteract = false;
        gm.GamePause("indiePanel");
    }

    private void OnEnable()
    {
        DualKawaseBlurCommandBuffer.Register(gameObject);
    }
    private void OnDisable()
    {
        DualKawaseBlurCommandBuffer.UnRegister(gameObject);
    }

    protected void SetupCurseSetAndReward(params object[] objs)
    {
        // 2种数据状态 数据 / cache中数据
        if (objs[0] is List<List<Curse>> curseSetData && curseSetData.Count > 0)
        {
            curseSet.Clear();
            curseReward.Clear();
            foreach (var curses in curseSetData)
            {
                // A null set or null curse logs an error and stops the copy partway, keeping only
                // the sets copied so far.
                if (curses == null)
                {
                    Debug.LogError("Invalid paramaters");
                    return;
                }
                curseSet.Add(new List<Curse>());
                foreach (var curse in curses)
                {
                    if (curse == null)
                    {
                        Debug.LogError("Invalid paramaters");
                        return;
                    }
                    curseSet.Last().Add(curse);
                }
            }

            // Rewards are copied only when a second argument is passed.
            if (objs.Length > 1)
            {
                foreach (var rewards in objs[1] as List<List<FPropNum>>)
                {
                    curseReward.Add(new List<FPropNum>());
                    foreach (var reward in rewards)
                    {
                        curseReward.Last().Add(reward);
                    }
                }
            }

        }
        else
        {
            Debug.LogError("Invalid paramaters");
        }
    }

    protected override void OnDeactivateComplete()
    {
        base.OnDeactivateComplete();

        // 玩家可交互，游戏继续
        PlayerController.Instance.canInteract = true;
        GameManager.Instance.GameResume(false, "indiePanel");
    }

    public void OnBtnClick(Transform btn)
    {
        if (curseShop)
        {
            curseShop.OnInteract(btn);
        }
        else
        {
            // The button's parent is the selection card. Its sibling index matches the set's
            // index, because SetupSelection fills the children in set order.
            var curses = curseSet[btn.parent.GetSiblingIndex()];
            int maxWave = 0;
            for (int i = 0; i < curses.Count; i++)
            {
                var curse = curses[i];
                if (curse.waveRemain > maxWave)
                    maxWave = curse.waveRemain;

                CurseManager.Instance.AddCurse(curse);
            }

            if (curseReward.Count > 0)
            {
                var rewards = curseReward[btn.parent.GetSiblingIndex()];
                // Rewards come due when the longest curse ends. At wave 7, with curses lasting 2
                // and 5 waves, they are scheduled for wave 12.
                int wave = WaveManager.Instance.WaveCount + maxWave;
                CurseManager.Instance.AddCurseRewardWave(wave, rewards);

                // Cleared after scheduling, so the stored rewards are not used a second time.
                curseReward.Clear();
            }
        }

        SetActive(false);
    }

    private void SetupSelection(List<Curse> curses, List<FPropNum> rewards, ref int selectionIndex)
    {
        // Each selection reuses a child by index, spawning a copy of the first when needed. Child
        // 0 holds the curses, child 1 the rewards and child 2 the pick button.
        if (selectionContainer.childCount <= selectionIndex)
            GameManager.Instance.Spawn(selectionContainer.GetChild(0).gameObject, selectionContainer);

        var curseSelection = selectionContainer.GetChild(selectionIndex);
        int curseIndex = 0;

        curseSelection.gameObject.SetActive(true);
        curseSelection.GetChild(0).DeactivateAllChild();
        for (int i = 0; i < curses.Count; i++)
        {
            var curse = curses[i];
            SetupCurseInfo(curseSelection, curse, ref curseIndex);
        }

        var rewardParent = curseSelection.GetChild(1);
        rewardParent.DeactivateAllChild();
        for (int i = 0; i < rewards.Count; i++)
        {
            var reward = rewards[i];
            if (rewardParent.childCount <= i)
                GameManager.Instance.Spawn(rewardParent.GetChild(0).gameObject, rewardParent);

            rewardParent.GetChild(i).GetComponent<ObjectItem>().SetData(reward.id, reward.num, ObjectItem.ObjectItemStyle.Reward, false);
            rewardParent.GetChild(i).gameObject.SetActive(true);
        }

        var btn = curseSelection.GetChild(2).GetComponent<Button>();
        btn.onClick.RemoveAllListeners();
        btn.onClick.AddListener(() => OnBtnClick(btn.transform));
        LayoutRebuilder.ForceRebuildLayoutImmediate(curseSelection.GetComponent<RectTransform>());

        selectionIndex++;
    }

    private void SetupCurseInfo(Transform selectionPanel, Curse curse, ref int curseIndex)
    {
        var curseContainer = selectionPanel.GetChild(0);
        if (curseContainer.childCount <= curseIndex)
            GameManager.Instance.Spawn(curseContainer.GetChild(0).gameObject, curseContainer);
        var curseItem = curseContainer.GetChild(curseIndex);

        curseItem.FindDeepChild("icon").GetComponent<Image>().sprite = curse.icon;
        curseItem.FindDeepChild("name").GetComponent<Text>().text = curse.GetName();
        string curseWaveTxt = I2.Loc.LocalizationManager.GetTranslation("UI/Curse/waveDuration");
        // The localized template gets the remaining wave count as its first placeholder.
        curseWaveTxt = System.String.Format(curseWaveTxt, curse.waveRemain);
        curseItem.FindDeepChild("wave").GetComponent<Text>().text = curseWaveTxt;
        curseItem.FindDeepChild("info").GetComponent<Text>().text = curse.GetInfo();

        curseItem.gameObject.SetActive(true);
        curseIndex++;
    }

    public void GiveUp()
    {
        SetActive(false);
        // With a shop, giving up also ends its interaction and removes the shop building; without
        // one, the panel simply closes.
        if (curseShop)
        {
            curseShop.EndInteract();
            BuildManager.Instance.RemoveBuild(curseShop.transform, false);
        }
    }
}
