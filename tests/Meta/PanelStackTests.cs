using Framework.UIKit;
using UnityEngine;
using Xunit;

// M2 panels: an indie panel hides the panels under it and gives them back when it closes; Escape closes the top panel.
[Collection("Engine")]
public class PanelStackTests
{
    // a game panel closes itself on Close, as the game's panels do
    public class Panel : UIPanel
    {
        public override void Close() => SetActive(false);
    }

    [Fact]
    public void IndiePanelStacksOverOthersAndEscapeClosesItAndRestoresThem()
    {
        var ui = new GameObject("UIManager").AddComponent<UIManager>();
        var game = new GameObject("GameManager").AddComponent<GameManager>();
        try
        {
            var hud = new GameObject("hud").AddComponent<Panel>();
            var window = new GameObject("window").AddComponent<Panel>();
            window.bIndie = true;
            window.listenEscapeBtnEvent = true;

            hud.SetActive(true);
            window.SetActive(true);
            Assert.False(hud.bActive); // deactivated under the indie window
            Assert.Equal(new IPanel[] { window }, ui.ActiveUIPanelList);

            TEngine.GameEvent.Send(EventIds.event_inputEscape);
            Assert.False(window.bActive);
            Assert.True(hud.bActive);
            Assert.Equal(new IPanel[] { hud }, ui.ActiveUIPanelList);
            Assert.Empty(ui.LastUIPanelDict);
        }
        finally
        {
            Object.DestroyImmediate(game.gameObject);
            Object.DestroyImmediate(ui.gameObject);
        }
    }
}
