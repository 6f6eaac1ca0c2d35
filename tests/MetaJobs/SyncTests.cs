using System;
using System.Threading;
using System.Threading.Tasks;
using BraroNia.Services.UserAuthService;
using BraroNia.Services.Accounts;
using BraroNia.Services.Accounts.Sdk;
using Generated;
using CoreKit.Config;
using CoreKit.Platform;
using Generated.BraroNiaSdkClient;
using UnityEngine;
using Xunit;

// M24 server sync: an item change answered locally (no server reachable) waits in the request queue and is replayed
// to the server once the player data service is there.
[Collection("Engine")]
public class MetaJobsSyncTests
{
    static T Run<T>(Task<T> task)
    {
        for (var i = 0; i < 1000 && !task.IsCompleted; i++) { Engine.Step(); Thread.Sleep(5); }
        return task.Result;
    }

    [Fact]
    public void M24_LocalChangeIsQueuedThenReplayedToTheServer()
    {
        MetaJobsWorld.Reset();
        var loading = Engine.Prefab("Loading");              // the pop-up a remote request shows
        loading.AddComponent<Loading>();
        Engine.RegisterAsset("Assets/Prefabs/Others/Loading.prefab", loading);
        var tips = Engine.Prefab("SyncTips");                // the "syncing" badge shown while the queue uploads
        tips.AddComponent<SyncTips>();
        Engine.RegisterAsset("Assets/Prefabs/Others/SyncTips.prefab", tips);
        using var server = new BraroNiaServer.Server();
        var sdk = new BraroNiaService(new GameConfig
        {
            Id = "7", Version = "1.0.0", Distro = new DistroInfo { Id = "pc", Name = "pc", DeliveryPlatform = "pc", AdditionalRules = new AdditionalRules() }
        });
        SdkManager.service = sdk;
        var user = server.AddAccount("bob@example.com", "secret");
        sdk.core.Context.Token = Run(new UserAuthClient(server.Url, sdk.httpClient)
            .LoginByPasswordAsync(UniversalSdkType.Email, "bob@example.com", "secret", new RequestContext())).result.Session.Token;

        DebugCommands.AddDiamond(5);                          // no PlayerData service yet: answered by the local copy
        Assert.Equal(5, MetaJobsWorld.Count(EPropId.misc_diamond));
        Assert.Equal(1, RequestQueue.Load().Count());         // saved, so it also outlives a restart

        sdk.AddPlayerDataIntegration(server.Url).AddInternalDebugIntegration(server.Url);
        SdkManager.Player.isFetched = true;
        var diamond = EnumDataTable.GetServerItem(EPropId.misc_diamond);
        RequestSyncProcessor.instance.cacheSynced = false;
        for (var i = 0; i < 300 && !RequestSyncProcessor.instance.cacheSynced; i++) { Engine.Step(); Thread.Sleep(5); }

        Assert.True(RequestSyncProcessor.instance.cacheSynced);
        Assert.Equal(0, RequestQueue.Load().Count());
        Assert.Equal(5, (int)server.AccountOf(user).Items[(diamond.Tid, diamond.Key)]["Cnt"]);
        SdkManager.service = null;
    }
}
