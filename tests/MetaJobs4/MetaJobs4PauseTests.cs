using UnityEngine;
using Xunit;

// M21 in-battle pause panel: UIManager.PausePanel is spawned from its prefab; Pause() opens it on the settings page
// (audio tab first), pauses the game and blocks touches; Close() resumes it.
[Collection("Engine")]
public class MetaJobs4PauseTests
{
    [Fact]
    public void M21_PausePanelPausesTheGameOnItsSettingsPageAndCloseResumes()
    {
        MetaJobs4World.Managers();
        Engine.Step();
        var panel = UIManager.Instance.PausePanel;
        Assert.False(panel.gameObject.activeSelf);

        panel.Pause();
        Engine.Step(30);
        Assert.True(panel.bActive);
        Assert.Equal(0f, Time.timeScale);
        Assert.True(PlayerController.Instance.disableEasyTouch);
        Assert.False(PlayerController.Instance.canInteract);
        Assert.False(panel.statusBtn.gameObject.activeSelf);              // no battle scene: settings only
        var setting = panel.setting;
        Assert.True(setting.gameObject.activeSelf && setting.audioPanel.gameObject.activeSelf);
        Assert.False(setting.audioBtn.interactable);
        setting.graphyBtn.onClick.Invoke();                                // switch tab
        Assert.True(setting.graphyPanel.gameObject.activeSelf);
        Assert.False(setting.audioPanel.gameObject.activeSelf);
        Assert.True(setting.audioBtn.interactable);

        panel.Close();
        Engine.Step(30);
        Assert.False(panel.bActive);
        Assert.False(PlayerController.Instance.disableEasyTouch);
        Assert.Equal(1f, Time.timeScale);
        Assert.True(PlayerController.Instance.canInteract);
    }
}
