/*
 * Drives the running game through its account screens: each test finds views by name, taps their
 * buttons or types into their fields, and then checks the result in the test server's records
 * (sent codes, passwords, bindings, deletion requests, orders, gift codes) and in the SDK's state.
 * Each test calls Begin first and BackInTheCamp in a finally, so the game is left signed in as the
 * device's guest in the camp even when an assertion fails midway. Tests that leave the player
 * signed in again afterwards call ForgetTheSignInAgainErrors, which moves the error mark past what
 * that sign-in logged. Code and Wait block on the server or on a task with a time limit, and fail
 * with a message that names what never came.
 */
using System.Linq;
using System.Threading;
using BraroNia.Infra.Messaging;
using Generated;
using BraroNia.Services.Accounts.Utils.UI;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static EntranceTests;

// The account jobs a player reaches through the account view on the entrance and the camp's settings (other page):
// password and e-mail change with the sent code, binding an e-mail and a phone, deletion, the privacy page,
// the order history and the claim of a paid order, the gift code and the signed-in-elsewhere notice.
[Collection("Game 8 accounts")]
public class AccountsTests
{
    /// <summary>
    /// The game every test here acts on; the helpers imported from EntranceTests take it as an
    /// argument.
    /// </summary>
    readonly Game _game;
    public AccountsTests(Game game) => _game = game;

    BraroNiaServer.Server Server => _game.Server;

    /// <summary>
    /// Waits, with a limit of 300, for the server to record a code sent to this account, then
    /// returns that code; a code that never arrives fails the test with a message naming the
    /// account.
    /// </summary>
    string Code(string account)
    {
        Assert.True(_game.Until(() => Server.SentCodes.ContainsKey(account), 300), "the code is sent to " + account);
        return Server.SentCodes[account];
    }

    [Fact]
    public void PasswordAndEmailAreChangedWithTheSentCodeAndAWrongCodeIsRefused()
    {
        Begin(_game);
        // Creates an e-mail account that holds the guest's items and save, and keeps its id so the
        // server's copy of the account can be checked later.
        var id = EmailAccountWithTheGuestsProgress(_game, "k4@example.com", "secret1").UserId;
        try
        {
            SignInWithEmail(_game, "k4@example.com", "secret1");
            Assert.True(_game.Until(() => SdkManager.userState != null, 600), "signed in");

            Assert.True(_game.Press("AccountButton"));
            _game.Step(2);
            Tap("AccountInformationView", "ChangePasswordBtn");
            Assert.Equal("k4@example.com", Shown("ChangePasswordView").transform.Find("AccountInputField").GetComponent<InputField>().text);
            Tap("ChangePasswordView", "SendSmsBtn");
            var code = Code("k4@example.com");
            Type("ChangePasswordView", "PasswordInputField", "secret2");
            Type("ChangePasswordView", "ConfirmPasswordInputField", "secret2");
            // Types a code that cannot be the sent one: a sent "000000" gets "000001", and any
            // other sent code gets "000000".
            Type("ChangePasswordView", "SendSmsInputField", code == "000000" ? "000001" : "000000");
            Tap("ChangePasswordView", "ConfirmChangePasswordBtn");
            // Messages joins the text of every shown toast with "|", so this passes as soon as any
            // toast contains the refusal.
            Assert.True(_game.Until(() => Messages().Contains("wrong verification code"), 300), "the wrong code is refused");
            Type("ChangePasswordView", "SendSmsInputField", code);
            Tap("ChangePasswordView", "ConfirmChangePasswordBtn");
            Assert.True(_game.Until(() => Shown("ChangePasswordView") == null, 300), "the view closes");
            // Reads the password from the server's account record, so a view that closed without
            // saving still fails here.
            Assert.Equal("secret2", Server.AccountOf(id).Password);

            Assert.True(_game.Press("AccountButton"));
            _game.Step(2);
            Tap("AccountInformationView", "ChangeEmailBtn");
            Type("ChangeEmailView", "EmailInputField", "k4@example.com");
            Type("ChangeEmailView", "NewEmailInputField", "k4new@example.com");
            Type("ChangeEmailView", "PasswordInputField", "secret2");
            Tap("ChangeEmailView", "SendVerificationCodeBtn");
            Type("ChangeEmailView", "VerificationCodeInputField", Code("k4new@example.com"));
            Tap("ChangeEmailView", "ChangeEmailBtn");
            Assert.True(_game.Until(() => Shown("ChangeEmailView") == null, 300), "the view closes");
            Assert.Equal("k4new@example.com", Server.AccountOf(id).Name);
        }
        finally
        {
            BackInTheCamp(_game);                                       // signed out and in again as the guest
        }
        // Reached only when the body passed; the errors logged while signing in again are not held
        // against the next test.
        ForgetTheSignInAgainErrors(_game);
    }

    [Fact]
    public void AnEmailAndAPhoneAreBoundWithTheSentCodes()
    {
        Begin(_game);
        try
        {
            OtherSettings(_game);
            Assert.True(_game.Press("guestBindBtn"), "a guest is offered to bind");
            _game.Step(2);
            Type("BindView", "PhoneInputField", "k5@example.com");
            Type("BindView", "PasswordInputField", "secret5");
            Tap("BindView", "SendCodeBtn");
            Type("BindView", "CodeInputField", Code("k5@example.com"));
            Tap("BindView", "BindBtn");
            Assert.True(_game.Until(() => Shown("BindView") == null, 300), "the bind view closes");
            // The e-mail binding is recorded against the guest's own id, so binding attaches the
            // e-mail to the guest and creates no new user.
            Assert.Contains((Guest, "Email", "k5@example.com"), Server.Bindings);
            Assert.True(SdkManager.IsGuestBind());

            Assert.True(_game.Press("returnTitleBtn"));                  // on to the entrance's account view
            Assert.True(_game.Until(StartShows, 900), "signed in again");
            Assert.True(_game.Press("AccountButton"));
            _game.Step(2);
            Tap("AccountInformationView", "ChangePhoneBtn");
            Type("BindView", "PhoneInputField", "+8613800000005");
            Type("BindView", "PasswordInputField", "secret5");
            Tap("BindView", "SendCodeBtn");
            Type("BindView", "CodeInputField", Code("+8613800000005"));
            Tap("BindView", "BindBtn");
            Assert.True(_game.Until(() => Shown("BindView") == null, 300), "the bind view closes");
            Assert.Contains((Guest, "Phone", "+8613800000005"), Server.Bindings);
            Assert.True(SdkManager.IsBindPhone());

            // Saved before the restart so the progress loaded through the e-mail sign-in can be
            // compared with the guest's.
            var encounter = AdvanceManager.maxEncounterAdvanceLv.Value;
            Server.Restart();                                            // the server closed and started again
            SignInWithEmail(_game, "k5@example.com", "secret5");         // the same user and progress by the e-mail
            // The signed-in id must be Guest, which proves the bound e-mail leads to the guest's
            // user.
            Assert.True(_game.Until(() => StartShows() && SdkManager.userState?.User.Id == Guest, 900), "signed in as the bound guest");
            Assert.True(_game.Press("GameStartBtn"));
            Assert.True(_game.Until(() => Scenes.CampReady() || Scenes.BattleReady(), 1500));
            Assert.True(Scenes.CampReady(), "the camp directly");
            Assert.Equal(encounter, AdvanceManager.maxEncounterAdvanceLv.Value);
        }
        finally
        {
            BackInTheCamp(_game);
        }
        ForgetTheSignInAgainErrors(_game);
    }

    [Fact]
    public void DeletionIsRequestedOnceConfirmedAndThePlayerSignsInAgain()
    {
        Begin(_game);
        try
        {
            _game.ToCamp();
            _game.Step(90);                                             // the player's time in the camp (its entry checks wait 1 s)
            OtherSettings(_game);
            Assert.True(_game.Press("logOutBtn"));                      // the sign-out's dialog (the SDK's texts), cancelled
            _game.Step(2);
            var dialog = Shown("UIWindowDialog").GetComponent<UIWindowDialog>();
            // The dialog's texts are joined in child order, so the title and both button labels
            // must appear in exactly this order.
            Assert.Equal("Sign out of this account? Confirm Cancel", string.Join(" ", dialog.GetComponentsInChildren<Text>().Select(t => t.text)).Trim());
            dialog.DisAgreeBtn.onClick.Invoke();
            Assert.True(_game.Press("cancellationBtn"));
            _game.Step(2);
            Assert.Equal("Request the deletion of this account? Confirm Cancel", string.Join(" ", Shown("UIWindowDialog").GetComponentsInChildren<Text>().Select(t => t.text)).Trim());
            // Checked before Agree is pressed, so the Contains below can only pass because of the
            // confirmed deletion and not the cancelled sign-out.
            Assert.Empty(Server.DeletionRequests);
            Shown("UIWindowDialog").GetComponent<UIWindowDialog>().AgreeBtn.onClick.Invoke();
            Assert.True(_game.Until(() => Server.DeletionRequests.Contains(Guest) && !Scenes.CampReady(), 600), "requested; back to the entrance");
        }
        finally
        {
            BackInTheCamp(_game);
        }
        // Here NoNewErrors asserts, so any error logged during the return to the camp fails this
        // test.
        _game.NoNewErrors();
    }

    [Fact]
    public void ThePrivacyPageOpensFromTheSettings()
    {
        Begin(_game);
        try
        {
            OtherSettings(_game);
            // Cleared so that the Contains below sees only pages opened by this press.
            Engine.OpenedUrls.Clear();
            // Press returns false when no button of that name shows, so the second name is tried
            // only when the first is absent.
            Assert.True(_game.Press("privateProtBtn") || _game.Press("userProtBtn"));   // the agreement button the channel shows
            Assert.Contains(Server.AgreementUrl, Engine.OpenedUrls);
            _game.NoNewErrors();
        }
        finally
        {
            BackInTheCamp(_game);                                       // the settings' back button
        }
    }

    /// <summary>
    /// Looks up the SDK's Payment integration by name each time it is read.
    /// </summary>
    static BraroNia.Services.Accounts.Features.Payment Payment =>
        SdkManager.service.GetIntegration<BraroNia.Services.Accounts.Features.Payment>("Payment");

    /// <summary>A purchase the player leaves at the cashier ends unpaid; the order history lists it, pending; it is claimed only once paid.</summary>
    [Fact]
    public void AnUnpaidOrderIsListedInTheHistoryAndClaimedOnlyOncePaid()
    {
        Begin(_game);
        try
        {
            _game.ToCamp();
            // Takes the first SKU from the first list the SDK sends.
            var sku = Wait(SdkManager.ListSku().Take(1).ToTask()).Unwrap()[0];
            Assert.False(PurchaseClosedAtTheCashier(_game, sku).IsOk());     // no pay way here: it ends unpaid
            // The order with the highest id is taken to be the one this purchase just created.
            var order = Server.Orders.OrderBy(o => o.Id).Last();
            Assert.Equal(0, order.Status);
            // The order is not yet paid, so it must be missing from the unclaimed list; after
            // MarkOrderPaid below it must appear there.
            Assert.DoesNotContain(Wait(Payment.ListUnclaimedOrder().ToTask()).Unwrap(), o => o.Id == order.Id);

            CoreKit.Module.OrderHistoryPanel.Show(BraroNia.Services.Accounts.AccountSdkUIFacade.GetCloudSaveCanvas().transform);   // as the library opens it
            _game.Step(2);
            // Each history row is named after its order id; First throws when the new order has no
            // row, which fails the test.
            var item = Shown("OrderHistoryPanel").GetComponentsInChildren<CoreKit.Module.OrderItem>().First(i => i.name == order.Id.ToString());
            Assert.Equal("Pending", item.transform.Find("OrderInfo/State/Value").GetComponent<Text>().text);
            Tap("OrderHistoryPanel", "CloseBtn");
            _game.Step();
            Assert.Null(Shown("OrderHistoryPanel"));

            Server.MarkOrderPaid(order.Id);
            // Single also fails if the paid order appears more than once.
            var unclaimed = Wait(Payment.ListUnclaimedOrder().ToTask()).Unwrap().Single(o => o.Id == order.Id);
            Assert.Equal(BraroNia.Payment.V1.OrderStatus.Shipped, Wait(Payment.ClaimOrder(unclaimed).ToTask()).Unwrap().Status);
            _game.NoNewErrors();
        }
        finally
        {
            BackInTheCamp(_game);
        }
    }

    [Fact]
    public void AGiftCodeTypedInTheSettingsGivesItsItems()
    {
        Begin(_game);
        var diamond = EPropId.misc_diamond.ToServer(0);
        // The gift code's content is "Tid:Key:count" built from the diamond's server item, for
        // example "tid:key:25" for 25 diamonds.
        Server.GiftCodes["SPRING25"] = $"{diamond.Tid}:{diamond.Key}:25";
        try
        {
            OtherSettings(_game);
            var before = SdkManager.Player.GetValue(EPropId.misc_diamond);
            _game.Find("giftCodeInput").GetComponent<InputField>().text = "SPRING25";
            Assert.True(_game.Press("giftCodeBtn"));
            // Requires exactly 25 more diamonds than before, so a code redeemed twice would never
            // match.
            Assert.True(_game.Until(() => SdkManager.Player.GetValue(EPropId.misc_diamond) == before + 25, 600), "the diamonds arrive");
            // Captured while the settings are open, so the check below can see the panel hidden
            // after Back.
            var pause = Object.FindObjectOfType<UIPausePanel>();
            Assert.True(_game.Press("SettingBackBtn"));                  // the settings' back button
            Assert.True(_game.Until(() => !pause.gameObject.activeSelf, 60));
            _game.NoNewErrors();
        }
        finally
        {
            BackInTheCamp(_game);
        }
    }

    /// <summary>
    /// Waits, with a limit of 600, for the task to finish, then reads Result; a faulted task throws
    /// its exception wrapped in an AggregateException.
    /// </summary>
    T Wait<T>(System.Threading.Tasks.Task<T> task)
    {
        Assert.True(_game.Until(() => task.IsCompleted, 600), "the request is answered");
        return task.Result;
    }

    [Fact]
    public void ASignInElsewhereShowsItsNoticeOnce()
    {
        Begin(_game);
        _game.ToCamp();
        var user = SdkManager.userState;
        // Opens a second connection for the same game id to the server's MQTT address, as a second
        // device would.
        var elsewhere = new MessagingClient(int.Parse(SdkManager.service.config.Id), Server.MqttUrl);   // the same game and user
        try
        {
            // ContinueWith turns the connect task into a Task<int> that completes whether the
            // connection succeeded or failed, so Wait can take it.
            Wait(elsewhere.ConnectAsUser(user.User.Id, user.Session.Token).ContinueWith(_ => 0));
            Assert.True(_game.Until(() => Shown("UIWindowDialog") != null, 300), "the notice shows");
            _game.Step(30);
            // Thirty more steps with still only one dialog show that the notice is not stacked
            // again.
            Assert.Single(Object.FindObjectsOfType<UIWindowDialog>());
            Shown("UIWindowDialog").GetComponent<UIWindowDialog>().AgreeBtn.onClick.Invoke();   // its one button quits
            Assert.True(Engine.QuitRequested);
        }
        finally
        {
            // Disconnected first so that the second session does not push the notice again while
            // the finally signs in.
            elsewhere.Disconnect();
            if (Scenes.CampReady()) Record.Exception(() => ToEntrance(_game));   // signing in again reconnects the pushes
            BackInTheCamp(_game);
        }
        // Runs only when the test passed, as in the other tests that sign in again.
        ForgetTheSignInAgainErrors(_game);
    }
}
