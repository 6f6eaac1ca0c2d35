using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BraroNia.BirdCamp.Common.API.V1;
using BraroNia.Infra.Messaging;
using BraroNia.RealName.Client;
using BraroNia.Services.Accounts.Features;
using BraroNia.Services.UserAuthService;
using PassportError = BraroNia.Services.UserAuthService.ApiException<BraroNia.Services.UserAuthService.ErrorResponse>;
using CoreKit.Agent;
using CoreKit.Config;
using CoreKit.Platform;
using Generated;
using Generated.BraroNiaSdkClient;
using Newtonsoft.Json.Linq;
using UniRx;
using UnityEngine;
using Xunit;

// K jobs of the SDK core against the BraroNia server stand-in: the project's own service container, clients,
// agents and feature services, signed in as an account the stand-in holds.
[Collection("Engine")]
public class SdkServiceTests : IDisposable
{
    private readonly BraroNiaServer.Server _server = new BraroNiaServer.Server();
    private readonly BraroNiaService _sdk;
    private readonly long _userId;
    private readonly string _token;

    public SdkServiceTests()
    {
        Engine.Reset();
        Environment.SetEnvironmentVariable("BRARONIA_SERVER_URL", _server.Url);
        Environment.SetEnvironmentVariable("BRARONIA_MSG_URL", _server.MqttUrl);
        _sdk = new BraroNiaService(new GameConfig
        {
            Id = "7", Version = "1.0.0", Distro = new DistroInfo { Id = "pc", Name = "pc", DeliveryPlatform = "pc" }
        });
        _userId = _server.AddAccount("alice@example.com", "secret");
        var login = Run(new UserAuthClient(_server.Url, _sdk.httpClient)
            .LoginByPasswordAsync(UniversalSdkType.Email, "alice@example.com", "secret", new RequestContext()));
        _token = login.result.Session.Token;
        _sdk.core.Context.Token = _token;
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("BRARONIA_SERVER_URL", null);
        Environment.SetEnvironmentVariable("BRARONIA_MSG_URL", null);
        _server.Dispose();
    }

    /// <summary>Wait for a task while the game loop runs (continuations may come back on the main thread).</summary>
    private static T Run<T>(Task<T> task)
    {
        for (var i = 0; i < 1000 && !task.IsCompleted; i++)
        {
            Engine.Step();
            Thread.Sleep(5);
        }

        return task.Result;
    }

    [Fact]
    public void SignInAcceptsTheHeldAccountAndRefusesAWrongPassword()
    {
        Assert.False(string.IsNullOrEmpty(_token));
        var wrong = Assert.Throws<AggregateException>(() => Run(new UserAuthClient(_server.Url, _sdk.httpClient)
            .LoginByPasswordAsync(UniversalSdkType.Email, "alice@example.com", "nope", new RequestContext())));
        var error = Assert.IsType<PassportError>(wrong.InnerException);
        Assert.Equal("InvalidArgument", error.Response.Error);
    }

    [Fact]
    public void CoreAnswersServerTimeDynamicConfigAndQuestionnaire()
    {
        var now = Run(_sdk.core.GetUtcDateTimeFromRemoteServer().ToTask());
        Assert.True(Math.Abs((now - DateTimeOffset.UtcNow).TotalSeconds) < 30);

        _server.DynamicConfig = "{\"Dynamic\":{\"disableGiftCode\":true}}";
        var config = Run(_sdk.core.FetchServerDynamicConfig<Dictionary<string, JObject>>());
        Assert.True(config.IsOk());
        Assert.True((bool)config.Data["Dynamic"]["disableGiftCode"]);

        Assert.False(Run(_sdk.core.IsAnswered("https://survey/1")));
        _server.AnsweredQuestionnaires.Add("https://survey/1");
        Assert.True(Run(_sdk.core.IsAnswered("https://survey/1")));
    }

    [Fact]
    public void GiftCodeExchangesOnceAndUnknownCodesAreRefused()
    {
        _server.GiftCodes["WELCOME"] = "gems";
        var first = Run(_sdk.core.ExchangeAsync("WELCOME").ToTask());
        Assert.True(first.IsOk());
        Assert.Equal("gems", first.Data.PayLoad);

        var again = Run(_sdk.core.ExchangeAsync("WELCOME").ToTask());
        Assert.False(again.IsOk());
        Assert.Equal(409, again.Error.StatusCode);
        Assert.Equal(404, Run(_sdk.core.ExchangeAsync("NOPE").ToTask()).Error.StatusCode);
    }

    [Fact]
    public void LanguageSwitchSetsTheRequestHeader()
    {
        _sdk.SwitchCoreLanguage(SystemLanguage.English);
        Run(_sdk.core.IsAnswered("x"));
        Assert.Equal("en_us", _server.Requests.Last(r => r.route == "questionnaire/answered").headers["X-Language"]);
    }

    [Fact]
    public void CloudSavePlayerDataAndLeaderboardGoThroughTheIntegrations()
    {
        _sdk.AddSaveIntegration(_server.Url).AddPlayerDataIntegration(_server.Url).AddLeaderBoardIntegration(_server.Url);
        var kv = _sdk.GetIntegration<KVSaveClient>("KVSave");
        Assert.False(Run(kv.HasKeyAsync(new QueryStringArgs { Key = "Save" })).Value);
        Run(kv.SetStringAsync(new SetStringArgs { Key = "Save", Value = "{\"level\":3}" }).ContinueWith(_ => 0));
        Assert.Equal("{\"level\":3}", Run(kv.GetStringAsync(new QueryStringArgs { Key = "Save" })).Value);

        var data = _sdk.GetIntegration<PlayerDataClient>("PlayerData");
        var player = Run(data.FetchAsync());
        Assert.Equal(_userId, player.playerId);
        Assert.True(player.isNewPlayer);
        var buy = new ItemOperateRequest("buy").Operate(new ServerItem { Tid = 3, Key = 1 }, 5, OperateType.Add);
        var bought = Run(data.MarketBuyAsync(buy));
        Assert.Equal(5, bought.items.Single().Cnt);
        Assert.Equal(5, Run(data.FetchAsync()).items.Single(i => i.Tid == 3).Cnt);

        var board = _sdk.GetIntegration<LeaderBoardClient>("LeaderBoard");
        Run(board.ReportScoreAsync(new ReportRequest { Scene = "s1", Score = 42 }).ContinueWith(_ => 0));
        Assert.Equal(42, Run(board.GetLeaderBoardAsync(new SceneRequest { Scene = "s1" })).Top100.Single().Score);
    }

    [Fact]
    public void MailIsListedReadClaimedWithAPushAndDeleted()
    {
        var mailId = _server.AddMail(_userId, "gift", ("3:1", 2));
        var messaging = new MessagingClient(7, _server.MqttUrl);
        Run(messaging.ConnectAsUser(_userId, _token).ContinueWith(_ => 0));
        var pushed = new ManualResetEventSlim();
        messaging.OpenSubscribingConnection($"bird-camp/mailbox-attachments/{_userId}").OnReceiveStringMessage += (m, mime) => pushed.Set();
        for (var i = 0; i < 100 && _server.Broker.SubscriberCount($"bird-camp/mailbox-attachments/{_userId}") == 0; i++) Thread.Sleep(10);

        _sdk.AddMailIntegration();
        var mail = _sdk.GetIntegration<Mail>("Mail");
        Assert.Equal(mailId, Run(mail.GetMailsAsync(new Dictionary<string, string>())).Mails.Single().MailBox.MailBoxId);
        Run(mail.ReadMailsAsync(new List<Guid> { mailId }));
        Assert.Equal(BraroNia.MailService.V1.MailErrCode.Ok, Run(mail.AcceptAttachmentsAsync(new List<Guid> { mailId })).ErrCode);
        Assert.True(pushed.Wait(5000));
        Assert.Equal(BraroNia.MailService.V1.MailErrCode.Failed, Run(mail.AcceptAttachmentsAsync(new List<Guid> { mailId })).ErrCode);
        Run(mail.DeleteMailsAsync(new List<Guid> { mailId }));
        Assert.Empty(Run(mail.GetMailsAsync(new Dictionary<string, string>())).Mails);
        messaging.Disconnect();
    }

    [Fact]
    public void PurchaseEndsUnpaidAndIsClaimedOnlyAfterTheOrderIsPaid()
    {
        var payment = new Payment(_sdk.httpClient);
        var sku = _server.Skus[0].id;
        var purchase = Run(payment.Purchase(sku, 1).ToTask());
        Assert.False(purchase.IsOk());                       // no store on this device: the order stays unpaid
        var order = _server.Orders.Single();
        Assert.Equal(0, order.Status);
        Assert.Empty(Run(payment.ListUnclaimedOrder().ToTask()).Unwrap());

        _server.MarkOrderPaid(order.Id);
        var unclaimed = Run(payment.ListUnclaimedOrder().ToTask()).Unwrap().Single();
        var claimed = Run(payment.ClaimOrder(unclaimed).ToTask());
        Assert.True(claimed.IsOk());
        Assert.Equal(BraroNia.Payment.V1.OrderStatus.Shipped, claimed.Unwrap().Status);
    }

    [Fact]
    public void AnnouncementsAdsAndRealNameOnThisDevice()
    {
        _server.Announcements.Add(new JObject
        {
            ["id"] = Guid.NewGuid(), ["announcementKind"] = 1, ["availableSince"] = DateTimeOffset.UtcNow,
            ["announcementMultiLangKind"] = 0, ["title"] = "hello", ["payload"] = "world"
        });
        var fetched = new TaskCompletionSource<int>();
        AgentHub.Instance.Announcement.OpenAPI.FetchAnnouncements(r => fetched.TrySetResult(r.Data.Count));
        Assert.Equal(1, Run(fetched.Task));

        Assert.False(AgentHub.Instance.Ad.callIsAdReady("RewardVideo"));
        var failed = false;
        AgentHub.Instance.Ad.callShowAd("RewardVideo", () => { }, () => failed = true, () => { });
        Assert.True(failed);

        var realName = new RealNameClient(_sdk.httpClient, "https://aas.example");
        Assert.True(Run(realName.CheckStatus(DateTimeOffset.UtcNow)).IsOk());
        _server.RealNameVerified = false;
        var refused = Run(realName.CheckStatus(DateTimeOffset.UtcNow));
        Assert.False(refused.IsOk());
        Assert.False(string.IsNullOrEmpty(refused.Error.LocalizationMessage));
    }
}
