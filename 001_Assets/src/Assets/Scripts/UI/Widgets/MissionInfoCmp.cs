/*
 * Shows the mission's localized name and toggles an info panel, telling listeners whether it
 * opened or closed.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// 暂停/任务面板里的关卡信息：点击展开或收起
/// </summary>
public class MissionInfoCmp : MonoBehaviour
{
    public Text missionTxt;
    public RectTransform content;
    public float _missionInfoYOffset;

    public UnityAction OnShowMission;
    public UnityAction OnHideMission;

    private bool _showing;

    public void UpdateMissionInfo(int advance, EMissionType missionType)
    {
        if (missionTxt)
            missionTxt.text = Framework.Language.Lang.T($"Advance/{missionType.ToString().FirstLetterToUpperCase()}{advance}/Name");
    }

    /// <summary> 展开/收起任务信息 </summary>
    public void ShowMission()
    {
        // Each call flips the state, so ShowMission both opens and closes the panel.
        _showing = !_showing;
        if (content)
        {
            content.gameObject.SetActive(_showing);
            // Only the y position is reset; x keeps its value.
            content.anchoredPosition = new Vector2(content.anchoredPosition.x, _missionInfoYOffset);
        }
        if (_showing)
            OnShowMission?.Invoke();
        else
            OnHideMission?.Invoke();
    }
}
