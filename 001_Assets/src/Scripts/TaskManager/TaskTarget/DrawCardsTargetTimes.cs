/*
 * A target that adds one per card drawn in the tower-defense scene.
 */
using UnityEngine;
using UnityEngine.Events;

public class DrawCardsTargetTimes : TaskTarget
{
    public override void AddDelegate()
    {
        // Outside that scene no handler is attached, so draws there are not counted.
        if (GameManager.Instance.SceneManager_TD != null)
        {
            var sceneM = GameManager.Instance.SceneManager_TD;
            sceneM.OnDrawCard += OnDraw;
        }


    }
    public override void RemoveDelegate()
    {
        if (GameManager.Instance.SceneManager_TD != null)
        {
            var sceneM = GameManager.Instance.SceneManager_TD;
            sceneM.OnDrawCard -= OnDraw;
        }
    }

    private void OnDraw()
    {
        TargetProgress += 1;
    }
}
