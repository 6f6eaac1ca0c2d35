using Framework.UIKit;
using UnityEngine.UI;
using Xunit;

/// <summary>A panel opened over another (the HUD's settings over the market, both indie) hides it and gives it back
/// when it closes. (Escape, which closes the top panel, is sent by InputManager on Android only, as in the game.)</summary>
[Collection("Game 2 camp")]
public class PanelStackTests
{
    readonly Game _game;
    public PanelStackTests(Game game) => _game = game;

    [Fact]
    public void TheSettingsOverTheMarketHideItAndGiveItBackOnClose()
    {
        _game.ToCamp();
        CampPanels.Tap(_game.Find("Market"));
        _game.Step(30);
        var market = UIManager.Instance.UIMarketPanel;
        Assert.True(market.bActive);
        Assert.True(_game.Press("UISettingBtn"));
        _game.Step(30);
        Assert.False(market.bActive);
        var (top, under) = Assert.Single(UIManager.Instance.LastUIPanelDict);
        Assert.Equal(new IPanel[] { market }, under);
        Assert.Contains(top, UIManager.Instance.ActiveUIPanelList);

        Assert.True(_game.Press("SettingBackBtn"));
        _game.Step(30);
        Assert.True(market.bActive);
        Assert.DoesNotContain(top, UIManager.Instance.ActiveUIPanelList);
        Assert.Empty(UIManager.Instance.LastUIPanelDict);
        Assert.True(CampPanels.Press(market.transform.Find("backBtn").GetComponent<Button>()));
        _game.Step(30);
        Assert.False(market.bActive);
    }
}
