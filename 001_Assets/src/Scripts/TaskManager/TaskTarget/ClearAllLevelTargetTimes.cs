/*
 * A target that counts each cleared game of the final level, optionally starting from the player's
 * earlier mission clear count.
 */
using UnityEngine;
using UnityEngine.Events;

//通关完所有关卡
public class ClearAllLevelTargetTimes : TaskTarget
{
    public bool countFormlyClearTimes = false;

    public override void AddDelegate()
    {
        // Seeds progress only while it is still 0. The setter fires the progress and achieve
        // events, so enough earlier clears can meet the target at once.
        if (TargetProgress == 0 && countFormlyClearTimes)
        {
            TargetProgress += MissionManager.Instance.missionClearTimes.Value;//兼容无任务情况
        }

        if (GameManager.Instance.SceneManager_TD != null)
        {
            var sceneM = GameManager.Instance.SceneManager_TD;
            sceneM.OnGameOver += OnGameOver;
        }
    }
    public override void RemoveDelegate()
    {
        if (GameManager.Instance.SceneManager_TD != null)
        {
            var sceneM = GameManager.Instance.SceneManager_TD;
            sceneM.OnGameOver -= OnGameOver;
        }
    }

    private void OnGameOver(bool gameClear)
    {
        // A win counts only when the current mission's level equals the scene's total level count.
        if (gameClear && GameManager.Instance.SceneManager_TD.currentMission.Lv == GameManager.Instance.SceneManager_TD.TotalLevel && GameManager.Instance.SceneManager_TD != null)
        {
            TargetProgress+=1;
        }
    }

}
