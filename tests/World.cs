// Test helpers: a fresh engine stand-in for each test, frames at a fixed step, and taps through the host's player.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Internal;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

public abstract class World : IDisposable
{
    public const float Step = 1f / 30;
    protected readonly List<string> errors = new List<string>();
    protected readonly StringWriter output = new StringWriter();
    protected readonly Player player;

    protected World()
    {
        Engine.prefsPath = null;
        Engine.Reset();
        Engine.logged = (type, message) => { if (type == "error") errors.Add(message); };
        player = new Player(output);
    }

    public virtual void Dispose() { Engine.Reset(); }

    protected void Frames(int count) { for (var i = 0; i < count; i++) player.Step(Step); }

    protected void Seconds(float seconds) { Frames((int)Math.Ceiling(seconds / Step)); }

    /// <summary>Runs a host command (tap, hold, key, show...) and the frames it takes.</summary>
    protected string Do(string command)
    {
        output.GetStringBuilder().Clear();
        player.Run(command);
        player.Settle();
        return output.ToString();
    }

    /// <summary>An object with the given components, set up before Awake as a scene load does.</summary>
    protected static GameObject Make(string name, Action<GameObject> setup = null, params Type[] components)
    {
        return Engine.Build(() =>
        {
            var go = new GameObject(name);
            foreach (var type in components) go.AddComponent(type);
            setup?.Invoke(go);
            return go;
        });
    }

    protected static Camera MakeCamera(Vector3 position, bool orthographic = false)
    {
        var go = Make("Main Camera", g => { g.tag = "MainCamera"; g.transform.position = position; }, typeof(Camera));
        go.GetComponent<Camera>().orthographic = orthographic;
        return go.GetComponent<Camera>();
    }
}
