// The start: plays the Unity player for the game's main scene on the engine stand-in. It loads the scene, runs
// frames in real time (about 30 a second) and applies the typed commands of standard input between frames.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using UnityEngine.Internal;

public static class Program
{
    public static int Main(string[] args)
    {
        Scenes.RegisterAll();
        Engine.LoadLevelNow(Scenes.Main);
        var player = new Player(Console.Out);
        var lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        // The first frame runs before any command, as the player shows the scene only after its first frame.
        player.Step(1f / 30);
        var clock = Stopwatch.StartNew();
        var last = clock.Elapsed.TotalSeconds;
        while (!Engine.quitRequested)
        {
            while (player.Ready && lines.TryTake(out var command)) player.Run(command);
            if (player.Ready && lines.IsCompleted) player.Run("quit");
            if (Engine.quitRequested) break;
            var now = clock.Elapsed.TotalSeconds;
            player.Step((float)(now - last));
            last = now;
            var spare = 1.0 / 30 - (clock.Elapsed.TotalSeconds - now);
            if (spare > 0) Thread.Sleep(TimeSpan.FromSeconds(spare));
        }
        return 0;
    }
}
