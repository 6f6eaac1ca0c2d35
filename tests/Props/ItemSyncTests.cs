using System;
using System.Linq;
using System.Threading.Tasks;
using BraroNia.BirdCamp.Common.API.V1;
using UniRx;
using Xunit;

// Item operations in the booted game: the game answers each one itself, queues it, and the request queue
// replays it with its result to the host's server stand-in, which keeps that state; the result stays in the game.
// The leaderboards answer the best score of each board and the player's rank.
[Collection("Game 3 items")]
public class ItemSyncTests
{
    readonly Game _game;
    public ItemSyncTests(Game game) => _game = game;

    static int Count(EPropId id) => SdkManager.Player.GetValue<EPropId>(id);

    static ServerItem Held(Enum id) => SdkManager.apiPlayer.Value.items.FirstOrDefault(i => i.EqualOther(id.ToServer(0), EqualMode.TidKey));

    T Run<T>(IObservable<T> request)
    {
        var task = request.ToTask();
        Assert.True(_game.Until(() => task.IsCompleted, 300));
        return task.Result;
    }

    /// <summary>Steps until the request queue has replayed every operation; asserts the server holds what the game holds.</summary>
    void Synced()
    {
        Assert.True(_game.Until(() => RequestQueue.Load().Count() == 0, 600), "request queue synced");
        _game.Step(5);
        var held = _game.Server.AccountOf(SdkManager.userState.User.Id).Items;
        foreach (var item in SdkManager.apiPlayer.Value.items)
        {
            Assert.True(held.TryGetValue((item.Tid, item.Key), out var kept), $"server holds {item.Tid}/{item.Key}");
            Assert.Equal(item.Cnt, (int)kept["Cnt"]);
            Assert.Equal(item.Claimed, (int?)kept["Claimed"] ?? 0);
        }
    }

    [Fact]
    public void AddedItemsAndAMarketChestBoughtWithDiamondsKeepTheirResultOnceTheQueueHasSynced()
    {
        _game.ToCamp();
        var errors = _game.Errors.Count;
        var (diamonds, chests, food) = (Count(EPropId.misc_diamond), Count(EPropId.misc_chest_s), Count(EPropId.misc_birdfood));

        // the debug console's additions: every misc item changes without a KeyNotFound from the prop table
        Run(new ItemOperateRequest("debug").Add(EPropId.misc_diamond, 100).Add(EPropId.misc_token, 6)
            .Add(EPropId.misc_coin, 5).Add(EPropId.misc_birdfood, 10).Add(EPropId.misc_chest_m, 1).DebugOperateItem());
        Synced();
        Assert.Equal(diamonds + 100, Count(EPropId.misc_diamond));

        // the market's chest page: a small chest for 50 diamonds
        Run(new ItemOperateRequest("buyChest").MarketBuy(EMarketId.diamond2chest_s_1, 1, false));
        Synced();
        Assert.Equal(diamonds + 50, Count(EPropId.misc_diamond));
        Assert.Equal(chests + 1, Count(EPropId.misc_chest_s));
        Assert.Empty(_game.Errors.Skip(errors));
    }

    // their rewards show in the item pop-up (UIItemDisplayPanel)
    [Fact]
    public void OpenedChestAndClaimedCheckInKeepTheirResultOnceTheQueueHasSynced()
    {
        _game.ToCamp();
        var errors = _game.Errors.Count;
        Run(new ItemOperateRequest("debug").Add(EPropId.misc_chest_s, 1).DebugOperateItem());
        Synced();
        var (diamonds, chests, food) = (Count(EPropId.misc_diamond), Count(EPropId.misc_chest_s), Count(EPropId.misc_birdfood));

        // the backpack opens it: the chest is used up and one of its rewards (100 bird food or 10 diamonds) given
        Run(new ItemOperateRequest("luckyRoll").MarketOpenChest(EPropId.misc_chest_s, 1));
        Synced();
        Assert.Equal(chests - 1, Count(EPropId.misc_chest_s));
        var got = (Count(EPropId.misc_birdfood) - food, Count(EPropId.misc_diamond) - diamonds);
        Assert.True(got == (100, 0) || got == (0, 10), $"{got} bird food and diamonds from the chest");

        // the check-in panel refreshes the first day not claimed yet and claims it
        var day = (EDailyCheckIn)ServerDataTable.GetConfigs(nameof(DailyCheckIn)).First(c => !c.IsClaimed()).trigger.e;
        Run(new ItemOperateRequest("dailyCheckIn").TimeRefresh(day));
        var before = Count(EPropId.misc_diamond);
        Run(new ItemOperateRequest("dailyCheckIn").DailyCheckInComplete(day));
        Synced();
        Assert.Equal(1, Held(day).Claimed);
        Assert.Equal(before + 10 * (int)day, Count(EPropId.misc_diamond));
        Assert.Empty(_game.Errors.Skip(errors));
    }

    [Fact]
    public void LeaderboardsAnswerEachBoardsTopScoreAndThePlayersRank()
    {
        _game.ToCamp();
        Run(SdkManager.ReportScore(new ReportRequest { Scene = "8#1_2", Score = 42 }));
        var boards = Run(SdkManager.GetLeaderBoards(new BoardsRequest { Boards = new[] { "8#1_2", "9#1_2" } })).Unwrap();
        Assert.Equal(42, boards.Top1["8#1_2"].Score);
        Assert.Equal(SdkManager.userState.User.Id, boards.Top1["8#1_2"].PlayerId);
        Assert.Equal(1, boards.Rank["8#1_2"]);
        Assert.False(boards.Top1.ContainsKey("9#1_2"));        // nobody has a score there yet
        Assert.Equal(0, boards.Rank["9#1_2"]);
    }
}
