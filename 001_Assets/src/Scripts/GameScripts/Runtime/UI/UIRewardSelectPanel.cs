/*
 * Lists wave reward options as rows; each row shows the prop ids of one entry in waveRewardList,
 * with icon, localized name and, for supply shops, a team image. Activating the panel pauses the
 * game and blocks player interaction, and OnDeactivateComplete undoes both. Clicking a row spawns
 * all of its props through UIRewardPanel for relatedWave and closes the panel.
 */
using Builtin.Sdk.Extension;
using I2.Loc;
using Proxima;
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIRewardSelectPanel : UIPanel
{
    /// <summary>
    /// 指定关联波数，用于生成指定波数奖励选择
    /// </summary>
    protected List<List<EPropId>> waveRewardList = new List<List<EPropId>>();
    /// <summary>
    /// Set from the first activation argument; it keeps its previous value when no argument is
    /// passed.
    /// </summary>
    protected int relatedWave;

    public static string path = "Assets/Prefabs/UI/UIRewardSelectPanel.prefab";

    public override void OnActivate(params object[] objs)
    {
        var gameManager = GameManager.Instance;
        var missionList = gameManager.SceneManager_TD.currentMission;
        if (objs.Length >= 1)
        {
            relatedWave = ((int)objs[0]);
        }
        base.OnActivate(objs);

        // Rows live under the first child of "content", and row 0 is cloned when more are needed;
        // e.g. 3 options with 2 existing rows adds one clone. Within a row, child 2 is shown once
        // any reward is drawn, child 3 holds icons and child 5 is the button.
        var contentPanel = transform.Find("content").GetChild(0);
        contentPanel.DeactivateAllChild();
        for (int i = 0; i < waveRewardList.Count; i++)
        {
            //创建选择
            if (contentPanel.childCount < i + 1)
            {
                gameManager.Spawn(contentPanel.GetChild(0).gameObject, contentPanel);
            }
            GameObject item = contentPanel.GetChild(i).gameObject;
            var icon = contentPanel.GetChild(i).GetChild(3);
            icon.DeactivateAllChild();
            contentPanel.GetChild(i).GetChild(2).gameObject.SetActive(false);
            if (waveRewardList != null && waveRewardList.Count > i && waveRewardList[i] != null)
            {
                for (int j = 0; j < waveRewardList[i].Count; j++)
                {
                    EPropId reward = waveRewardList[i][j];
                    if (reward != EPropId.none)
                    {
                        if ( reward == EPropId.none)
                        {
                            Debug.Log("bughere");
                            continue;
                        }
                        //创建icon
                        if (icon.childCount <= j)
                        {
                            gameManager.Spawn(icon.GetChild(0).gameObject, icon);
                        }

                        icon.GetChild(j).GetComponent<Image>().sprite = PropManager.GetProp(reward).Image;
                        icon.GetChild(j).gameObject.SetActive(true);
                        icon.GetChild(j).GetChild(0).gameObject.SetActive(false);
                        string nameText = PropManager.GetProp(reward).GetTranslatedName();
                        var teamImage = icon.GetChild(j).GetChild(2).GetComponent<Image>();
                        teamImage.gameObject.SetActive(false);
                        // The major supply shop names the first selected team; string.Format puts
                        // the localized team name into the prop's translated name.
                        if (reward == EPropId.itr_majorBdShop_supply )
                        {
                            var pool = TeamManager.Instance.SelectedTeams;
                            ETeamId teamId = pool[0];
                            string rewardTeamName = LocalizationManager.GetTranslation(ETranslateType.ETeamId + "/" + teamId);
                            nameText = string.Format(nameText, rewardTeamName);
                            teamImage.gameObject.SetActive(true);
                            teamImage.sprite = TeamManager.Instance.TeamPresetDict[teamId].img;
                           
                        }
                        else if (reward == EPropId.itr_minorBdShop_supply)
                        {
                            ETeamId teamId;
                            if (TeamManager.Instance.SelectedTeams.Count < 2)
                            {
                                teamId = TeamManager.Instance.SelectedTeams[0];
                            }
                            else
                            {
                                teamId= TeamManager.Instance.SelectedTeams[1];

                            }
                            string rewardTeamName = LocalizationManager.GetTranslation(ETranslateType.ETeamId + "/" + teamId);
                            nameText = string.Format(nameText, rewardTeamName);
                            teamImage.gameObject.SetActive(true);
                            teamImage.sprite = TeamManager.Instance.TeamPresetDict[teamId].img;
                        }

                        icon.GetChild(j).GetChild(1).GetComponent<Text>().text = nameText;
                        contentPanel.GetChild(i).GetChild(2).gameObject.SetActive(true);
                    }
                }
            }
            //T202208150725 对应波数的选择增强对比
            contentPanel.GetChild(i).GetComponent<Outline>().OutlineWidth = relatedWave >= missionList.TotalWaveCount ? 5 : 0;

            // Copies the index because a lambda capturing the for variable i would see its final
            // value.
            int index = i;
            contentPanel.GetChild(index).GetChild(5).GetComponent<Button>().onClick.RemoveAllListeners();
            contentPanel.GetChild(index).GetChild(5).GetComponent<Button>().onClick.AddListener(() =>
            {
                OnBtnClick(contentPanel.GetChild(index));
                // The listener removes itself, so each row fires once per activation.
                contentPanel.GetChild(index).GetChild(5).GetComponent<Button>().onClick.RemoveAllListeners();
            });
            //显示
            item.SetActive(true);
        }

        // The inner layout is rebuilt first so sizeDelta reflects the rows; that height is then
        // copied to the parent's LayoutElement and the parent rebuilt.
        LayoutRebuilder.ForceRebuildLayoutImmediate(contentPanel.GetComponent<RectTransform>());
        contentPanel.parent.GetComponent<LayoutElement>().preferredHeight =
            contentPanel.GetComponent<RectTransform>().sizeDelta.y;
        LayoutRebuilder.ForceRebuildLayoutImmediate(contentPanel.parent.GetComponent<RectTransform>());

        PlayerController.Instance.canInteract = false;
        // The "indiePanel" key pairs this pause with the resume in OnDeactivateComplete.
        gameManager.GamePause("indiePanel");
    }

    protected override void OnDeactivateComplete()
    {
        base.OnDeactivateComplete();
        PlayerController.Instance.canInteract = true;
        GameManager.Instance.GameResume(false, "indiePanel");
    }

    public void OnBtnClick(Transform btn)
    {
        // The row's sibling index maps back to its option, since rows are built in list order.
        foreach (EPropId reward in waveRewardList[btn.GetSiblingIndex()])
        {
            UIManager.Instance.UIRewardPanel.SpawnReward(WaveManager.CreatePropIdData(reward),relatedWave);
        }

        SetActive(false);
    }
}
