/*
 * Rebuilds this object's layout and its children's at once on each localization event, subscribed
 * from Awake until OnDestroy, and again 0.1 seconds after each enable.
 */
using Extensions;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class ReceiverEventRebuild : MonoBehaviour
{
    private void Awake()
    {
        LocalizationManager.OnLocalizeEvent += UpdateLayout;
    }

    private void OnEnable()
    {
        UpdateEx.DelayRun(0.1f, RebuildSelf);
    }

    private void RebuildSelf()
    {
        UpdateLayout();
    }

    private void UpdateLayout()
    {
        transform.ForceChildLayoutUpdates();
        LayoutRebuilder.ForceRebuildLayoutImmediate(transform.rectTransform());
    }

    private void OnDestroy()
    {
        LocalizationManager.OnLocalizeEvent -= UpdateLayout;
    }
}
