using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// A post-wave pick in the host's battle: a curse shop on the reward bar (brought here by the debug console's
// AddReward, as a cleared wave brings it) opens the curse choice with the shop's curses, pauses the battle, and a pick
// closes it and resumes, no error logged.
[Collection("Game 6 battle HUD")]
public class BattleHudCurseShopTests
{
    readonly Game _game;
    public BattleHudCurseShopTests(Game game) => _game = game;

    [Fact]
    public void CurseShopOnTheRewardBarOpensItsChoiceAndAPickClosesIt()
    {
        _game.ToBattle();
        _game.NoNewErrors();
        DebugCommands.AddReward(EPropId.itr_curseShop); // what the console runs for "AddReward itr_curseShop"
        _game.Step(30);
        // the reward bar's button that shows the curse shop, as the player sees and taps it
        var btn = UIManager.Instance.UIRewardPanel.GetComponentsInChildren<CurseShopBtn>().Last();
        var shop = btn.curseShop;
        btn.GetComponent<Button>().onClick.Invoke();
        _game.Step(30);
        var panel = UIManager.Instance.UICurseSelectPanel;
        Assert.True(panel.bActive);
        Assert.Equal(0f, Time.timeScale);
        var shown = panel.selectionContainer.GetComponentsInChildren<Text>().Where(t => t.name == "name").Select(t => t.text);
        Assert.Equal(shop.pickList.SelectMany(c => c).Select(c => c.GetName()), shown);

        Assert.True(_game.Press("pickBtn"));
        _game.Step(30);
        Assert.False(panel.bActive);
        Assert.Equal(1f, Time.timeScale);
        _game.NoNewErrors();
        _game.ToCamp();
    }
}
