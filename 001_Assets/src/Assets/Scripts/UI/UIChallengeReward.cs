/*
 * Shows one challenge reward's item and marks it finished once the current wave has passed the
 * reward's wave during a challenge.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIChallengeReward : MonoBehaviour
{
    public ObjectItem objectItem;
    public Image finishIcon;

    [SerializeField]
    private UIChallengePanel.ChallengeRewardData _data;

    public void SetData(UIChallengePanel.ChallengeRewardData data,int currentWave,bool inChallenge = false)
    {
        _data = data;
        if (objectItem)
        {
            objectItem.SetData(data.propId, data.num, false);
        }

        //完成此波奖励
        finishIcon.gameObject.SetActive((currentWave > data.wave) & inChallenge);
    }
}
