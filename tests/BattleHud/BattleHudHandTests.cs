using System.Linq;
using UnityEngine.UI;
using Xunit;

// The hand: in the host's battle the build panel shows a card button per dealt card, the coins, the refresh
// button with its free redraw; a tap on it redraws the hand, spends the free redraw and shows the discard|pile count.
[Collection("Game 6 battle HUD")]
public class BattleHudHandTests : BattleHudTest
{
    public BattleHudHandTests(Game game) : base(game) { }

    [Fact]
    public void TheHandShowsTheDealtCardsAndATapOnRefreshSpendsTheFreeRedraw()
    {
        _game.ToBattle();
        _game.Step(30);
        _game.NoNewErrors();
        var shown = UIManager.Instance.UIBuildPanel.GetComponentsInChildren<BuildBtn>().Where(b => b.gameObject.activeInHierarchy);
        Assert.Equal(BuildManager.Instance.InHandCards.Select(c => c.id), shown.Select(b => b.id));
        Assert.Equal(PlayerController.Instance.Coin.Value.ToString(), UIManager.Instance.UIBuildPanel.coinText.text.text);
        var free = _game.Find("freeRefreshText");
        Assert.True(free.activeSelf);
        Assert.Equal("1", free.GetComponent<Text>().text);

        var battle = GameManager.Instance.SceneManager_TD;
        var redraws = battle.RefreshCount;
        Tap(_game.Find("RefreshBdBtn"));
        _game.Step(5);
        Assert.Equal(redraws + 1, battle.RefreshCount);
        Assert.False(free.activeSelf);
        var bm = BuildManager.Instance;                                                 // the discard|pile count
        Assert.Equal($"{bm.DiscardCards.Count}|{bm.InPileCards.Count}", _game.Find("RefreshBdBtn").transform.Find("remain").GetComponent<Text>().text);
        Assert.Equal(BuildManager.Instance.InHandCards.Count,
            UIManager.Instance.UIBuildPanel.GetComponentsInChildren<BuildBtn>().Count(b => b.gameObject.activeInHierarchy));
        _game.NoNewErrors();
        _game.ToCamp();
    }
}
