/*
 * Counts encounter clears made with at least one buff slot filled: the listener hooks the TD scene
 * manager's clear event and checks the selected slot configuration on each clear.
 */
using System.Linq;
using UnityEngine.Events;

public class ClearAnyEncounterWithTreasureCertainTimes : TaskTarget
{
    #region 服务器登记时用，客户端用不到以下内容	
    public override void AddDelegate()
    {
        if (GameManager.Instance.SceneManager_TD)
        {
            var stdController = GameManager.Instance.SceneManager_TD;
            stdController.OnClearAllLvOfEncounterAdvance += ClearAllLvOfAdvanceListener;
        }
    }

    public override void RemoveDelegate()
    {
        if (GameManager.Instance.SceneManager_TD)
        {
            var stdController = GameManager.Instance.SceneManager_TD;
            stdController.OnClearAllLvOfEncounterAdvance -= ClearAllLvOfAdvanceListener;
        }
    }

    void ClearAllLvOfAdvanceListener(int adv)
    {
        if (GameManager.Instance.SceneManager_TD)
        {
            // A slot is filled when its buffId is not EBuffId.none; with slots [none, A, none] the
            // count is 1, and any count above zero adds exactly one.
            var effectiveSlotNum =
                BuffManager.Instance.SelectSlotConfig.slots.Count(c => c.buffId != EBuffId.none);
            if (effectiveSlotNum > 0)
            {
                this.TargetProgress++;
            }
        }
    }

    #endregion
}
