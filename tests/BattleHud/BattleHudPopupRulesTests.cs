using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Rules of the pop-ups the HUD's jobs rest on, on the program's own panels: rewards that arrive while the
// item pop-up is held back (a cutscene plays) wait and are shown when it is released, and a close right after it shows
// is ignored; the bird-food pop-up shows the player's count and hides after its delay in real time, even while paused.
[Collection("Game 6 battle HUD")]
public class BattleHudPopupRulesTests
{
    readonly Game _game;
    public BattleHudPopupRulesTests(Game game) => _game = game;

    [Fact]
    public void HeldRewardsAreShownOnReleaseAndThePopupClosesOnlyAfterItsWait()
    {
        _game.ToCamp();
        var panel = UIManager.Instance.UIItemDisplayPanel;
        panel.hideReward = true;
        var closed = 0;
        panel.SetActive(true, new Dictionary<object, int> { [ETeamSkin.warMaster_ii] = 1 });
        panel.OnConfirm = () => closed++;
        Assert.False(panel.gameObject.activeSelf);

        panel.hideReward = false;
        Assert.True(panel.bActive);
        var shown = panel.itemPanel.GetComponentsInChildren<ObjectItem>();
        Assert.Single(shown);
        Assert.Equal(ETeamSkin.warMaster_ii, shown[0].target);
        Assert.Equal("1", shown[0].number.text);
        Assert.True(shown[0].skinSign.gameObject.activeSelf);

        panel.ClosePanel(); // too soon after showing
        Assert.True(panel.bActive);
        _game.Step(40);
        panel.ClosePanel();
        Assert.False(panel.bActive);
        Assert.Equal(1, closed);
        _game.Step(30);
        _game.NoNewErrors();
    }

    [Fact]
    public void TheBirdfoodPopupShowsTheCountAndHidesAfterItsDelayWhilePaused()
    {
        _game.ToBattle();
        Assert.True(_game.Press("UIPauseBtn"));
        _game.Step(30);
        Assert.Equal(0f, Time.timeScale);
        var panel = UIManager.Instance.UIBirdfoodPanel;
        panel.SetActive(true, 1f);
        Assert.True(panel.gameObject.activeSelf);
        Assert.Equal(ItemManager.birdFood.Value.ToString(), panel.GetComponentInChildren<Text>().text);
        panel.RefreshPanel("+3");
        Assert.Equal("+3", panel.GetComponentInChildren<Text>().text);
        _game.Step(50);
        Assert.True(panel.bActive);
        _game.Step(20); // past one second of real time
        Assert.False(panel.bActive);
        Assert.True(_game.Press("SettingBackBtn"));
        _game.Step(30);
        _game.NoNewErrors();
        _game.ToCamp();
    }
}
