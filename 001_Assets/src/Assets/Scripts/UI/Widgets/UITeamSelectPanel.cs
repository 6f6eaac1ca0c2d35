/*
 * Offers one button per team passed on activation, up to the number of buttons. A click adds that
 * team to the selected teams and closes the panel.
 */
using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>
/// 开局选队：SetActive(true, 可选队伍列表)，点选后加入 TeamManager.SelectedTeams 并关闭
/// </summary>
public class UITeamSelectPanel : UIPanel
{
    public static string path = "Assets/Prefabs/UI/UITeamSelectPanel.prefab";

    public List<Button> teamBtns = new List<Button>();
    public List<Text> teamNameTxts = new List<Text>();

    private List<ETeamId> _teams = new List<ETeamId>();

    private void Awake()
    {
        for (int i = 0; i < teamBtns.Count; i++)
        {
            // Copying i gives each listener its own index.
            var index = i;
            teamBtns[i].onClick.AddListener(() => SelectTeam(index));
        }
    }

    public override void OnActivate(params object[] objs)
    {
        base.OnActivate(objs);
        // Without a team list argument, the previous list is kept.
        if (objs.Length > 0 && objs[0] is List<ETeamId> teams)
            _teams = teams;
        // Buttons beyond the team count are hidden, and names are filled only as far as both lists
        // reach.
        for (int i = 0; i < teamBtns.Count; i++)
            teamBtns[i].gameObject.SetActive(i < _teams.Count);
        for (int i = 0; i < teamNameTxts.Count && i < _teams.Count; i++)
            teamNameTxts[i].text = _teams[i].GetTranslatedName();
    }

    public void SelectTeam(int index)
    {
        // Out-of-range clicks are ignored.
        if (index < 0 || index >= _teams.Count) return;
        TeamManager.Instance.SelectedTeams.AddNew(_teams[index]);
        SetActive(false);
    }
}
