/*
 * Adds one to progress each time a mercenary is recruited in the TD scene. Nothing is tracked if
 * no TD scene manager exists when AddDelegate runs.
 */
using UnityEngine;
using UnityEngine.Events;
public class HireMercenaryTargetTimes : TaskTarget
{
    public override void AddDelegate()
    {
        if (GameManager.Instance.SceneManager_TD != null)
        {
            GameManager.Instance.SceneManager_TD.OnRecruitMercenary += OnRecruitMercenary;
        }
    }
    public override void RemoveDelegate()
    {
        if (GameManager.Instance.SceneManager_TD != null)
        {
            GameManager.Instance.SceneManager_TD.OnRecruitMercenary -= OnRecruitMercenary;
        }
    }
    private void OnRecruitMercenary()
    {
        TargetProgress++;
    }
}
