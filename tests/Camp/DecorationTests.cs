using System.Linq;
using UnityEngine.UI;
using Xunit;

/// <summary>The decoration board lists the camp scenes (EScene names one camp, the default, where the player is:
/// no travel offered: there is no second camp scene) and its back button closes it.</summary>
[Collection("Game 2 camp")]
public class DecorationTests
{
    readonly Game _game;
    public DecorationTests(Game game) => _game = game;

    [Fact]
    public void TheBoardListsTheDefaultCampWithoutTravelThere()
    {
        _game.ToCamp();
        var errors = _game.Errors.Count;
        CampPanels.Tap(_game.Find("Decoration"));
        _game.Step(30);
        var panel = _game.Find("UIDecorationPanel").GetComponent<UIDecorationPanel>();
        Assert.True(panel.bActive);
        var row = panel.sceneList.GetChild(0);
        Assert.Equal(1, panel.sceneList.childCount);
        Assert.Equal(DecorationManager.Instance.GetCampById(EScene.camp_default).GetTranslatedName(), row.GetComponentInChildren<Text>().text);
        Assert.False(row.GetComponent<Button>().interactable); // the one shown
        Assert.False(panel.confirmBtn.gameObject.activeSelf);  // no travel to the camp the player is in
        Assert.True(SdkManager.Player.Exist(EScene.camp_default)); // held: shown unlocked
        Assert.False(panel.unlockTxt.gameObject.activeSelf);
        Assert.True(CampPanels.Press(panel.transform.Find("backBtn").GetComponent<Button>()));
        _game.Step(30);
        Assert.False(panel.bActive);
        Assert.Empty(_game.Errors.Skip(errors));
    }
}
