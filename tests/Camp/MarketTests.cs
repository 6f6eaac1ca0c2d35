using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static CampPlay;

/// <summary>The market building's panel: a chest bought with diamonds (refused without them) and opened; a diamond
/// pack on the charge page left unpaid (billing answers unpaid), the built-in list shown before the SKU list comes; the
/// token shop, the bird food shop, the diamond exchange and the recovery with their rows.</summary>
[Collection("Game 2 camp")]
public class MarketTests
{
    readonly Game _game;
    public MarketTests(Game game) => _game = game;

    UIMarketPanel Open() => CampPlay.Open(_game, "Market", () => UIManager.Instance.UIMarketPanel);

    void Close(UIMarketPanel market) => CampPlay.Close(_game, market, market.transform.Find("backBtn").GetComponent<Button>());

    /// <summary>Opens one small chest: none held, so the exchange offers one for diamonds and confirm buys it.</summary>
    void BuyAndOpen(UIMarketPanel market)
    {
        Assert.True(CampPanels.Press(market.chestOpenPageOneTimeBtn));
        _game.Step(10);
        Assert.True(market.chestOpenPageExchange.gameObject.activeInHierarchy);
        Assert.True(CampPanels.Press(market.image1ConfirmBtn));
        Assert.True(_game.Until(() => market.chestOpenPageOneTimeBtn.interactable, 600));
        _game.Step(30);
    }

    [Fact]
    public void AChestIsBoughtWithDiamondsAndOpenedAndRefusedWithoutThem()
    {
        var market = Open();
        var errors = _game.Errors.Count;
        var price = market.diamondShopStocks.Single(s => s.marketId == EMarketId.diamond2chest_s_1).price.num;
        Assert.Equal(0, Count(EPropId.misc_chest_s));
        var (diamonds, food) = (Count(EPropId.misc_diamond), Count(EPropId.misc_birdfood));
        if (diamonds < price) // no other job has paid the price yet: refused, then the debug console's diamonds
        {
            BuyAndOpen(market);
            Assert.Equal(diamonds, Count(EPropId.misc_diamond)); // refused
            Assert.False(market.chestOpenPageExchange.gameObject.activeInHierarchy);
            Assert.Equal("AddDiamond done", Proxima.ProximaConsole.Run($"AddDiamond {price}"));
            diamonds += price;
        }
        BuyAndOpen(market);
        Assert.Equal(0, Count(EPropId.misc_chest_s)); // bought, then opened: 100 bird food or 10 diamonds
        var got = (Count(EPropId.misc_birdfood) - food, Count(EPropId.misc_diamond) - (diamonds - price));
        Assert.True(got == (100, 0) || got == (0, 10), $"{got} bird food and diamonds from the chest");
        var display = UIManager.Instance.UIItemDisplayPanel;
        Assert.True(display.bActive); // the rewards shown
        Assert.True(CampPanels.Press(display.GetComponent<Button>()));
        _game.Step(30);
        Close(market);
        Assert.Empty(_game.Errors.Skip(errors));
    }

    [Fact]
    public void ADiamondPackIsLeftUnpaid()
    {
        var market = Open();
        var errors = _game.Errors.Count;
        var (tokens, orders) = (Count(EPropId.misc_token), _game.Server.Orders.Count);
        Assert.True(CampPanels.Press(market.pageSelectBtn2.GetComponent<Button>())); // the charge page
        _game.Step(10);
        var card = market.scrollListTsfTsf1.GetChild(0);
        Assert.Equal("¥6.00", card.GetChild(3).GetComponentInChildren<Text>().text);
        Assert.True(CampPanels.Press(card.GetComponent<Button>()));
        _game.Step(10);
        Assert.Equal("Buy ¥6.00", market.confirmText1.text);
        Assert.True(CampPanels.Press(market.bgConfirmBtn));
        _game.Step(10);
        Assert.Equal("Purchase notice", Object.FindObjectOfType<DialogView>().topTitleTxt.text);
        Assert.True(_game.Press("CancelBtn")); // a guest is asked to bind first: "pay directly"
        Assert.True(_game.Until(() => EntranceTests.Shown("NonePayWays") != null, 300), "the cashier has no pay way here");
        EntranceTests.Tap("GlobalAggregationPayWayPanel", "PayPanel/Center/CancelBtn");
        _game.Step(120);
        Assert.Equal(orders + 1, _game.Server.Orders.Count);
        Assert.Equal(0, _game.Server.Orders.Last().Status); // unpaid
        Assert.Equal(tokens, Count(EPropId.misc_token));

        var stocks = market.chargeStocks.ToList(); // as before the SKU list comes (or when it comes empty): the built-in list
        market.chargeStocks.Clear();
        Assert.True(CampPanels.Press(market.pageSelectBtn2.GetComponent<Button>()));
        _game.Step(10);
        Assert.Equal(4, market.scrollListTsfTsf1.Cast<Transform>().Count(c => c.gameObject.activeSelf));
        Assert.Equal("---", market.scrollListTsfTsf1.GetChild(3).GetChild(3).GetComponentInChildren<Text>().text);
        market.chargeStocks = stocks;
        Close(market);
        Assert.Empty(_game.Errors.Skip(errors));
    }

    /// <summary>The token shop: the ad's free diamonds (no ad ready), a token row and the monthly card refused without
    /// tokens; the bird food shop and the diamond exchange offer their buy sheet only when the price is held; the recovery
    /// trades a small scroll (the debug console's) for bird food.</summary>
    [Fact]
    public void TheOtherPagesShowTheirRowsAndTakeAPress()
    {
        var market = Open();
        var errors = _game.Errors.Count;
        Transform Press(RectTransform page, Transform list) // the page's first row pressed
        {
            Assert.True(CampPanels.Press(page.GetComponent<Button>()));
            _game.Step(10);
            Assert.True(CampPanels.Press(list.GetChild(0).GetComponent<Button>()));
            _game.Step(10);
            return list.GetChild(0);
        }

        var tabs = market.transform.Find("pageSelect").Cast<Transform>().Select(p => p.GetComponentInChildren<Text>().text);
        Assert.Equal("Chests Token shop Top up Bird food Exchange Recovery", string.Join(" ", tabs)); // the tabs' labels
        var (tokens, diamonds) = (Count(EPropId.misc_token), Count(EPropId.misc_diamond));
        Assert.True(tokens < 6, $"{tokens} tokens");
        Press(market.pageSelectBtn1, market.scrollListTsf0); // the ad's free diamonds: no ad ready
        Assert.Equal("Monthly card", market.contentGiftList.GetChild(0).Find("title").GetComponent<Text>().text);
        Assert.Equal(2, market.scrollListTsf0.Cast<Transform>().Count(r => r.gameObject.activeSelf)); // and 60 diamonds for 6 tokens
        foreach (var button in new[] { market.scrollListTsf0.GetChild(1), market.contentGiftList.GetChild(0).GetChild(1) })
        {
            Assert.True(CampPanels.Press(button.GetComponent<Button>()));
            _game.Step(10);
            Assert.False(market.tokenShopPageExchange.gameObject.activeSelf);
        }
        Assert.Equal((tokens, diamonds), (Count(EPropId.misc_token), Count(EPropId.misc_diamond)));

        Press(market.pageSelectBtn3, market.scrollListBirdFood); // a small chest for 500 bird food
        Assert.Equal(Count(EPropId.misc_birdfood) >= 500, market.birdFoodPageExchange.gameObject.activeSelf);
        Press(market.pageSelectBtn4, market.scrollListDiamond); // a small chest for 50 diamonds
        Assert.Equal(Count(EPropId.misc_diamond) >= 50, market.diamondExchangePageExchange.gameObject.activeSelf);
        CampPanels.Press(market.diamondBgCloseBtn);

        Assert.Equal("AddItem done", Proxima.ProximaConsole.Run("AddItem 8_289 1")); // a small scroll
        _game.Step(30);
        var food = Count(EPropId.misc_birdfood);
        Press(market.pageSelectBtn5, market.scrollListRecovery); // 10 bird food for it
        Assert.True(CampPanels.Press(market.diamondBgConfirmBtn1));
        Assert.True(_game.Until(() => Count(EPropId.misc_birdfood) == food + 10, 600));
        CampPlay.TapAwayRewards(_game);
        _game.Step(30);
        Close(market);
        Assert.Empty(_game.Errors.Skip(errors));
    }
}
