/*
 * Checks the SDK calls the title makes through SdkManager against the server the Game fixture
 * runs. Each test starts an asynchronous call, drives the game loop through Run until the task
 * finishes, and then compares the unwrapped result with what the server holds for the signed-in
 * user's id. The tests share one fixture, so server state carries over from test to test. For that
 * reason the item test measures counts relative to a starting value, and the header test reads the
 * latest matching request. The ad, prompt and sign-in checks read local agents and config and make
 * no server call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BraroNia.BirdCamp.Common.API.V1;
using CoreKit.Agent;
using CoreKit.Config;
using Generated;
using Generated.BraroNiaSdkClient;
using UniRx;
using UnityEngine;
using Xunit;

// The SDK's services as the booted game holds them (the title's container, signed in as the device's guest), against
// the server stand-in the host starts. The ones with views are played in EntranceTests and AccountsTests.
[Collection("Game 8 accounts")]
public class SdkServiceTests
{
    readonly Game _game;
    public SdkServiceTests(Game game) => _game = game;

    BraroNiaServer.Server Server => _game.Server;
    long UserId => SdkManager.userState.User.Id;

    /// <summary>
    /// Pumps the game until the task completes, with a limit of 600, and asserts completion before
    /// reading Result. A stalled call then fails with a message instead of blocking on task.Result.
    /// </summary>
    T Run<T>(Task<T> task)
    {
        Assert.True(_game.Until(() => task.IsCompleted, 600), "the SDK call did not finish");
        return task.Result;
    }

    [Fact]
    public void TitleRegistersTheIntegrationsOnTheServiceContainer()
    {
        Assert.Same(SdkManager.service, BraroNiaService.GetSdk());
        // The keys are sorted ordinally, so the dictionary's own order does not matter. Adding or
        // removing an integration means updating this list.
        Assert.Equal(new[] { "Account", "Agreement", "AntiAddiction", "InternalDebug", "KVSave", "LeaderBoard", "Mail", "Messaging", "Payment", "PlayerData", "RealName" },
            SdkManager.service.integrations.Keys.OrderBy(k => k, StringComparer.Ordinal));
        // The HTTP client must point at the fixture's server, or every other test here would miss
        // it.
        Assert.Equal(new Uri(Server.Url), SdkManager.service.httpClient.BaseAddress);
    }

    [Fact]
    public void CloudSaveIsWrittenAndReadBackThroughSdkManager()
    {
        // The key must be absent from the shared server's save when the test starts, because the
        // first assertion expects HasKey to be false.
        const string key = "SdkServiceTests.K6";
        Assert.False(Run(SdkManager.HasKey(key).ToTask()).Unwrap());
        Assert.True(Run(SdkManager.SetString(key, "{\"level\":3}").ToTask()).IsOk());
        Assert.True(Run(SdkManager.HasKey(key).ToTask()).Unwrap());
        Assert.Equal("{\"level\":3}", Run(SdkManager.GetStringOrDefault(key).ToTask()).Unwrap());
        Assert.Equal("{\"level\":3}", Server.AccountOf(UserId).Save[key]);
    }

    [Fact]
    public void ItemOperationsChangeTheServerHeldItemsAndARefusalComesBackAsAnError()
    {
        // This clears errors left by earlier tests, so the check at the end sees only the refusal
        // logged here.
        _game.NoNewErrors();
        var item = new ServerItem { Tid = 3, Key = 1 };
        // Held items are keyed by (Tid, Key), and a missing entry counts as zero. For example,
        // with before = 0: buying 5 gives 5, removing 9 is more than is held and is refused, and
        // the count stays 5.
        var before = Server.AccountOf(UserId).Items.TryGetValue((3, 1), out var held) ? (int)held["Cnt"] : 0;
        var bought = Run(SdkManager.SendRemoteRequest("MarketBuy", new ItemOperateRequest("buy").Operate(item, 5, OperateType.Add)).ToTask());
        Assert.Equal(before + 5, bought.Unwrap().items.Single().Cnt);

        var refused = Run(SdkManager.SendRemoteRequest("MarketBuy", new ItemOperateRequest("spend").Operate(item, before + 9, OperateType.Remove)).ToTask());
        Assert.False(refused.IsOk());
        Assert.Equal(BraroNia.Services.Core.RequestErrorKind.Custom, refused.Error.Error);
        Assert.Equal(before + 5, (int)Server.AccountOf(UserId).Items[(3, 1)]["Cnt"]);
        // Removing the 5 bought returns the server to its starting count.
        Assert.True(Run(SdkManager.SendRemoteRequest("MarketBuy", new ItemOperateRequest("undo").Operate(item, 5, OperateType.Remove)).ToTask()).IsOk());
        Assert.Contains("ITEM_NOT_ENOUGH", Record.Exception(_game.NoNewErrors)?.Message);   // the refusal is logged
    }

    [Fact]
    public void ReportedScoreIsOnTheBoardThroughSdkManager()
    {
        Assert.True(Run(SdkManager.ReportScore(new ReportRequest { Scene = "sdk-test", Score = 42 }).ToTask()).IsOk());
        var board = Run(SdkManager.GetLeaderBoard(new SceneRequest { Scene = "sdk-test" }).ToTask()).Unwrap();
        Assert.Equal(42, board.Top100.Single().Score);
        Assert.Equal(UserId, board.Top100.Single().PlayerId);
    }

    [Fact]
    public void MailIsListedReadClaimedOnceAndDeletedThroughSdkManager()
    {
        // The mail carries an attachment of item 3:1 with a count of 2. Its returned id is what
        // the list, read, claim and delete calls use.
        var mailId = Server.AddMail(UserId, "gift", ("3:1", 2));
        var ids = new List<Guid> { mailId };
        Assert.Contains(Run(SdkManager.GetMails(null).ToTask()).Unwrap().Mails, m => m.MailBox.MailBoxId == mailId);
        Run(SdkManager.ReadMails(ids).ToTask());
        Assert.Equal(BraroNia.MailService.V1.MailErrCode.Ok, Run(SdkManager.AcceptAttachments(ids).ToTask()).Unwrap().ErrCode);
        // A second claim of the same mail reports Failed, so attachments pay out only once.
        Assert.Equal(BraroNia.MailService.V1.MailErrCode.Failed, Run(SdkManager.AcceptAttachments(ids).ToTask()).Unwrap().ErrCode);
        Run(SdkManager.DeleteMails(ids).ToTask());
        Assert.DoesNotContain(Run(SdkManager.GetMails(null).ToTask()).Unwrap().Mails, m => m.MailBox.MailBoxId == mailId);
    }

    [Fact]
    public void GiftCodeExchangesOnceAndUnknownCodesAreRefused()
    {
        Server.GiftCodes["SDKTEST"] = "gems";
        var first = Run(SdkManager.ExchangeGiftCode("SDKTEST").ToTask());
        Assert.Equal("gems", first.Data.PayLoad);
        // Reusing a code returns 409, and an unknown code returns 404. This happens only after the
        // first exchange has succeeded.
        Assert.Equal(409, Run(SdkManager.ExchangeGiftCode("SDKTEST").ToTask()).Error.StatusCode);
        Assert.Equal(404, Run(SdkManager.ExchangeGiftCode("NOPE").ToTask()).Error.StatusCode);
    }

    [Fact]
    public void QuestionnaireIsAnsweredOnlyOnceTheServerHasTheAnswer()
    {
        Assert.False(Run(SdkManager.service.core.IsAnswered("https://survey/sdk-test")));
        Server.AnsweredQuestionnaires.Add("https://survey/sdk-test");
        Assert.True(Run(SdkManager.service.core.IsAnswered("https://survey/sdk-test")));
    }

    [Fact]
    public void ServerTimeComesFromTheServer()
    {
        var now = Run(SdkManager.service.core.GetUtcDateTimeFromRemoteServer().ToTask());
        // The 30-second tolerance absorbs request latency and any small clock difference.
        Assert.True(Math.Abs((now - DateTimeOffset.UtcNow).TotalSeconds) < 30);
    }

    [Fact]
    public void NoAdIsReadyOnThisDeviceSoShowingOneFails()
    {
        Assert.False(SdkManager.agentHub.Ad.callIsAdReady("RewardVideo"));
        var failed = false;
        SdkManager.LoadAd("RewardVideo", () => { }, () => failed = true);
        // No step runs between the call and this assertion, so the failure callback must be
        // invoked synchronously.
        Assert.True(failed);
    }

    [Fact]
    public void SpecialFunctionsLeaveTheGamesOwnPromptsInChargeOnThisDevice()
    {
        Engine.OpenedUrls.Clear();
        Assert.False(AgentHub.Instance.callCanShowExitDialog()); // the game shows its own exit dialog
        AgentHub.Instance.Special.callReview();
        AgentHub.Instance.Special.callCheckUpdate();
        // No URL was opened, which shows that the review and update calls leave the game to handle
        // these itself.
        Assert.Empty(Engine.OpenedUrls);
    }

    /// <summary>The shipped channel config offers sign-in with e-mail and password first, and as a guest.</summary>
    [Fact]
    public void ChannelConfigurationOffersEmailPasswordAndGuestSignIn()
    {
        Assert.Equal(UniversalSdkType.PasswordAccount, SdkManager.GetLoginType());
        Assert.True(SdkManager.CanGuestLogin());
        Assert.Equal(PasswordAuthAccountType.Email, SdkConfigManager.gameConfig.Distro.GrantTypes.GetPasswordAuth().AllowLogin);
    }

    [Fact]
    public void LanguageAndDeviceGoIntoTheRequestHeaders()
    {
        Run(SdkManager.service.core.IsAnswered("x"));
        // The test takes the last request on this route because earlier tests may also have asked.
        var headers = Server.Requests.Last(r => r.route == "questionnaire/answered").headers;
        Assert.False(string.IsNullOrEmpty(headers["X-Language"]));
        Assert.Equal(SdkManager.service.core.Context.UniqueId, headers["X-Device-Id"]);
    }
}
