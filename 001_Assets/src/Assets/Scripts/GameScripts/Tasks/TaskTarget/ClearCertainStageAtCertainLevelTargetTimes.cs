/*
 * Counts wins of one stage at one level toward a task target. AddDelegate hooks OnGameOver to the
 * scene manager's game-over event and RemoveDelegate unhooks it. Both do nothing when no scene
 * manager exists.
 */
using UnityEngine;
using UnityEngine.Events;
public class ClearCertainStageAtCertainLevelTargetTimes : TaskTarget
{
    public EStage targetStage;
    public int targetLevel;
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
            if (GameManager.Instance.SceneManager_TD!=null) 
            {
                // A win adds one only when both the current mission's level and stage match the
                // targets.
                if (GameManager.Instance.SceneManager_TD.currentMission.Lv == targetLevel && GameManager.Instance.SceneManager_TD.currentMission.Stage == targetStage) 
                {
                    TargetProgress++;
                }
            }
        }
    }
}
