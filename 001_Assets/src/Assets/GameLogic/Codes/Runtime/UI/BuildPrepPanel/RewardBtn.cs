/*
 * A PropBtn whose detail panel shows only a reward string, passed in through SetupBtn, in its
 * "info" child.
 */
using UnityEngine;
using UnityEngine.UI;

public class RewardBtn : PropBtn
{
#region 奖励表现
    private string rewardText;
#endregion
#region 重载方法

    public override bool SetupDetailPanel()
    {
        // With no text the panel does not open.
        if (rewardText == null || rewardText == "")
        {
            return false;
        }
        detailPanel.DeactivateAllChild();
        detailPanel.FindDeepChild("info").GetComponent<Text>().text = rewardText;
        detailPanel.FindDeepChild("info").gameObject.SetActive(true);
        return true;
    }

    public override void SetupBtn(object obj)
    {
        rewardText = obj as string;
        base.SetupBtn(obj);
    }


#endregion




}
