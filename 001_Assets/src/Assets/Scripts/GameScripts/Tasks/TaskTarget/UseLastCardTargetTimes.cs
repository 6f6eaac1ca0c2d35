/*
 * Adds one to progress whenever the TD scene reports that the last card was used. It subscribes
 * only if a TD scene manager exists when AddDelegate runs.
 */
using UnityEngine.Events;
using UnityEngine;
public class UseLastCardTargetTimes : TaskTarget
{
    public override void AddDelegate()
    {
        if (GameManager.Instance.SceneManager_TD != null)
        {
            GameManager.Instance.SceneManager_TD.OnUseLastCard += OnUseLastCard;
        }
    }
    public override void RemoveDelegate()
    {
        if (GameManager.Instance.SceneManager_TD != null)
        {
            GameManager.Instance.SceneManager_TD.OnUseLastCard -= OnUseLastCard;
        }
    }
    private void OnUseLastCard()
    {
        TargetProgress++;
    }
}
