/*
 * Forwards training-camp upgrade events to an analytics tracker, subscribing on Start and
 * unsubscribing on OnDestroy.
 */
using Proxima.TD;
using UnityEngine;
using static TeamManager;

public class TrainCamp : Interactable
{
    //数据分析：训练营升级
    public static UnityEngine.Events.UnityAction<ETeamId, EPropId> OnUpgrade;

    public void Start()
    {
        OnUpgrade += AnalyzeManager.TranCampAnalyticsTrack;
    }

    public void OnDestroy()
    {
        OnUpgrade -= AnalyzeManager.TranCampAnalyticsTrack;
    }
}
