/*
 * Adds one to progress for each clear of the final level when the summed gameTime of every mission
 * in MissionManager's AvailMissionList is at most targetSec. It listens to OnGameOver only if a TD
 * scene manager exists when AddDelegate runs.
 */
using UnityEngine;
using UnityEngine.Events;
using I2.Loc;
using System.Linq;

public class ClearAllLevelInTargetMinutes : TaskTarget
{
    public float targetSec = 3000;
    public override void AddDelegate()
    {
        if (GameManager.Instance.SceneManager_TD!=null) 
        {
            GameManager.Instance.SceneManager_TD.OnGameOver += OnGameOver;
        }
    }
    public override void RemoveDelegate()
    {
        if (GameManager.Instance.SceneManager_TD != null)
        {
            GameManager.Instance.SceneManager_TD.OnGameOver -= OnGameOver;
        }
    }
    private void OnGameOver(bool gameClear)
    {
        if (gameClear)
        {
            if (GameManager.Instance.SceneManager_TD.currentMission.Lv == GameManager.Instance.SceneManager_TD.TotalLevel) 
            {
                var sum = MissionManager.Instance.AvailMissionList.Sum((m) => m.gameTime);
                // For example, times of 1200 and 1500 sum to 2700, which is under the default
                // 3000, so the clear counts.
                if (sum <= targetSec)
                {
                    TargetProgress++;
                }
            }
        }
    }
    public override string GetTargetInfo(Vector2Int taskID, int targetIndex)
    {
        // Shown in minutes, so the default 3000 displays as 50.
        return string.Format(LocalizationManager.GetTranslation(ETranslateType.Task.ToString()+"/"+string.Format("Task{0}-{1}",taskID.x,taskID.y)+"/"+ETranslateType.TaskTargetInfo.ToString()+"/"+(targetIndex+1)), targetSec/60);
    }
}
