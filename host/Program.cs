using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The start: does Unity's part and no more. It registers the scenes the boot chain loads by path (their objects are
/// made from the game's real classes, start.md §5), creates the boot object with the real NoHotfixEntry, steps frames
/// and prints every scene load and every error Unity would log. It starts the BraroNia server stand-in on loopback
/// first and points the game's server settings at it. From there the game's own code runs:
/// NoHotfixEntry → AssetsLoader.InitializeThenPatch → PatchManager → Title → Entrance → ...
/// Usage: dotnet run --project host [-- --frames N]
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        var frames = 1800;
        for (var i = 0; i + 1 < args.Length; i++)
            if (args[i] == "--frames") frames = int.Parse(args[i + 1]);

        // Unity's console already shows every log line (the stand-in echoes them); the host collects the errors
        // through Application.logMessageReceived, as a crash reporter would, and lists them at the end.
        var errors = new List<string>();
        Application.logMessageReceived += (message, stack, type) =>
        {
            if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert)
                errors.Add($"[{type}] {message}");
        };
        SceneManager.sceneLoaded += (scene, mode) => Console.WriteLine($"scene loaded: {scene.name} ({mode})");

        // The BraroNia backend stand-in on loopback; the game's settings point at it.
        using var server = new BraroNiaServer.Server();
        Environment.SetEnvironmentVariable("BRARONIA_SERVER_URL", server.Url);
        Environment.SetEnvironmentVariable("BRARONIA_MSG_URL", server.MqttUrl);
        Console.WriteLine($"server stand-in at {server.Url}");

        Scenes.Register();

        // The boot scene: Unity would load it first and Awake its objects.
        var boot = new GameObject("BuiltinEntry");
        Scenes.Add(boot, "NoHotfixEntry");

        // Frames run at Unity's pace (one Engine.FrameTime of wall time each): the game awaits Task.Delay, which
        // counts real time, while the engine's clock counts frames.
        var reached = "";
        var clock = System.Diagnostics.Stopwatch.StartNew();
        for (var frame = 0; frame < frames; frame++)
        {
            var wait = (frame + 1) * Engine.FrameTime * 1000 - clock.Elapsed.TotalMilliseconds;
            if (wait > 0) System.Threading.Thread.Sleep((int)wait);
            Engine.Step();
            Scenes.PlayEntrance();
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
}
