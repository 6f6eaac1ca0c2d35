using System;
using System.Threading;
using System.Threading.Tasks;
using BraroNia.Services.Accounts;
using BraroNia.Services.Accounts.Sdk;
using BraroNia.Services.UserAuthService;
using CoreKit.Config;
using CoreKit.Platform;
using Generated.BraroNiaSdkClient;
using UnityEngine;

// Shared setup of the mission and task tests: a clean engine, the config tables loaded as the title does, a fresh local player
// (SdkManager answers through ApiPlayerData when no PlayerData server is wired) and the managers the tests go through.
static class MissionsAndTasksWorld
{
    public static void Reset()
    {
        Engine.Reset();
        G.isEnteredFromTitle = false;
        G.isEnteredFromOther = true;
        LocalPlayer.Reset();
        foreach (var (name, type) in new[] { ("Loading", typeof(Loading)), ("SyncTips", typeof(SyncTips)) })
        {
            var prefab = Engine.Prefab(name);                      // the pop-ups a request and the game loop show
            prefab.AddComponent(type);
            Engine.RegisterAsset($"Assets/Prefabs/Others/{name}.prefab", prefab);
        }
    }

    public static GameManager Game() => Make<GameManager>("GameManager");

    public static T Make<T>(string name = null) where T : Component => new GameObject(name ?? typeof(T).Name).AddComponent<T>();

    public static int Count(Enum id) => SdkManager.Player.GetValue(id);

    public static T Run<T>(Task<T> task)
    {
        for (var i = 0; i < 1000 && !task.IsCompleted; i++) { Engine.Step(); Thread.Sleep(5); }
        return task.Result;
    }

    public static void StepUntil(Func<bool> done)
    {
        for (var i = 0; i < 300 && !done(); i++) { Engine.Step(); Thread.Sleep(5); }
    }

    /// <summary>The server stand-in with one signed-in player, the SDK service pointed at it (no integrations yet)
    /// </summary>
    public static BraroNiaService SignedIn(BraroNiaServer.Server server, out long user)
    {
        Environment.SetEnvironmentVariable("BRARONIA_SERVER_URL", server.Url);
        var sdk = new BraroNiaService(new GameConfig
        {
            Id = "7", Version = "1.0.0", Distro = new DistroInfo { Id = "pc", Name = "pc", DeliveryPlatform = "pc", AdditionalRules = new AdditionalRules() }
        });
        SdkManager.service = sdk;
        user = server.AddAccount("bob@example.com", "secret");
        sdk.core.Context.Token = Run(new UserAuthClient(server.Url, sdk.httpClient)
            .LoginByPasswordAsync(UniversalSdkType.Email, "bob@example.com", "secret", new RequestContext())).result.Session.Token;
        return sdk;
    }
}
