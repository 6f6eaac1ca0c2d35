using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// A won battle played by presses, no error logged from its start to the return to the camp: two towers dragged
// onto the building land, the first wave's button and the speed button pressed, each curse the level offers picked;
// the clear's rewards pop up and close on a tap, then the result banner, the next-level bar and the data panel show the
// win with its stars, waves and earned items; the challenge it offers opens, and its back-to-camp takes the player to the camp.
[Collection("Game 6 battle HUD")]
public class BattleHudWinTests : BattleHudTest
{
    public BattleHudWinTests(Game game) : base(game) { }

    [Fact]
    public void AWonBattleShowsTheLevelClearPanelsAndGoesBackToTheCampWithNoErrorLogged()
    {
        _game.ToBattle();
        _game.NoNewErrors();
        DragCard(EPropId.bd_arrowTower_i, BuildLand() + Vector3.left);
        DragCard(EPropId.bd_artillery_i, BuildLand() + Vector3.right);
        Assert.Equal(2, BuildManager.Instance.PlacedBuildingsList.Count);
        NextWave();
        Tap(_game.Find("SpeedUpBtn"));
        var ui = UIManager.Instance;
        var display = ui.UIItemDisplayPanel;
        bool Play()
        {
            var curse = ui.UICurseSelectPanel;
            if (curse && curse.gameObject.activeInHierarchy && curse.bActive) // the level's curse before a wave: the first
                curse.selectionContainer.GetChild(0).GetChild(2).GetComponent<Button>().onClick.Invoke();
            return GameManager.Instance.SceneManager_TD.bGameOver && display.bActive;
        }
        Assert.True(_game.Until(Play, 60 * 100), $"wave {WaveManager.Instance.WaveCount} hearts {HomeBaseController.Instance.Heart}");
        Assert.True(_game.Until(() => { display.GetComponent<Button>().onClick.Invoke(); return !display.bActive; }, 300)); // its tap

        Assert.True(_game.Until(() => ui.UIDataPanel.bActive, 300));
        Assert.True(ui.UIGameOverPanel.bActive && ui.UINextLevelPanel.bActive);
        var data = ui.UIDataPanel;
        Assert.True(data.panelContentWinIcon.gameObject.activeSelf);
        var mission = GameManager.Instance.SceneManager_TD.currentMission;
        Assert.Equal($"{mission.TotalWaveCount}/{mission.TotalWaveCount}", data.waveTxtTxt1.text);
        var stars = AdvanceManager.Instance.encounterStarRequirementList[mission.advance].Count(r => r.IsSatisfy()); // this clear's
        Assert.True(data.titleStarPanel.gameObject.activeSelf);
        Assert.Equal(stars, data.titleStarPanel.Cast<Transform>().Count(s => s.GetChild(1).gameObject.activeSelf));
        Assert.Contains(data.itemPanelList.Cast<Transform>(), i => i.gameObject.activeSelf); // the clear's rewards

        Assert.True(_game.Press("challengeBtn")); // encounter 2 won offers its challenge, whose panel leads back
        _game.Step(30);
        Assert.True(_game.Press("backCampBtn"));
        Assert.True(_game.Until(Scenes.CampReady, 1500));
        Assert.Equal(1f, Time.timeScale);
        _game.NoNewErrors();
    }
}
