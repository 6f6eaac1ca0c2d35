using MEC;
using UnityEngine;

/// <summary>
/// Provides static upgrade events for players and installations. Each instance hooks the analytics
/// trackers onto them at Start and unhooks them in OnDestroy.
/// </summary>
public class ResearchHouse : Interactable
{
    public static UnityEngine.Events.UnityAction<PlayerUpgradeData> OnPlayerUpgrade;
    public static UnityEngine.Events.UnityAction<InstallationData> OnInstallationUpgrade;

    #region Basic

    private void Start()
    {
        OnPlayerUpgrade += AnalyzeManager.PlayerUgAnalyticsTrack;
        OnInstallationUpgrade += AnalyzeManager.InstallationUgAnalyticsTrack;
    }

    private void OnDestroy()
    {
        OnPlayerUpgrade -= AnalyzeManager.PlayerUgAnalyticsTrack;
        OnInstallationUpgrade -= AnalyzeManager.InstallationUgAnalyticsTrack;
    }

    #endregion
}
