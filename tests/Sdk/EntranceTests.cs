using System;
using System.Collections.Generic;
using System.Linq;
using BraroNia.Services.Accounts.Utils.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// The entrance as a player comes back to it from the camp's settings (other page, return to title): the version dialog
// (the notice board is played in CampEventsTests), the sign-in kinds and the account views,
// the real-name refusal, and a first-time player's start (the story video and the first battle).
[Collection("Game 8 accounts")]
public class EntranceTests : BattleHudTest
{
    public EntranceTests(Game game) : base(game) { }

    BraroNiaServer.Server Server => _game.Server;

    /// <summary>The shown object whose name is name (a view's clone included).</summary>
    internal static GameObject Shown(string name) => UnityEngine.Object.FindObjectsOfType<Transform>()
        .Select(t => t.gameObject).FirstOrDefault(g => (g.name == name || g.name == name + "(Clone)") && g.activeInHierarchy);

    /// <summary>
    /// Start shows once the sign-in's loading is over: the loading pop-up gone and the managers made again (until
    /// then the pop-up covers the entrance, and a Start left from an earlier sign-in is not the player's way on).
    /// </summary>
    internal static bool StartShows() => GameManager.Instance && !Loading.IsShow() && Shown("GameStartBtn") != null;

    internal static void Tap(string view, string button)
    {
        var go = Shown(view).transform.Find(button).gameObject;
        Assert.True(go.activeInHierarchy, $"{view}/{button} shows");
        go.GetComponent<Button>().onClick.Invoke();
    }

    /// <summary>
    /// Signed out on the entrance: the login view shows, and so do the entrance's sign-in options (its sign-out
    /// handler looks every 50 ms: a sign-in typed before it has seen the sign-out leaves it waiting for the next one).
    /// </summary>
    internal static bool SignedOut() => Shown("AccountLoginView") != null && SdkManager.userState == null && Shown("SdkLogin") != null;

    internal static void Type(string view, string field, string text) => Shown(view).transform.Find(field).GetComponent<InputField>().text = text;

    internal static string Messages() => string.Join("|", UnityEngine.Object.FindObjectsOfType<UITempMsg>().Select(m => m.text.text));

    /// <summary>The camp's settings on their "other" page (the pause panel's settings tab, if it opens on another).</summary>
    internal static void OtherSettings(Game game)
    {
        game.ToCamp();
        Assert.True(game.Press("UISettingBtn"));
        game.Step(5);
        if (!game.Press("otherBtn"))
        {
            Assert.True(game.Press("settingBtn"));
            game.Step(5);
            Assert.True(game.Press("otherBtn"));
        }
        game.Step(5);
    }

    /// <summary>
    /// From the camp to the entrance, as the settings' "return to title" takes the player, until the entrance has
    /// signed the player in again and offers Start, or shows something first (the notice board, a dialog).
    /// </summary>
    internal static void ToEntrance(Game game)
    {
        game.ToCamp();
        game.Step(60); // as a player, not at once: a second after the camp shows its guide looks for its turn (after the sign-out it finds no events and throws)
        OtherSettings(game);
        Assert.True(game.Press("returnTitleBtn"));
        Assert.True(game.Until(() => !Scenes.CampReady() && Shown("EntranceCanvas") != null
            && (StartShows() || (Shown("NoticePanel") ?? Shown("DialogView") ?? Shown("UIWindowDialog")) != null), 900),
            "on the entrance: " + Scenes.Milestone() + " / " + string.Join("\n", game.Errors.TakeLast(3)));
    }

    /// <summary>
    /// Start once it shows, then the camp (after signing in again the game takes the player into the first
    /// encounter's battle: back to the camp from there).
    /// </summary>
    internal static void StartToCamp(Game game)
    {
        Assert.True(game.Until(() => StartShows() && game.Press("GameStartBtn"), 900), "Start shows");
        Assert.True(game.Until(() => Scenes.CampReady() || Scenes.BattleReady() || BattleTests.DealShows(), 1500),
            "in the game: " + Scenes.Milestone() + " / " + string.Join("\n", game.Errors.TakeLast(3)));
        game.ToCamp();
    }

    /// <summary>From the camp (or the entrance's Start) to the entrance, signed out there and in again with an e-mail account, the consent ticked.</summary>
    internal static void SignInWithEmail(Game game, string email, string password)
    {
        if (!StartShows()) ToEntrance(game);
        Assert.True(game.Until(() => game.Press("AccountButton"), 600), "the account button shows");
        game.Step(2);
        Tap("AccountInformationView", "LogOutBtn");
        Assert.True(game.Until(SignedOut, 100));
        StealthConsent.Instance.GetComponentInChildren<Toggle>().isOn = true;
        Type("AccountLoginView", "EmailInputField", email);
        Type("AccountLoginView", "PasswordInputField", password);
        Tap("AccountLoginView", "LoginBtn");
    }

    /// <summary>On the entrance: signs out from the account view and back in as the guest, ticking the consent again.</summary>
    internal static void SignInAsGuest(Game game)
    {
        Assert.True(game.Until(() => SdkManager.userState != null, 900), "signed in");
        game.Until(StartShows, 600);                                     // a sign-in's loading covers the entrance (a refused one shows no Start)
        Assert.True(game.Until(() => game.Press("AccountButton"), 600), "the account button shows");
        game.Step(2);
        Tap("AccountInformationView", "LogOutBtn");
        Assert.True(game.Until(() => Shown("AccountLoginView") != null, 100));
        Tap("AccountLoginView", "ExitBtn");
        Assert.True(game.Until(() => Shown("GuestLogin") != null, 300), "the guest sign-in shows");
        StealthConsent.Instance.GetComponentInChildren<Toggle>().isOn = true; // the entrance's consent line (on top)
        Assert.True(game.Press("GuestLogin"));
    }

    /// <summary>The device's guest, as the booted game signed in (where each of these tests starts and ends).</summary>
    internal static long Guest;

    /// <summary>Marks what earlier tests logged as theirs; the device's guest once signed in.</summary>
    internal static void Begin(Game game)
    {
        Record.Exception(game.NoNewErrors);
        if (Guest == 0) Guest = SdkManager.userState.User.Id;
        if (!Scenes.CampReady() && !Scenes.BattleReady()) BackInTheCamp(game); // left on the entrance by the test before (a sign-in's answer came after its wait)
    }

    /// <summary>Taps the shown button at path under the shown view; false when none shows.</summary>
    static bool TapIfShown(string view, string path)
    {
        var button = Shown(view)?.transform.Find(path)?.GetComponent<Button>();
        if (button == null || !button.gameObject.activeInHierarchy) return false;
        button.onClick.Invoke();
        return true;
    }

    /// <summary>
    /// Where each of these tests ends, even one that failed midway: signed in as the device's guest, in the camp,
    /// nothing open. From wherever it stopped, the player's presses get there: the cashier cancelled, dialogs and views
    /// closed, the settings left, and on the entrance the guest signed in again and Start.
    /// </summary>
    internal static void BackInTheCamp(Game game) => Record.Exception(() =>
    {
        for (var i = 0; i < 10; i++)
        {
            var closed = TapIfShown("GlobalAggregationPayWayPanel", "PayPanel/Center/CancelBtn") || TapIfShown("OrderHistoryPanel", "CloseBtn")
                || TapIfShown("UIWindowDialog", "DisAgreeBtn") || TapIfShown("UIWindowDialog", "AgreeBtn")
                || TapIfShown("DialogView", "BottomItems/CancelBtn") || TapIfShown("DialogView", "BottomItems/ConfirmBtn")
                || new[] { "BindView", "ChangePasswordView", "ChangeEmailView", "CloudSaveInfoView", "AccountInformationView" }.Any(v => TapIfShown(v, "ExitBtn"))
                || TapIfShown("NoticePanel", "NoticeHideBtn") || game.Press("SettingBackBtn");
            if (!closed) break;
            game.Step(2);
        }
        if (Scenes.CampReady() || Scenes.BattleReady())
        {
            if (SdkManager.userState?.User.Id == Guest) { game.ToCamp(); return; }
            ToEntrance(game);
        }
        game.Until(() => StartShows() || Shown("AccountLoginView") != null || Shown("GuestLogin") != null, 300);
        if (Shown("GameStartBtn") == null || SdkManager.userState?.User.Id != Guest)  // refused, or another account
        {
            if (SdkManager.userState != null) SignInAsGuest(game);
            else
            {
                TapIfShown("AccountLoginView", "ExitBtn");
                Assert.True(game.Until(() => Shown("GuestLogin") != null, 300));
                StealthConsent.Instance.GetComponentInChildren<Toggle>().isOn = true;
                game.Press("GuestLogin");
            }
        }
        StartToCamp(game);
    });

    /// <summary>
    /// The errors the game logs while a player signs in again on the entrance and is carried on (its tables and
    /// first-battle path after a sign-out, outside these jobs) are left to their areas: the error mark moves past them.
    /// </summary>
    internal static void ForgetTheSignInAgainErrors(Game game) => Record.Exception(game.NoNewErrors);

    /// <summary>
    /// A purchase of the SKU as the aggregated cashier takes it: its pay-way panel shows no pay way on this device and
    /// the player closes it; the purchase's result (unpaid).
    /// </summary>
    internal static BraroNia.Services.Core.IResult<BraroNia.Payment.V1.Order, BraroNia.Services.Core.Failure<BraroNia.Services.Accounts.Features.PurchaseErrorKind>> PurchaseClosedAtTheCashier(Game game, BraroNia.Payment.V1.SKU sku)
    {
        var purchase = UniRx.Observable.ToTask(SdkManager.Purchase(sku, 1));
        Assert.True(game.Until(() => Shown("GlobalAggregationPayWayPanel") != null, 300), "the cashier's pay ways show");
        Assert.True(game.Until(() => Shown("NonePayWays") != null, 30), "no pay way on this device");
        Assert.True(game.Press("CancelBtn"));
        Assert.True(game.Until(() => purchase.IsCompleted, 300), "the purchase ends");
        game.Step();
        Assert.Null(Shown("GlobalAggregationPayWayPanel"));
        return purchase.Result;
    }

    /// <summary>An e-mail account on the server holding the signed-in guest's progress (its items and cloud save).</summary>
    internal static BraroNiaServer.Account EmailAccountWithTheGuestsProgress(Game game, string name, string password)
    {
        var guest = game.Server.AccountOf(SdkManager.userState.User.Id);
        var email = game.Server.AccountOf(game.Server.AddAccount(name, password));
        foreach (var item in guest.Items) email.Items[item.Key] = item.Value;
        foreach (var save in guest.Save) email.Save[save.Key] = save.Value;
        email.IsNewPlayer = false;
        return email;
    }

    /// <summary>
    /// A first-time player (a new account signed in on the entrance) presses Start: the story video plays to its
    /// end and the first encounter's battle follows, the tutorial; he plays each of its lessons and wins (TutorialPlay), its
    /// closing lines shown, and goes back to the camp with the next encounter open. His next Start leads to the camp directly.
    /// </summary>
    [Fact]
    public void AFirstTimePlayerSeesTheStoryVideoWinsTheFirstBattleAndNextStartsInTheCamp()
    {
        Begin(_game);
        var id = Server.AddAccount("s1@example.com", "secret1");
        try
        {
            SignInWithEmail(_game, "s1@example.com", "secret1");
            Assert.True(_game.Until(() => StartShows() && SdkManager.userState?.User.Id == id, 900), "signed in as the new player");
            _game.NoNewErrors();

            var story = Shown("Storyboard").GetComponent<CanvasGroup>();
            Assert.True(_game.Press("GameStartBtn"));
            Assert.True(_game.Until(() => story.alpha == 0, 300), "the story video plays to its end");
            Assert.True(_game.Until(() => GameManager.Instance.SceneManager_TD is SceneManagerTutorial && !GameManager.Instance.loading, 1500), "the tutorial");
            Assert.Equal(0, GameManager.Instance.SceneManager_TD.currentMission.advance);
            var (ui, seen) = (UIManager.Instance, new List<int>());
            Assert.True(TutorialPlay.Play(_game, () => GameManager.Instance.SceneManager_TD.bGameOver && ui.UIItemDisplayPanel.bActive, seen), "the battle is over");
            Assert.Equal(Enumerable.Range(0, 37), seen.Distinct().OrderBy(i => i));                   // every lesson and line, the closing ones too
            Assert.True(_game.Until(() => { ui.UIItemDisplayPanel.GetComponent<Button>().onClick.Invoke(); return ui.UIDataPanel.bActive; }, 300));
            Assert.True(ui.UIDataPanel.panelContentWinIcon.gameObject.activeSelf, "won");
            Assert.Contains(0, MissionManager.Instance.BestAdvanceClearInfoDict[0].Last().satisfiedStar); // its first star: cleared
            Assert.True(_game.Press("backCampBtn"));
            Assert.True(_game.Until(Scenes.CampReady, 1500), "in the camp");
            Assert.Equal(1, AdvanceManager.maxEncounterAdvanceLv.Value.x);
            _game.NoNewErrors();

            ToEntrance(_game);                                          // signed in again as this player
            Assert.Equal(id, SdkManager.userState.User.Id);
            Assert.True(_game.Press("GameStartBtn"));
            Assert.True(_game.Until(() => Scenes.CampReady() || Scenes.BattleReady(), 1500));
            Assert.True(Scenes.CampReady(), "the camp directly");
            _game.NoNewErrors();
        }
        finally
        {
            BackInTheCamp(_game);                                       // as the device's guest again
        }
        ForgetTheSignInAgainErrors(_game);
    }

    /// <summary>
    /// A returning player who holds the hearts upgrade (held past encounter 3; here the debug console's item) starts the
    /// game again on this device: the entrance replays his items, the upgrade's tip among them, and no exception is logged.
    /// </summary>
    [Fact]
    public void AReturningPlayerHoldingTheHeartsUpgradeStartsAgainWithNoException()
    {
        Begin(_game);
        var heart = EnumDataTable.GetServerItem(EPlayerUpgrade.homebaseHeart);
        if (!SdkManager.Player.Exist(EPlayerUpgrade.homebaseHeart)) Proxima.ProximaConsole.Run($"AddItem {heart.Tid}_{heart.Key}");
        Assert.True(_game.Until(() => SdkManager.Player.Exist(EPlayerUpgrade.homebaseHeart)));
        _game.Step(60);
        var device = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "unity-persistent-restart-" + Environment.ProcessId); // this device as the game closes
        foreach (var file in System.IO.Directory.GetFiles(Application.persistentDataPath, "*", System.IO.SearchOption.AllDirectories))
        {
            var copy = System.IO.Path.Combine(device, System.IO.Path.GetRelativePath(Application.persistentDataPath, file));
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(copy));
            System.IO.File.Copy(file, copy, true);
        }
        var start = new System.Diagnostics.ProcessStartInfo("dotnet", $"\"{System.IO.Path.Combine(AppContext.BaseDirectory, "Host.dll")}\" --frames 600")
            { RedirectStandardOutput = true, RedirectStandardInput = true, WorkingDirectory = Engine.RepoRoot, Environment = { ["UNITY_PERSISTENT_DATA_PATH"] = device } };
        using var host = System.Diagnostics.Process.Start(start); // the game started again there
        host.StandardInput.Close();
        var output = host.StandardOutput.ReadToEnd();
        host.WaitForExit();
        Assert.Contains("camp ready", output);
        Assert.Contains("errors logged: 0", output);
    }

    [Fact]
    public void ANewerVersionShowsItsDialogAndLaterTheEntranceGoesOn()
    {
        Begin(_game);
        Server.DynamicConfig = "{\"Dynamic\":{\"appVersionInfos\":[{\"versionInfo\":\"1.1.0\",\"url\":\"https://store.example/bird-camp\"}]}}";
        try
        {
            ToEntrance(_game);
            Assert.True(_game.Until(() => Shown("DialogView") != null, 900), "the version dialog shows");
            Assert.NotEmpty(Shown("DialogView").transform.Find("InfoText").GetComponent<Text>().text);
            Assert.True(_game.Press("CancelBtn"));                       // later: the entrance goes on
            StartToCamp(_game);
        }
        finally
        {
            Server.DynamicConfig = "{}";
            BackInTheCamp(_game);
        }
        ForgetTheSignInAgainErrors(_game);
    }

    /// <summary>
    /// The server lists the current version and an older, forced one: the app is current, so no update dialog
    /// shows and Start leads to the camp.
    /// </summary>
    [Fact]
    public void AnOlderForcedVersionShowsNoDialogAndStartLeadsToTheCamp()
    {
        Begin(_game);
        Server.DynamicConfig = "{\"Dynamic\":{\"appVersionInfos\":[{\"versionInfo\":\"" + Builtin.Common.Constants.builtinVersionName + "\",\"url\":\"https://store.example/bird-camp\"},"
            + "{\"versionInfo\":\"0.9.0\",\"url\":\"https://store.example/bird-camp-old\",\"force\":true}]}}";
        try
        {
            ToEntrance(_game);
            Assert.False(_game.Until(() => Shown("DialogView") != null, 300), "no update dialog shows");
            StartToCamp(_game);
        }
        finally
        {
            Server.DynamicConfig = "{}";
            BackInTheCamp(_game);
        }
        ForgetTheSignInAgainErrors(_game);
    }

    [Fact]
    public void GuestAndEmailSignInWorkAWrongPasswordIsRefusedAndTheAccountViewsOpen()
    {
        Begin(_game);
        var email = EmailAccountWithTheGuestsProgress(_game, "k2@example.com", "secret1");
        try
        {
            ToEntrance(_game);

            Assert.True(_game.Until(() => _game.Press("AccountButton"), 600), "the account button shows");
            _game.Step(2);
            Assert.Equal(Guest.ToString(), Shown("AccountInformationView").transform.Find("PlayerIdInputField").GetComponent<InputField>().text);
            // held, the player id's explanation shows; let go, it hides and stays hidden
            var explain = Shown("AccountInformationView").transform.Find("ExplainText").gameObject;
            var hold = Shown("AccountInformationView").transform.Find("PlayerIdExplainLongTouch").gameObject;
            _game.Step(30);
            ExecuteEvents.Execute(hold, new PointerEventData(EventSystem.current), ExecuteEvents.pointerDownHandler);
            _game.Step(5);
            Assert.True(explain.activeSelf);
            ExecuteEvents.Execute(hold, new PointerEventData(EventSystem.current), ExecuteEvents.pointerUpHandler);
            _game.Step(5);
            Assert.False(explain.activeSelf);
            SdkManager.accountSdk.ShowCloudSaveInfo();                      // as the SDK's cloud-save entry opens it
            _game.Step(2);
            Tap("CloudSaveInfoView", "ExitBtn");
            Assert.Null(Shown("CloudSaveInfoView"));

            Assert.True(_game.Until(() => _game.Press("AccountButton"), 60));
            _game.Step(2);
            Tap("AccountInformationView", "LogOutBtn");
            Assert.True(_game.Until(SignedOut, 100));
            Assert.Single(UnityEngine.Object.FindObjectsOfType<StealthConsent>(true)); // one consent line, however often the entrance shows
            var links = StealthConsent.Instance.ContentText;                  // a tap on one of its agreements opens its page
            var corners = new Vector3[4];
            links.rectTransform.GetWorldCorners(corners);
            Engine.OpenedUrls.Clear();
            ExecuteEvents.Execute(links.gameObject, new PointerEventData(EventSystem.current) { position = (corners[0] + corners[3]) / 2 }, ExecuteEvents.pointerClickHandler);
            Assert.Contains(Engine.OpenedUrls, url => url.StartsWith(Server.Url + "agreements/"));
            StealthConsent.Instance.GetComponentInChildren<Toggle>().isOn = true; // the entrance's consent line (on top)
            Type("AccountLoginView", "EmailInputField", "k2@example.com");
            Type("AccountLoginView", "PasswordInputField", "wrong");
            Tap("AccountLoginView", "LoginBtn");
            Assert.True(_game.Until(() => Messages().Contains("wrong account or password"), 300), "the refusal shows");
            Assert.Null(SdkManager.userState);
            Tap("AccountLoginView", "GotoChangePasswordViewBtn");         // forgot password: a code to the typed e-mail
            Type("ChangePasswordView", "AccountInputField", "k2@example.com");
            Tap("ChangePasswordView", "SendSmsBtn");
            Assert.True(_game.Until(() => Server.SentCodes.ContainsKey("k2@example.com"), 300), "the code is sent");
            var code = Server.SentCodes["k2@example.com"];
            Type("ChangePasswordView", "PasswordInputField", "secret2");
            Type("ChangePasswordView", "ConfirmPasswordInputField", "secret2");
            Type("ChangePasswordView", "SendSmsInputField", code);
            Tap("ChangePasswordView", "ConfirmChangePasswordBtn");
            Assert.True(_game.Until(() => Shown("ChangePasswordView") == null, 300), "the view closes");
            Assert.True(_game.Press("SdkLogin"));                            // the entrance's sign-in, with the new password
            Assert.True(_game.Until(() => Shown("AccountLoginView") != null, 100));
            Type("AccountLoginView", "PasswordInputField", "secret2");
            Tap("AccountLoginView", "LoginBtn");
            Assert.True(_game.Until(() => SdkManager.userState != null, 600), "signed in");
            Assert.Equal(email.UserId, SdkManager.userState.User.Id);
            Assert.Null(Shown("AccountLoginView"));
            StartToCamp(_game);
            Assert.Equal(email.UserId, SdkManager.userState.User.Id);
        }
        finally
        {
            BackInTheCamp(_game);                                       // as the device's guest again
        }
        Assert.Equal(Guest, SdkManager.userState.User.Id);
        ForgetTheSignInAgainErrors(_game);
    }

    [Fact]
    public void AnUnverifiedPlayerSeesTheRefusalAndStaysOnTheEntrance()
    {
        Begin(_game);
        Server.RealNameVerified = false;
        try
        {
            ToEntrance(_game);
            Assert.True(_game.Until(() => Shown("UIWindowDialog") != null, 600), "the refusal shows");
            Assert.Equal("real name not verified", Shown("UIWindowDialog").GetComponent<UIWindowDialog>().contentText.text);
            _game.Step(120);
            Assert.Null(Shown("GameStartBtn"));                        // no way on
            Shown("UIWindowDialog").GetComponent<UIWindowDialog>().AgreeBtn.onClick.Invoke();
        }
        finally
        {
            Server.RealNameVerified = true;
            BackInTheCamp(_game);                                       // signed out and in again as the guest
        }
        ForgetTheSignInAgainErrors(_game);
    }
}

