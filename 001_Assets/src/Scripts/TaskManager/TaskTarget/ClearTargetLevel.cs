/*
 * A target met by clearing one specific level, whose number is stored in targetValue.
 */
using UnityEngine;
using UnityEngine.Events;

public class ClearTargetLevel : TaskTarget
{
    public override void AddDelegate()
    {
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
        // Setting progress straight to targetValue meets it in one step; for example, with
        // targetValue 12, clearing level 12 sets progress to 12.
        if (gameClear && GameManager.Instance.SceneManager_TD != null && GameManager.Instance.SceneManager_TD.currentMission.Lv == this.targetValue)
        {
            TargetProgress = targetValue;
        }

    }
}
