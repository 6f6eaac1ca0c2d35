/*
 * Adds one to progress for every installation use the TD scene reports, whatever its EPropId. It
 * never subscribes if no TD scene manager exists at AddDelegate time.
 */
using UnityEngine.Events;
using UnityEngine;
public class InstallationUseTargetTimes:TaskTarget
{
    public override void AddDelegate()
    {
        if (GameManager.Instance.SceneManager_TD!=null) 
        {
            GameManager.Instance.SceneManager_TD.OnUseInstallation += OnUseInstallation;
        }
    }
    public override void RemoveDelegate()
    {
        if (GameManager.Instance.SceneManager_TD != null)
        {
            GameManager.Instance.SceneManager_TD.OnUseInstallation -= OnUseInstallation;
        }
    }
    private void OnUseInstallation(EPropId id)
    {
        TargetProgress++;
    }
}
