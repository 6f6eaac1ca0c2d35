using System;
using System.Threading;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;

// Shared setup of the server config tests: a clean engine, the config tables loaded as the title does and a fresh local
// player answered by the local server (ApiPlayerData and the server config table) while no PlayerData service is wired.
static class ServerConfigWorld
{
    public static void Reset()
    {
        Engine.Reset();
        G.isEnteredFromTitle = false;
        G.isEnteredFromOther = true;
        LocalPlayer.Reset();
        Engine.RegisterAsset("Assets/Prefabs/Others/Loading.prefab", Engine.Prefab("Loading").AddComponent<Loading>().gameObject);
        new GameObject("GameManager").AddComponent<GameManager>();
    }

    public static int Count(Enum id) => SdkManager.Player.GetValue(id);

    public static T Run<T>(IObservable<T> request) => Run(request.ToTask());

    public static T Run<T>(Task<T> task)
    {
        for (var i = 0; i < 1000 && !task.IsCompleted; i++) { Engine.Step(); Thread.Sleep(5); }
        return task.Result;
    }
}
