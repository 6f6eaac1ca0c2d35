using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The start: does Unity's part and no more. It registers the scenes the boot chain loads by path (their objects are
/// made from the game's real classes), creates the boot object with the real NoHotfixEntry, steps frames
/// and prints every scene load, the signed-in account and every error Unity would log. It starts the BraroNia server
/// stand-in on loopback first and points the game's server settings at it. From there the game's own code runs:
/// NoHotfixEntry → AssetsLoader.InitializeThenPatch → PatchManager → Title → Entrance → Start → camp.
/// Usage: dotnet run --project host [-- --frames N] [--new-player]
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        var frames = 600;
        for (var i = 0; i + 1 < args.Length; i++)
            if (args[i] == "--frames") frames = int.Parse(args[i + 1]);
        var newPlayer = args.Contains("--new-player");

        // Unity's console already shows every log line (the stand-in echoes them); the host collects the errors
        // through Application.logMessageReceived, as a crash reporter would, and lists them at the end.
        var errors = new List<string>();
        Application.logMessageReceived += (message, stack, type) =>
        {
            if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert)
                errors.Add($"[{type}] {message}");
        };
        SceneManager.sceneLoaded += (scene, mode) => Console.WriteLine($"scene loaded: {scene.name} ({mode})");

        using var server = new BraroNiaServer.Server();
        Console.WriteLine($"server stand-in at {server.Url}");
        Start(server, newPlayer);

        // Each line typed on standard input goes to the debug console (Proxima's) between frames.
        var typed = new System.Collections.Concurrent.ConcurrentQueue<string>();
        new System.Threading.Thread(() => { for (string line; (line = Console.In.ReadLine()) != null;) typed.Enqueue(line); }) { IsBackground = true }.Start();

        var reached = "";
        var signedIn = false;
        var clock = Stopwatch.StartNew();
        for (var frame = 0; frame < frames; frame++)
        {
            Frame(frame, clock);
            while (typed.TryDequeue(out var command)) Console.WriteLine($"> {command}: {Proxima.ProximaConsole.Run(command)}");
            var user = SdkManager.userState?.User;
            if (!signedIn && user != null)
            {
                signedIn = true;
                Console.WriteLine($"frame {frame}: signed in as {user.AccountName} (user {user.Id})");
            }

            var milestone = Scenes.Milestone();
            if (milestone != reached)
            {
                reached = milestone;
                Console.WriteLine($"frame {frame}: {milestone}");
            }
        }

        Console.WriteLine($"stopped after {frames} frames at: {reached}; active scene: {SceneManager.GetActiveScene().name}; errors logged: {errors.Count}");
        foreach (var group in errors.GroupBy(e => e))
            Console.WriteLine($"  {group.Count()}x {group.Key}");
        return 0;
    }

    /// <summary>
    /// Unity's part before the first frame: the game's server settings point at the stand-in, the scenes and
    /// prefabs are registered, and the boot scene's object (the real NoHotfixEntry) is created and awakened. With
    /// newPlayer the device's player is left as the server holds him (on a new device, a first-time player).
    /// </summary>
    public static void Start(BraroNiaServer.Server server, bool newPlayer = false)
    {
        Environment.SetEnvironmentVariable("BRARONIA_SERVER_URL", server.Url);
        Environment.SetEnvironmentVariable("BRARONIA_MSG_URL", server.MqttUrl);
        // the server keeps its players across starts, in a file beside the device's persistent data
        server.KeepIn(System.IO.Path.Combine(Application.persistentDataPath, "BraroNiaServer.json"));
        // What a new player starts with: the first team, its first skin and its cards, which the first encounter is played with, and
        // the default camp scene, where the player is.
        server.StartingItems = new[] { Item(ETeamId.warMaster), Item(ETeamSkin.warMaster_i), Item(EScene.camp_default) }.Concat(Scenes.FirstTeamCards.Select(c => Item(c))).ToList();
        // A claim (mail, gift code, paid order) is paid by the game's server logic, as the backend pays it: the items as set after it.
        server.ClaimRules = (held, ops) =>
        {
            var player = new ApiPlayerData { items = held.ToObject<List<ServerItem>>() };
            var response = new ItemOperateResponse();
            player.MailAnalysisRequest(new ItemOperateRequest("claim") { operates = ops.ToObject<List<ServerItemOperate>>() }, response);
            return new JArray(response.items.Select(i => new JObject { ["item"] = new JObject { ["Tid"] = i.Tid, ["Key"] = i.Key, ["Cnt"] = i.Cnt }, ["op"] = (int)OperateType.Set }));
        };
        if (!newPlayer) HoldReturningPlayer(server);
        Scenes.Register();
        Scenes.Add(new GameObject("BuiltinEntry"), "NoHotfixEntry");
    }

    /// <summary>
    /// One frame at Unity's pace (one Engine.FrameTime of wall time after the one before: the game awaits Task.Delay,
    /// which counts real time, while the engine's clock counts frames), then the player's part on the entrance. Time
    /// the frames fell behind (a long frame, a pause between them) is not made up by frames at once, as Unity makes up
    /// none: those would pass while a server's answer is on its way.
    /// </summary>
    public static void Frame(int frame, Stopwatch clock)
    {
        var wait = s_LastFrame + Engine.FrameTime * 1000 - clock.Elapsed.TotalMilliseconds;
        if (wait > 0) System.Threading.Thread.Sleep((int)wait);
        s_LastFrame = clock.Elapsed.TotalMilliseconds;
        Engine.Step();
        Scenes.PlayEntrance();
    }

    private static double s_LastFrame;

    /// <summary>
    /// The server holds this device's player as a returning one who has cleared the first encounter (the entrance
    /// sends a first-time player into the story video and the first battle instead of the camp; --new-player leaves
    /// him one): encounter 1 open and the cloud save of that clear (BestMissionInfoDict). The device's guest
    /// account is made the way the SDK's guest sign-in makes it (the credential is the device id); one the server
    /// already keeps from an earlier start stays as it is.
    /// </summary>
    private static void HoldReturningPlayer(BraroNiaServer.Server server)
    {
        using var http = new System.Net.Http.HttpClient();
        var request = Newtonsoft.Json.JsonConvert.SerializeObject(new
        {
            type = (int)SdkManager.GetLoginType(),
            credential = new BraroNia.Services.Core.NativeAdapter().DeviceId
        });
        var reply = http.PostAsync(server.Url + "auth/login/credential",
            new System.Net.Http.StringContent(request, System.Text.Encoding.UTF8, "application/json")).Result;
        var userId = (long)Newtonsoft.Json.Linq.JObject.Parse(reply.Content.ReadAsStringAsync().Result)["user"]["userId"];
        var player = server.AccountOf(userId);
        if (!player.IsNewPlayer) return;
        // encounter 1 unlocked (advance x, level y held as x * 10 + y: AdvanceManager.maxEncounterAdvanceLv)
        var encounter = Item(EMaxAdvanceLv.Encounter, 10);
        player.Items[((int)encounter["Tid"], (int)encounter["Key"])] = encounter;
        // the cloud save (the game's ES3 save file as text) with the first encounter's clear record
        var save = new ES3Settings("ReturningPlayer.es3") { location = ES3.Location.Cache };
        var clear = new FMissionClearInfo { satisfiedStar = { 0 }, pickedTeams = { ETeamId.warMaster }, bFirstClearRecord = true, date = DateTime.UtcNow };
        ES3.Save("BestMissionInfoDict", new Dictionary<int, List<FMissionClearInfo>> { [0] = new List<FMissionClearInfo> { clear } }, save);
        player.Save["Save"] = ES3.LoadRawString(save);
        ES3.DeleteFile(save);
        player.IsNewPlayer = false;
        server.Store();
    }

    /// <summary>A server item: the enum value's item kind and key, and its count.</summary>
    private static Newtonsoft.Json.Linq.JObject Item<T>(T item, int cnt = 1) where T : Enum =>
        new Newtonsoft.Json.Linq.JObject { ["Tid"] = ClientExtension.GetServerTid<T>(), ["Key"] = Convert.ToInt32(item), ["Cnt"] = cnt };
}
