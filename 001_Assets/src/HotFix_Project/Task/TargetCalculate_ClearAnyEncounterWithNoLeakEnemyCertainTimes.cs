/*
 * Counts encounter clears that end with no leaked enemies: the listener hooks the TD scene
 * manager's clear event and adds one to TargetProgress for each clear while the LeakEnemy list is
 * empty.
 */
using UnityEngine.Events;

public class ClearAnyEncounterWithNoLeakEnemyCertainTimes : TaskTarget
{
    #region 服务器登记时用，客户端用不到以下内容	
    public override void AddDelegate()
    {
        // If no TD scene manager exists at registration, nothing is subscribed, so no clears are
        // counted.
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
        if (GameManager.Instance.SceneManager_TD && HomeBaseController.Instance.LeakEnemy.Count <= 0)
        {
            this.TargetProgress++;
        }
    }
    #endregion
}
