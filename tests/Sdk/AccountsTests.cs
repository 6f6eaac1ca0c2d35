using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BraroNia.Agreement.V1;
using BraroNia.Privacy;
using BraroNia.Services.Accounts;
using BraroNia.Services.Accounts.Sdk;
using BraroNia.Services.Accounts.Sdk.UI;
using BraroNia.Services.Accounts.ExtendGameCanvas.UI;
using BraroNia.Services.Accounts.Utils;
using BraroNia.Services.Accounts.Utils.UI;
using BraroNia.Services.Core;
using CoreKit.Config;
using Generated;
using Generated.BraroNiaSdkClient;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// K2 sign-in / renew / sign-out and K14 privacy agreement, through AccountSdk and PrivacyViewManager against the server stand-in.
[Collection("Engine")]
public class AccountsTests : IDisposable
{
    readonly BraroNiaServer.Server server = new BraroNiaServer.Server();
    readonly BraroNiaService service;
    readonly List<IResult<AccountSuccessResult, Failure<AccountFailResult>>> logins = new List<IResult<AccountSuccessResult, Failure<AccountFailResult>>>();
    readonly List<bool> logouts = new List<bool>();

    public AccountsTests()
    {
        Engine.Reset();
        Environment.SetEnvironmentVariable("BRARONIA_SERVER_URL", server.Url);
        PlayerPrefs.DeleteAll();
        RegisterAccountPrefabs();
        var config = new GameConfig
        {
            Id = "1",
            Version = "1.0.0",
            Distro = new DistroInfo
            {
                Id = "1",
                Name = "default",
                GrantTypes = new List<IGrantType> { new PasswordAuthGrantType() },
                AdditionalRules = new AdditionalRules()
            }
        };
        service = new BraroNiaService(config);
        service.AddAccountsIntegration();
        SdkEvents.LoginResultAction += OnLogin;
        SdkEvents.LogoutAction += OnLogout;
    }

    public void Dispose()
    {
        SdkEvents.LoginResultAction -= OnLogin;
        SdkEvents.LogoutAction -= OnLogout;
        Environment.SetEnvironmentVariable("BRARONIA_SERVER_URL", null);
        server.Dispose();
    }

    // the SDK's loading mask and message prefabs (Resources/AccountSdkPrefabs in the SDK package)
    static void RegisterAccountPrefabs()
    {
        var loading = new GameObject("ui_loading", typeof(RectTransform));
        loading.AddComponent<UIWindowLoading>();
        Engine.RegisterAsset("Assets/Resources/AccountSdkPrefabs/ui_loading.prefab", loading);
        var message = new GameObject("temp_message", typeof(RectTransform));
        var text = new GameObject("Text", typeof(RectTransform)).AddComponent<Text>();
        text.transform.SetParent(message.transform, false);
        message.AddComponent<UITempMsg>().text = text;
        Engine.RegisterAsset("Assets/Resources/AccountSdkPrefabs/temp_message.prefab", message);
    }

    void OnLogin(IResult<AccountSuccessResult, Failure<AccountFailResult>> r) => logins.Add(r);

    void OnLogout(bool ok) => logouts.Add(ok);

    AccountSdk Sdk => service.GetIntegration<AccountSdk>("Account");

    static T Run<T>(Task<T> task)
    {
        for (var i = 0; i < 1000 && !task.IsCompleted; i++)
        {
            Engine.Step();
            Thread.Sleep(2);
        }
        Assert.True(task.IsCompleted, "the SDK call did not finish");
        return task.Result;
    }

    UniversalSdkType? LastLoginType() => Cache.GetSdkStateCache(Sdk.StateManager.Core.Cache)?.Session?.LoginBy;

    [Fact]
    public void GuestSignInKeepsTheSessionRaisesTheLoginEventAndSignOutRevokesIt()
    {
        var result = Run(Sdk.Login(UniversalSdkType.Guest).ToTask());

        Assert.True(result.IsOk());
        var state = result.Unwrap();
        Assert.True(state.User.Id > 0);
        Assert.Equal(UniversalSdkType.Guest, LastLoginType());
        Assert.Equal(state.Session.Token, service.core.Context.Token);
        Assert.True(Assert.Single(logins).IsOk());
        Engine.Step();
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<UIWindowLoading>());   // the loading mask is gone

        AccountSdkController.LogoutAll();
        for (var i = 0; i < 200 && !server.Requests.Any(r => r.route == "auth/session/revoke"); i++) Thread.Sleep(5);

        Assert.Equal(new[] { true }, logouts);
        Assert.Null(LastLoginType());
        Assert.Equal(state.Session.Token, server.Requests.Last(r => r.route == "auth/session/revoke").headers["X-Token"]);
    }

    [Fact]
    public void AccountInformationViewShowsTheSignedInAccount()
    {
        var state = Run(Sdk.Login(UniversalSdkType.Guest).ToTask()).Unwrap();
        Engine.RegisterAsset("Assets/Resources/AccountSdkPrefabs/AccountInformationView.prefab", ViewTemplate<AccountInformationView>());

        Sdk.ShowAccountData();
        Engine.Step();

        var view = UnityEngine.Object.FindObjectOfType<AccountInformationView>();
        Assert.True(view.Active);
        Assert.Equal(state.User.PlayerId.ToString(), view.PlayerIdInputField.text);
        Assert.Equal(service.core.Context.UniqueId, view.DeviceIdInputField.text);
        Assert.Equal(LoginTypeName.Report(UniversalSdkType.Guest), view.ChannelName_ChannelUidInputField.text);
        Assert.Equal("-", view.LocalCloudSaveTagInputField.text);
    }

    [Fact]
    public void AccountDeletionOpensTheDeletionPageOnceConfirmedAndSignsOut()
    {
        var state = Run(Sdk.Login(UniversalSdkType.Guest).ToTask()).Unwrap();
        Engine.RegisterAsset("Assets/Resources/AccountSdkPrefabs/UIWindowDialog.prefab", ViewTemplate<UIWindowDialog>());

        Sdk.LogOff();
        Assert.Empty(logouts);
        UnityEngine.Object.FindObjectOfType<UIWindowDialog>().AgreeBtn.onClick.Invoke();

        Assert.Contains($"{server.Url.TrimEnd('/')}/api/users/{state.User.Id}/deletion", Engine.OpenedUrls);
        Assert.Equal(new[] { true }, logouts);
        Assert.Null(Sdk.StateManager.Current.Session);
    }

    // a view prefab as the SDK package holds it: the view and one child per UI field
    static GameObject ViewTemplate<T>() where T : Component
    {
        var root = Engine.Prefab(typeof(T).Name);
        var view = root.AddComponent<T>();
        foreach (var field in typeof(T).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance))
        {
            if (!typeof(Component).IsAssignableFrom(field.FieldType) && field.FieldType != typeof(GameObject)) continue;
            var child = new GameObject(field.Name, typeof(RectTransform));
            child.transform.SetParent(root.transform, false);
            if (field.FieldType == typeof(LongTouch)) child.AddComponent<Button>();
            field.SetValue(view, field.FieldType == typeof(GameObject) ? child
                : field.FieldType == typeof(Transform) ? child.transform : child.AddComponent(field.FieldType));
        }
        return root;
    }

    static void Until(Func<bool> done)
    {
        for (var i = 0; i < 1000 && !done(); i++)
        {
            Engine.Step();
            Thread.Sleep(2);
        }
        Assert.True(done(), "the view's request did not finish");
    }

    bool SignsIn(string password, string account = "player@example.com") =>
        Run(AccountSdk.Api.LoginByPasswordRequest(new AccountPasswordArgs(account, LoginType.Email, password))).IsOk();

    // the view prefab with its send-code button (a button image and its count-down text)
    static GameObject CodeViewTemplate<T>(Func<T, Button> sendButton) where T : Component
    {
        var template = ViewTemplate<T>();
        var button = sendButton(template.GetComponent<T>());
        button.image = button.gameObject.AddComponent<Image>();
        button.gameObject.AddComponent<SmsIntervalText>();
        return template;
    }

    // K4: the change-password view sends a code to the account and resets the password only with that code
    [Fact]
    public void ChangePasswordViewResetsThePasswordWithTheSentCodeAndRefusesAWrongOne()
    {
        server.AddAccount("player@example.com", "secret1");
        Engine.RegisterAsset("Assets/Resources/AccountSdkPrefabs/ChangePasswordView.prefab", CodeViewTemplate<AccountChangePasswordView>(v => v.SendSmsBtn));
        AccountSdk.Ui.GoToChangePasswordView(new AccountChangePasswordOptions { Account = "player@example.com", AccountType = UniversalSdkType.Email });
        var view = UnityEngine.Object.FindObjectOfType<AccountChangePasswordView>();

        view.SendSmsBtn.onClick.Invoke();
        Until(() => server.SentCodes.ContainsKey("player@example.com"));
        view.PasswordInputField.text = view.ConfirmPasswordInputField.text = "secret2";
        view.SendSmsInputField.text = "000000";
        view.ConfirmChangePasswordBtn.onClick.Invoke();
        Until(() => UnityEngine.Object.FindObjectOfType<UITempMsg>() != null);

        Assert.Contains("wrong verification code", UnityEngine.Object.FindObjectOfType<UITempMsg>().text.text);
        Assert.True(view.Active);
        view.SendSmsInputField.text = server.SentCodes["player@example.com"];
        view.ConfirmChangePasswordBtn.onClick.Invoke();
        Until(() => !view.Active);

        Assert.False(SignsIn("secret1"));
        Assert.True(SignsIn("secret2"));
    }

    // K4: the change-e-mail view moves the signed-in account to the new address with the code sent there
    [Fact]
    public void ChangeEmailViewMovesTheAccountToTheNewAddressWithTheCodeSentThere()
    {
        server.AddAccount("player@example.com", "secret123");
        Assert.True(SignsIn("secret123"));
        Engine.RegisterAsset("Assets/Resources/AccountSdkPrefabs/ChangeEmailView.prefab", CodeViewTemplate<ChangeEmailView>(v => v.SendVerificationCodeBtn));
        AccountSdk.Ui.GoToChangeEmailView();
        var view = UnityEngine.Object.FindObjectOfType<ChangeEmailView>();
        view.EmailInputField.text = "player@example.com";
        view.NewEmailInputField.text = "new@example.com";
        view.PasswordInputField.text = "secret123";

        view.SendVerificationCodeBtn.onClick.Invoke();
        Until(() => server.SentCodes.ContainsKey("new@example.com"));
        view.VerificationCodeInputField.text = server.SentCodes["new@example.com"];
        view.ChangeEmailBtn.onClick.Invoke();
        Until(() => !view.Active);

        Assert.False(SignsIn("secret123"));
        Assert.True(SignsIn("secret123", "new@example.com"));
    }

    [Fact]
    public void PasswordSignInIsRenewedFromTheCachedSessionAfterARestart()
    {
        var userId = server.AddAccount("player@example.com", "secret1");

        var first = Run(AccountSdk.Api.LoginByPasswordRequest(new AccountPasswordArgs("player@example.com", LoginType.Email, "secret1")));
        Assert.True(first.IsOk());
        Assert.Equal(userId, first.Unwrap().User.Id);
        Assert.Equal(UniversalSdkType.Email, LastLoginType());

        // a new start reads the cached session and signs in with the last type, no password asked
        service.integrations.Remove("Account");
        service.AddAccountsIntegration();
        var renewed = Run(Sdk.Login(LastLoginType().Value).ToTask());

        Assert.True(renewed.IsOk());
        Assert.Equal(userId, renewed.Unwrap().User.Id);
        Assert.Equal("auth/login/credential", server.Requests.Last(r => r.route.StartsWith("auth/login")).route);
    }

    [Fact]
    public void WrongPasswordFailsAsAnAccountErrorAndKeepsNoSession()
    {
        server.AddAccount("player@example.com", "secret1");

        var result = Run(AccountSdk.Api.LoginByPasswordRequest(new AccountPasswordArgs("player@example.com", LoginType.Email, "wrong")));

        Assert.False(result.IsOk());
        Assert.Equal(AccountSdk.LoginErrorCode.InvalidAccountOrPassword, result.Error.Type);
        var failure = Assert.Single(logins);
        Assert.False(failure.IsOk());
        Assert.Equal(ErrorScopeType.Account, failure.Error.Error.ErrorScopeType);
        Assert.Null(LastLoginType());
    }

    [Fact]
    public void PrivacyManagerJoinsTheAgreementServiceAndANewerAgreementOpensTheFirstRunPopUp()
    {
        server.AgreementVersion = 2;
        var manager = new GameObject("Privacy").AddComponent<PrivacyViewManager>();
        Engine.Step();

        Assert.NotNull(manager.agreementClient);
        Assert.Same(manager.agreementClient, service.GetIntegration<AgreementClient>("Agreement"));

        Run(manager.Init());
        Assert.Equal(PrivacyState.PRIVACY_NONE, PrivacyView.State);
        Assert.Equal(2u, PrivacyView.DisplayResult.Version);
        Assert.Equal(server.AgreementUrl, PrivacyView.DisplayResult.Protocol);

        var closed = false;
        manager.ShowPopWindow(cb: () => closed = true);

        Assert.True(closed);
        Assert.Contains("agreements", manager.GetCachePrivacy());

        manager.Close();
        manager.ShowPrivacyPage();
        Assert.Contains(server.AgreementUrl, Engine.OpenedUrls);
    }
}
