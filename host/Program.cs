using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The start: does Unity's part and no more. It registers the scenes the boot chain loads by path (their objects are
/// made from the game's real classes, start.md §5), creates the boot object with the real NoHotfixEntry, steps frames
/// and prints every scene load and every error Unity would log. From there the game's own code runs:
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

        var errors = 0;
        Application.logMessageReceived += (message, stack, type) =>
        {
            if (type == LogType.Log) return;
            if (type != LogType.Warning) errors++;
            Console.WriteLine($"[{type}] {message}");
            if (type == LogType.Exception && !string.IsNullOrEmpty(stack)) Console.WriteLine(stack);
        };
        SceneManager.sceneLoaded += (scene, mode) => Console.WriteLine($"scene loaded: {scene.name} ({mode})");

        Scenes.Register();

        // The boot scene: Unity would load it first and Awake its objects.
        var boot = new GameObject("BuiltinEntry");
        Scenes.Add(boot, "NoHotfixEntry");

        var reached = "";
        for (var frame = 0; frame < frames; frame++)
        {
            Engine.Step();
            var milestone = Scenes.Milestone();
            if (milestone != reached)
            {
                reached = milestone;
                Console.WriteLine($"frame {frame}: {milestone}");
            }
        }

        Console.WriteLine($"stopped after {frames} frames at: {reached}; active scene: {SceneManager.GetActiveScene().name}; errors logged: {errors}");
        return 0;
    }
}
