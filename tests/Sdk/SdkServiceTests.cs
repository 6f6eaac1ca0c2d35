using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using BraroNia.BirdCamp.Common.API.V1;
using BraroNia.Infra.Messaging;
using BraroNia.Services.Accounts;
using BraroNia.Services.Accounts.Features;
using BraroNia.Services.Accounts.Sdk;
using BraroNia.Services.Accounts.Utils.UI;
using BraroNia.Services.UserAuthService;
using Builtin.Common;
using Builtin.Sdk;
using CoreKit.Agent;
using CoreKit.Config;
using CoreKit.Platform;
using Generated;
using Generated.BraroNiaSdkClient;
using Newtonsoft.Json.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// K jobs of the SDK core (K1, K6-K13, K15-K22) against the BraroNia server stand-in, through the game's own entries:
// the title's integration chain, SdkManager, Payment, Mail, AgentHub and the BraroNiaService core.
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
        ForgetStatics(typeof(SdkManager), "_mail", "_kvSave", "_payment", "_accountSdk", "_messaging", "_realName",
            "_antiAddiction", "_debugClient", "_leaderBoardClient", "_data", "_player");
        ForgetStatics(typeof(SdkEvents), "LoginResultAction", "LogoutAction", "OnAccountChange");
        _sdk = new BraroNiaService(new GameConfig
        {
            Id = "7", Version = "1.0.0", Distro = new DistroInfo { Id = "pc", Name = "pc", DeliveryPlatform = "pc", AdditionalRules = new AdditionalRules() }
        });
        SdkManager.service = _sdk;
        RegisterPrefabs();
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
        ForgetStatics(typeof(SdkEvents), "LoginResultAction", "LogoutAction", "OnAccountChange");
        SdkManager.service = null;
        Global.sdk = null;
        _server.Dispose();
    }

    /// <summary>The loading pop-ups a request shows: the game's (Loading) and the account SDK's.</summary>
    private static void RegisterPrefabs()
    {
        var loading = Engine.Prefab("Loading");
        loading.AddComponent<Loading>();
        Engine.RegisterAsset("Assets/Prefabs/Others/Loading.prefab", loading);
        var accountLoading = Engine.Prefab("ui_loading");
        accountLoading.AddComponent<RectTransform>();
        accountLoading.AddComponent<BraroNia.Services.Accounts.ExtendGameCanvas.UI.UIWindowLoading>();
        Engine.RegisterAsset("Assets/Resources/AccountSdkPrefabs/ui_loading.prefab", accountLoading);
        var dialog = Engine.Prefab("UIWindowDialog");
        dialog.AddComponent<RectTransform>();
        var window = dialog.AddComponent<UIWindowDialog>();
        window.contentText = Child<Text>(dialog, "Content");
        window.AgreeBtn = Child<Button>(dialog, "Agree");
        window.DisAgreeBtn = Child<Button>(dialog, "DisAgree");
        Engine.RegisterAsset("Assets/Resources/AccountSdkPrefabs/UIWindowDialog.prefab", dialog);
    }

    private static T Child<T>(GameObject parent, string name) where T : Component
    {
        var child = new GameObject(name, typeof(RectTransform));
        child.transform.SetParent(parent.transform, false);
        return child.AddComponent<T>();
    }

    /// <summary>The game's statics hold the clients of an earlier service: a new run starts without them.</summary>
    private static void ForgetStatics(Type type, params string[] names)
    {
        foreach (var name in names)
            type.GetField(name, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)?.SetValue(null, null);
    }

    /// <summary>Wait for a task while the game loop runs (continuations may come back on the main thread).</summary>
    private static T Run<T>(Task<T> task)
    {
        for (var i = 0; i < 1000 && !task.IsCompleted; i++)
        {
            Engine.Step();
            Thread.Sleep(5);
        }

        Assert.True(task.IsCompleted, "the SDK call did not finish");
        return task.Result;
    }

    private static void WaitFor(Func<bool> condition)
    {
        for (var i = 0; i < 500 && !condition(); i++)
        {
            Engine.Step();
            Thread.Sleep(10);
        }

        Assert.True(condition());
    }

    [Fact]
    public void K1_TitleRegistersTheIntegrationsOnTheServiceContainer()
    {
        Global.sdk = null;
        SdkManager.service = null;
        Engine.RegisterScene("Assets/Scenes/Main/Entrance.unity", () => new GameObject("EntranceMarker"));
        var canvas = new GameObject("TitleCanvas", typeof(RectTransform), typeof(Canvas));
        var logo = new GameObject("CompanyLogo", typeof(RectTransform), typeof(CanvasGroup));
        logo.transform.SetParent(canvas.transform, false);
        var health = new GameObject("HealthText", typeof(RectTransform), typeof(Text));
        health.transform.SetParent(canvas.transform, false);
        var holder = new GameObject("SceneManagerTitle");
        holder.SetActive(false);
        var title = holder.AddComponent<SceneManagerTitle>();
        title.companyLogo = logo.transform;
        title.healthText = health.transform;
        holder.SetActive(true);

        WaitFor(() => SceneManagerTitle.isSdkInit);

        Assert.Same(SdkManager.service, BraroNiaService.GetSdk());
        Assert.Equal(new[] { "Account", "AntiAddiction", "InternalDebug", "KVSave", "LeaderBoard", "Mail", "Messaging", "Payment", "PlayerData", "RealName" },
            SdkManager.service.integrations.Keys.OrderBy(k => k, StringComparer.Ordinal));
        Assert.Equal(new Uri(_server.Url), SdkManager.service.httpClient.BaseAddress);
    }

    [Fact]
    public void K6_CloudSaveIsWrittenAndReadBackThroughSdkManager()
    {
        _sdk.AddSaveIntegration(_server.Url);
        Assert.False(Run(SdkManager.HasKey("Save").ToTask()).Unwrap());
        Assert.True(Run(SdkManager.SetString("Save", "{\"level\":3}").ToTask()).IsOk());
        Assert.True(Run(SdkManager.HasKey("Save").ToTask()).Unwrap());
        Assert.Equal("{\"level\":3}", Run(SdkManager.GetStringOrDefault("Save").ToTask()).Unwrap());
        Assert.Equal("{\"level\":3}", _server.AccountOf(_userId).Save["Save"]);
    }

    [Fact]
    public void K7_ItemOperationsChangeTheServerHeldItemsAndARefusalComesBackAsAnError()
    {
        _sdk.AddPlayerDataIntegration(_server.Url);
        var buy = new ItemOperateRequest("buy").Operate(new ServerItem { Tid = 3, Key = 1 }, 5, OperateType.Add);
        var bought = Run(SdkManager.SendRemoteRequest("MarketBuy", buy).ToTask());
        Assert.Equal(5, bought.Unwrap().items.Single().Cnt);

        var spend = new ItemOperateRequest("spend").Operate(new ServerItem { Tid = 3, Key = 1 }, 9, OperateType.Remove);
        var refused = Run(SdkManager.SendRemoteRequest("MarketBuy", spend).ToTask());
        Assert.False(refused.IsOk());
        Assert.Equal(BraroNia.Services.Core.RequestErrorKind.Custom, refused.Error.Error);
        Assert.Equal(5, (int)_server.AccountOf(_userId).Items[(3, 1)]["Cnt"]);
    }

    [Fact]
    public void K8_ReportedScoreIsOnTheBoardThroughSdkManager()
    {
        _sdk.AddLeaderBoardIntegration(_server.Url);
        Assert.True(Run(SdkManager.ReportScore(new ReportRequest { Scene = "s1", Score = 42 }).ToTask()).IsOk());
        var board = Run(SdkManager.GetLeaderBoard(new SceneRequest { Scene = "s1" }).ToTask()).Unwrap();
        Assert.Equal(42, board.Top100.Single().Score);
        Assert.Equal(_userId, board.Top100.Single().PlayerId);
    }

    [Fact]
    public void K9_PurchaseEndsUnpaidAndIsClaimedOnlyAfterTheOrderIsPaid()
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

    /// <summary>K9: the order-history panel lists the device's orders newest first; only an unpaid pending one can be checked again.</summary>
    [Fact]
    public void K9_OrderHistoryPanelListsTheOrdersNewestFirst()
    {
        var root = Engine.Prefab("OrderHistoryPanel");
        var proto = Path(root.transform, "ScrollRect/Content/OrderItemProto");
        foreach (var text in new[] { "OrderInfo/OrderId/Value", "OrderInfo/Date/Value", "OrderInfo/State/Value", "Product/Name/Value" })
            Path(proto, text).gameObject.AddComponent<Text>();
        Path(proto, "CheckButton").gameObject.AddComponent<Button>();
        proto.gameObject.AddComponent<CoreKit.Module.OrderItem>();
        Path(root.transform, "ScrollRect/Content/Tips").gameObject.AddComponent<Text>();
        root.AddComponent<CoreKit.Module.OrderHistoryPanel>();
        Engine.RegisterAsset("Assets/Resources/Prefabs/OrderHistoryPanel.prefab", root);
        var orders = CoreKit.Module.LocalOrderModule.Instance.orders;
        orders.Clear();
        orders.Add(new CoreKit.Module.LocalOrderInfo { orderId = "900001", productName = "diamond_60", timeTick = 1000, isPayed = true });
        orders.Add(new CoreKit.Module.LocalOrderInfo { orderId = "900002", productName = "diamond_300", timeTick = 2000, isPending = true });

        var panel = CoreKit.Module.OrderHistoryPanel.Show(new GameObject("Canvas", typeof(RectTransform)).transform);
        Engine.Step();
        orders.Clear();

        var listed = panel.GetComponentsInChildren<CoreKit.Module.OrderItem>().ToList();
        Assert.Equal(new[] { "900002", "900001" }, listed.Select(i => i.name));
        Assert.Equal(new[] { "Pending", "Done" }, listed.Select(i => i.transform.Find("OrderInfo/State/Value").GetComponent<Text>().text));
        Assert.Equal(new[] { true, false }, listed.Select(i => i.transform.Find("CheckButton").GetComponent<Button>().interactable));
        Assert.False(panel.transform.Find("ScrollRect/Content/Tips").gameObject.activeSelf);
    }

    private static Transform Path(Transform parent, string path)
    {
        foreach (var name in path.Split('/'))
        {
            var child = parent.Find(name);
            if (child == null)
            {
                child = new GameObject(name, typeof(RectTransform)).transform;
                child.SetParent(parent, false);
            }
            parent = child;
        }
        return parent;
    }

    [Fact]
    public void K10_MailIsListedReadClaimedOnceAndDeletedThroughSdkManager()
    {
        var mailId = _server.AddMail(_userId, "gift", ("3:1", 2));
        _sdk.AddMailIntegration();
        var ids = new List<Guid> { mailId };
        Assert.Equal(mailId, Run(SdkManager.GetMails(null).ToTask()).Unwrap().Mails.Single().MailBox.MailBoxId);
        Run(SdkManager.ReadMails(ids).ToTask());
        Assert.Equal(BraroNia.MailService.V1.MailErrCode.Ok, Run(SdkManager.AcceptAttachments(ids).ToTask()).Unwrap().ErrCode);
        Assert.Equal(BraroNia.MailService.V1.MailErrCode.Failed, Run(SdkManager.AcceptAttachments(ids).ToTask()).Unwrap().ErrCode);
        Run(SdkManager.DeleteMails(ids).ToTask());
        Assert.Empty(Run(SdkManager.GetMails(null).ToTask()).Unwrap().Mails);
    }

    [Fact]
    public void K11_PushesReachTheGameAfterSignInAndASecondSignInTakesTheSessionOver()
    {
        _sdk.AddAccountsIntegration().AddMessagingIntegration();
        var gifts = new List<string>();
        MessagingReceiver.ReceivedStringMessageDelegate onGift = (m, mime) => { lock (gifts) gifts.Add(m); };
        BraroNiaServiceExtension.onGiftCodeClaimAttachmentsCallback += onGift;
        try
        {
            var state = Run(_sdk.GetIntegration<AccountSdk>("Account").Login(UniversalSdkType.Guest).ToTask()).Unwrap();
            var topic = $"bird-camp/gift-code/{state.User.Id}";
            WaitFor(() => _server.Broker.SubscriberCount(topic) == 1);

            _server.Broker.Publish(topic, "gems");
            WaitFor(() => { lock (gifts) return gifts.Count >= 1; });
            Thread.Sleep(200);                                   // a push reaches the game once
            Assert.Equal(new[] { "gems" }, gifts);

            MQTTnet.MqttClientDisconnectReason? reason = null;
            _sdk.GetIntegration<MessagingClient>("Messaging").OnDisConnect += (r, wasConnected) => reason = r;
            var elsewhere = new MessagingClient(7, _server.MqttUrl);
            Run(elsewhere.ConnectAsUser(state.User.Id, state.Session.Token).ContinueWith(_ => 0));
            WaitFor(() => reason != null);
            Assert.Equal(MQTTnet.MqttClientDisconnectReason.SessionTakenOver, reason);
            WaitFor(() => UnityEngine.Object.FindObjectOfType<UIWindowDialog>() != null);   // "signed in elsewhere"
            UnityEngine.Object.FindObjectOfType<UIWindowDialog>().AgreeBtn.onClick.Invoke();
            Assert.True(Engine.QuitRequested);                   // its one button quits the game
            elsewhere.Disconnect();
        }
        finally
        {
            BraroNiaServiceExtension.onGiftCodeClaimAttachmentsCallback -= onGift;
        }
    }

    [Fact]
    public void K12_AnnouncementsAreFetchedThroughSdkManager()
    {
        _server.Announcements.Add(new JObject
        {
            ["id"] = Guid.NewGuid(), ["announcementKind"] = 1, ["availableSince"] = DateTimeOffset.UtcNow,
            ["announcementMultiLangKind"] = 0, ["title"] = "hello", ["payload"] = "world"
        });
        var list = Run(SdkManager.FetchAnnouncements().ToTask());
        Assert.Equal("hello", list.Single().Title);
    }

    [Fact]
    public void K13_GiftCodeExchangesOnceAndUnknownCodesAreRefused()
    {
        _server.GiftCodes["WELCOME"] = "gems";
        var first = Run(SdkManager.ExchangeGiftCode("WELCOME").ToTask());
        Assert.True(first.IsOk());
        Assert.Equal("gems", first.Data.PayLoad);

        Assert.Equal(409, Run(SdkManager.ExchangeGiftCode("WELCOME").ToTask()).Error.StatusCode);
        Assert.Equal(404, Run(SdkManager.ExchangeGiftCode("NOPE").ToTask()).Error.StatusCode);
    }

    [Fact]
    public void K15_QuestionnaireIsAnsweredOnlyOnceTheServerHasTheAnswer()
    {
        Assert.False(Run(_sdk.core.IsAnswered("https://survey/1")));
        _server.AnsweredQuestionnaires.Add("https://survey/1");
        Assert.True(Run(_sdk.core.IsAnswered("https://survey/1")));
    }

    [Fact]
    public void K16_ServerTimeComesFromTheServer()
    {
        var now = Run(_sdk.core.GetUtcDateTimeFromRemoteServer().ToTask());
        Assert.True(Math.Abs((now - DateTimeOffset.UtcNow).TotalSeconds) < 30);
    }

    [Fact]
    public void K17_DynamicConfigIsReadFromTheServer()
    {
        _server.DynamicConfig = "{\"Dynamic\":{\"disableGiftCode\":true}}";
        var config = Run(SdkManager.service.core.FetchServerDynamicConfig<Dictionary<string, JObject>>());
        Assert.True(config.IsOk());
        Assert.True((bool)config.Data["Dynamic"]["disableGiftCode"]);
    }

    [Fact]
    public void K18_NoAdIsReadyOnThisDeviceSoShowingOneFails()
    {
        Assert.False(SdkManager.agentHub.Ad.callIsAdReady("RewardVideo"));
        var failed = false;
        SdkManager.LoadAd("RewardVideo", () => { }, () => failed = true);
        Assert.True(failed);
    }

    [Fact]
    public void K19_RealNameAndAntiAddictionFollowTheServer()
    {
        _sdk.AddRealNameIntegration();
        Assert.True(Run(SdkManager.realName.CheckStatus(DateTimeOffset.UtcNow)).IsOk());
        Assert.True(Run(SdkManager.antiAddiction.CheckStatus(DateTimeOffset.UtcNow)).IsOk());
        _server.RealNameVerified = false;
        var refused = Run(SdkManager.realName.CheckStatus(DateTimeOffset.UtcNow));
        Assert.False(refused.IsOk());
        Assert.False(string.IsNullOrEmpty(refused.Error.LocalizationMessage));
    }

    [Fact]
    public void K20_SpecialFunctionsLeaveTheGamesOwnPromptsInChargeOnThisDevice()
    {
        var panel = new GameObject("UIEvaluatePanel");
        panel.SetActive(false);
        var evaluate = panel.AddComponent<UIEvaluatePanel>();
        evaluate.Startup();                                   // no store to review in: the rate prompt stays hidden
        Assert.False(panel.activeSelf);
        Assert.False(AgentHub.Instance.callCanShowExitDialog()); // the game shows its own exit dialog
        AgentHub.Instance.Special.callReview();
        AgentHub.Instance.Special.callCheckUpdate();
        Assert.Empty(Engine.OpenedUrls);
    }

    [Fact]
    public void K21_ChannelConfigurationIsReadFromTheResources()
    {
        ForgetStatics(typeof(SdkConfigManager), "_gameConfig");
        ForgetStatics(typeof(BuiltinSdkManager), "_settings");
        Engine.RegisterAsset("Assets/Resources/CoreKit/GameConfig.json",
            new TextAsset("{\"id\":\"7\",\"version\":\"1.0.0\",\"distro\":{\"id\":\"bt\",\"name\":\"b_test\",\"deliveryPlatform\":\"GooglePlay\"}}"));
        Engine.RegisterAsset("Assets/Resources/CoreKit/BuiltinSdk.json",
            new TextAsset("{\"tags\":[\"International\"],\"params\":{\"isConsole\":\"true\"}}"));
        try
        {
            Assert.True(SdkManager.IsBTest());
            Assert.False(SdkManager.IsGooglePlay());           // a GooglePlay distro, but not on Android
            Assert.Equal(UniversalSdkType.NoAccount, SdkManager.GetLoginType());
            Assert.False(SdkManager.ShowMainlandCompliance());
            Assert.True(SdkManager.TryGetParams("isConsole", out var console));
            Assert.Equal("true", console);
        }
        finally
        {
            Engine.RegisterAsset("Assets/Resources/CoreKit/GameConfig.json", null);
            Engine.RegisterAsset("Assets/Resources/CoreKit/BuiltinSdk.json", null);
            ForgetStatics(typeof(SdkConfigManager), "_gameConfig");
            ForgetStatics(typeof(BuiltinSdkManager), "_settings");
        }
    }

    [Fact]
    public void K22_LanguageAndDeviceGoIntoTheRequestHeaders()
    {
        _sdk.SwitchCoreLanguage(SystemLanguage.English);
        Run(_sdk.core.IsAnswered("x"));
        var headers = _server.Requests.Last(r => r.route == "questionnaire/answered").headers;
        Assert.Equal("en_us", headers["X-Language"]);
        Assert.Equal(_sdk.core.Context.UniqueId, headers["X-Device-Id"]);
    }
}
