/*
 * Result panel shown after a mission ends. It picks which buttons appear from whether the current
 * mission is passed, the retry allowance and the scene's mission-choose config, then routes clicks
 * to the home base controller or a scene change. RefreshPanel first sets a base state for each
 * button. CheckMissionChooseConfig then overrides it when the scene manager implements
 * IMissionChooseConfig, and finally yields to the next-level button. Update hides four buttons by
 * scale while any interactive panel is open. NextLevel can hold the player back once to point out
 * unclaimed rewards.
 */
using Builtin.Log;
using I2.Loc;
using UnityEngine;
using Spine;
using DG.Tweening;

/// <summary>
/// 胜利界面
/// </summary>
public class UINextLevelPanel : UIPanel
{
    public static string path = "Assets/Prefabs/UI/UINextLevelPanel.prefab";

    public Transform nextLvBtn; 
    public Transform lastLvBtn;
    public Transform retryBtn;
    public Transform backTownBtn;
    public Transform nextMissionBtn;
    public MissionChoose missionChoose;
    
    public override void OnActivate(params object[] objs)
    {
        base.OnActivate(objs);
        
        RefreshPanel(objs);
    }

    /// <summary>
    /// Scale is used instead of SetActive so that the active flags, which RefreshPanel and
    /// NextLevel read, survive being covered by an interactive panel. nextMissionBtn is not touched
    /// here.
    /// </summary>
    private void Update()
    {
        var activeBtnOnSelf = true;
        foreach (var panel in UIManager.Instance.ActiveUIPanelList)
        {
            if (panel is UIInteractivePanel)
            {
                activeBtnOnSelf = false;
            }
        }
        nextLvBtn.localScale = activeBtnOnSelf ? Vector3.one : Vector3.zero;
        lastLvBtn.localScale = activeBtnOnSelf ? Vector3.one : Vector3.zero;
        retryBtn.localScale = activeBtnOnSelf ? Vector3.one : Vector3.zero;
        backTownBtn.localScale = activeBtnOnSelf ? Vector3.one : Vector3.zero;
    }

    public override void RefreshPanel(params object[] objs)
    {
        var sceneManager_td = GameManager.Instance.SceneManager_TD;
        if (sceneManager_td.currentMission.bPassed)
        {
            retryBtn.gameObject.SetActive(false);
            backTownBtn.gameObject.SetActive(true);
            var totalLv = sceneManager_td.TotalLevel;

            // Example with TotalLevel 5: missions with Lv 1 to 4 get a next-level button, and Lv 5
            // does not.
            if (GameManager.Instance.SceneManager_TD.currentMission.Lv <= GameManager.Instance.SceneManager_TD.TotalLevel -1) //最後一關不需要下一關
            {
                lastLvBtn.gameObject.SetActive(false);
                nextLvBtn.gameObject.SetActive(true);

                nextLvBtn.GetComponentInChildren<UnityEngine.UI.Text>().text =
                    LocalizationManager.GetTermTranslation(ETranslateType.Prop + "/" + EPropId.itr_homebase + "/" +
                                                            3 + "/" + ETranslateType.PropInteractiveInfo);
            }
            else
            {
                lastLvBtn.gameObject.SetActive(false);
                nextLvBtn.gameObject.SetActive(false);
            }
        }
        else
        {
            lastLvBtn.gameObject.SetActive(false);
            nextLvBtn.gameObject.SetActive(false);

            retryBtn.Find("birdfood").gameObject.SetActive(false);
            // Extra missions get no retry button here, though CheckMissionChooseConfig may show it
            // again after a loss.
            retryBtn.gameObject.SetActive(!sceneManager_td.currentMission.extra);

            backTownBtn.gameObject.SetActive(true);

            // With no free retries left, a retry costs bird food. The button is only clickable
            // when birdFood.Value is at least the cost, for example cost 10 with 8 food is
            // disabled. The cost badge is shown, and the label is lifted 5 units to make room for
            // it.
            if (HomeBaseController.Instance.RetryCount() <= 0)
            {
                var cost = HomeBaseController.Instance.RetryCost();
                retryBtn.GetComponentInChildren<UnityEngine.UI.Text>().text =
                    LocalizationManager.GetTermTranslation(ETranslateType.Prop + "/" + EPropId.itr_homebase + "/" +
                                                            1 + "/" + ETranslateType.PropInteractiveInfo);
                retryBtn.Find("text").GetComponent<RectTransform>().anchoredPosition = Vector2.up * 5f;
                retryBtn.GetComponent<UnityEngine.UI.Button>().interactable = ItemManager.birdFood.Value >= cost;
                retryBtn.Find("birdfood").GetComponentInChildren<UnityEngine.UI.Text>().text = cost.ToString();
                retryBtn.Find("birdfood").gameObject.SetActive(true);
                UIManager.Instance.UIBirdfoodPanel.SetActive(true);
            }
            else
            {
                // Resets the label offset, because the panel may be reused after the paid-retry
                // layout moved it.
                retryBtn.Find("text").GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
                retryBtn.GetComponentInChildren<UnityEngine.UI.Text>().text =
                    LocalizationManager.GetTermTranslation(ETranslateType.Prop + "/" + EPropId.itr_homebase + "/" +
                                                            1 + "/" + ETranslateType.PropInteractiveInfo);
            }
            
        }
        // Runs after the branches above so that the config can override the buttons they set.
        CheckMissionChooseConfig(GameManager.Instance.SceneManager_TD.currentMission.bPassed);
        base.RefreshPanel(objs);

    }
    public void CheckMissionChooseConfig(bool isWin)
    {
        // 判断任务选择配置
        var sceneManager = GameManager.Instance.SceneManager_TD as IMissionChooseConfig;
        if (sceneManager != null)
        {
            bool hasBackConfig = sceneManager.nextMissionMode.CanBack();
            bool hasNextConfig = sceneManager.nextMissionMode.CanNext();

            // After a loss, retry is always shown, and back-to-town appears only when the config
            // allows both back and next.
            if (!isWin)
            {
                retryBtn.gameObject.SetActive(true);
                nextMissionBtn.gameObject.SetActive(false);
                backTownBtn.gameObject.SetActive(hasBackConfig && hasNextConfig);
            }
            else
            {
                retryBtn.gameObject.SetActive(false);
                backTownBtn.gameObject.SetActive(hasBackConfig);
                nextMissionBtn.gameObject.SetActive(hasNextConfig);
                // If the config allows neither direction, back-to-town is forced on so a won
                // mission always has a way out.
                if (!hasBackConfig && !hasNextConfig)
                {
                    Debugger.Error("不可能出现的情况", "E");
                    backTownBtn.gameObject.SetActive(true);
                }
                
            }
            
        }

        // A visible next-level button takes priority and hides both config-driven choices.
        if (nextLvBtn.gameObject.activeSelf)
        {
            nextMissionBtn.gameObject.SetActive(false);
            backTownBtn.gameObject.SetActive(false);
        }
    }

    public void NextLevel()
    {
        // The first click with any active reward that is not a MajorMinorRemover swaps to
        // lastLvBtn, shows a hint text and highlights the reward buttons instead of leaving. Once
        // nextLvBtn is inactive, a later call skips this check. An empty reward list counts as all
        // rewards.
        if (nextLvBtn.gameObject.activeSelf)
        {
            var allReward = true;
            foreach (var reward in UIManager.Instance.UIRewardPanel.AllActiveReward)
            {
                if (reward is not MajorMinorRemover)
                {
                    allReward = false;
                    break;
                }
            }
            if (!allReward)
            {
                nextLvBtn.gameObject.SetActive(false);
                lastLvBtn.gameObject.SetActive(true);

                UIManager.Instance.UIRewardPanel.HintAllBtn();
                lastLvBtn.GetComponentInChildren<UnityEngine.UI.Text>().text =
                    LocalizationManager.GetTermTranslation(ETranslateType.Prop + "/" + EPropId.itr_homebase + "/" +
                                                            2 + "/" + ETranslateType.PropInteractiveInfo);
                return;
            }
        }
        GoToNext();
    }

    public void Retry()
    {
        // The panel and all other UI are closed, and the look-around panel hidden, before control
        // passes to the home base controller.
        SetActive(false);
        UIManager.Instance.ClearAllUI(null);
        UIManager.Instance.UILookAroundPanel.SetActive(false);
        
        HomeBaseController.Instance.Retry(true);
    }

    public void BackTown()
    {
        SetActive(false);
        UIManager.Instance.ClearAllUI(null);
        UIManager.Instance.UILookAroundPanel.SetActive(false);

        HomeBaseController.Instance.BackTown(true);
    }

    public void GoToNext()
    {
        var sceneManagerTD = GameManager.Instance.SceneManager_TD;
        HomeBaseController.Instance.Leave(true);
        SetActive(false);
        UIManager.Instance.ClearAllUI(null);
        UIManager.Instance.UILookAroundPanel.SetActive(false);

        // The current Lv is used as a list index. With Lv 1 stored at index 0, Lv 2 selects index
        // 2, the third entry, as the next mission.
        sceneManagerTD.currentMission = MissionManager.Instance.AvailMissionList[sceneManagerTD.currentMission.Lv];
        //Action delay
        UpdateEx.DelayRun(2f, () =>
        {
            sceneManagerTD.ChangeScene(sceneManagerTD.currentMission.Scene);
        });
    }

    public void OnNextMissionButtonClick()
    {
        var sceneManager = GameManager.Instance.SceneManager_TD as IMissionChooseConfig;
        
        if (sceneManager != null)
        {
            // Nothing happens unless the scene supports mission choosing and its mode allows a
            // next mission. The team-choose flag is copied in before the interaction starts.
            if (sceneManager.nextMissionMode.CanNext()) 
            {
                missionChoose.config.hideTeamChoose = sceneManager.IsHideTeamChoose();
                missionChoose.BeginInteract();
            }
        }

    }
}
