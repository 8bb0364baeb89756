// Test helpers: a fresh engine stand-in and fresh game statics for each test (as a new run of the player would have),
// a clock that advances with the frames, a local time server, and input through the host's player.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Internal;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

public abstract class World : IDisposable
{
    public const float Step = 1f / 30;
    protected readonly List<string> errors = new List<string>();
    protected readonly StringWriter output = new StringWriter();
    protected readonly Player player;
    readonly CultureInfo culture = CultureInfo.CurrentCulture;
    static double clock;

    /// <summary>What the local time server answers: the time, or (when false) nothing it can parse.</summary>
    protected static bool timeServerAnswers = true;
    protected static DateTime serverTime = DateTime.Now;

    static World()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        HttpClient_DefaultProxy(new WebProxy("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port));
        Task.Run(async () =>
        {
            while (true)
            {
                using (var client = await listener.AcceptTcpClientAsync())
                {
                    var stream = client.GetStream();
                    await stream.ReadAsync(new byte[4096].AsMemory());
                    var body = timeServerAnswers ? serverTime.ToString("yyyy/MM/dd H:mm:ss") : "busy";
                    var reply = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n" + body);
                    await stream.WriteAsync(reply, 0, reply.Length);
                }
            }
        });
    }

    static void HttpClient_DefaultProxy(IWebProxy proxy) { System.Net.Http.HttpClient.DefaultProxy = proxy; }

    protected World()
    {
        Engine.prefsPath = null;
        Engine.platform = RuntimePlatform.LinuxPlayer;
        Engine.Reset();
        // The same random draws on every run, so a test passes or fails alike each time.
        UnityEngine.Random.seed = 0;
        FreshStatics();
        timeServerAnswers = true;
        serverTime = DateTime.Now;
        Engine.realtimeClock = () => clock;
        Engine.logged = (type, message) => { if (type == "error") errors.Add(message); };
        player = new Player(output);
    }

    public virtual void Dispose() { Engine.Reset(); CultureInfo.CurrentCulture = culture; }

    static readonly List<KeyValuePair<FieldInfo, object>> startStatics = StartStatics();

    /// <summary>Every static of the game (and of the outside packages' stand-ins) as a new run starts with it.</summary>
    static List<KeyValuePair<FieldInfo, object>> StartStatics()
    {
        var types = typeof(CapGameManager).Assembly.GetTypes()
            .Concat(typeof(Engine).Assembly.GetTypes().Where(t => !(t.Namespace ?? "").StartsWith("UnityEngine")))
            .Where(t => !t.IsGenericTypeDefinition).ToList();
        foreach (var type in types) System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(type.TypeHandle);
        return types.SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            .Where(f => !f.IsLiteral && !f.IsInitOnly)
            .Select(f => new KeyValuePair<FieldInfo, object>(f, f.GetValue(null))).ToList();
    }

    static void FreshStatics()
    {
        foreach (var pair in startStatics) pair.Key.SetValue(null, pair.Value is System.Array array ? array.Clone() : pair.Value);
    }

    protected void Frames(int count)
    {
        for (var i = 0; i < count; i++)
        {
            clock += Step;
            player.Step(Step);
        }
    }

    protected void Seconds(float seconds) { Frames((int)Math.Ceiling(seconds / Step)); }

    /// <summary>Runs a host command (tap, hold, key, show...) and the frames it takes.</summary>
    protected string Do(string command)
    {
        output.GetStringBuilder().Clear();
        player.Run(command);
        while (!player.Ready && !Engine.quitRequested) Frames(1);
        Xunit.Assert.DoesNotContain("nothing to tap", output.ToString());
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

    /// <summary>Starts the host's main scene (built is run on it before its first frame) and runs frames until the game has loaded.</summary>
    protected void StartMain(Action built = null)
    {
        Scenes.RegisterAll();
        Engine.LoadLevelNow(Scenes.Main);
        built?.Invoke();
        WaitLoaded();
    }

    /// <summary>Runs frames until the (re)loaded game has loaded its save, and a moment more.</summary>
    protected void WaitLoaded()
    {
        var frames = 0;
        for (; frames < 2000 && !CapGameManager.isLoaded; frames++)
        {
            Frames(1);
            // The time server answers in real time: the frames wait for it, as they would at 30 a second.
            if (ServerTime.isConnecting) System.Threading.Thread.Sleep(timeServerAnswers ? 33 : 1);
        }
        Xunit.Assert.True(CapGameManager.isLoaded, "not loaded after " + frames + " frames");
        Xunit.Assert.True(ServerTime.forceLocalTime != timeServerAnswers, "time server " + (timeServerAnswers ? "unused" : "used"));
        Seconds(0.5f);
    }

    /// <summary>Quits and starts again with what was saved, as a second run of the host does.</summary>
    protected void Restart(Action beforeStart = null, Action built = null)
    {
        var prefs = Path.GetTempFileName();
        Engine.prefsPath = prefs;
        PlayerPrefs.Save();
        Engine.Reset();
        FreshStatics();
        beforeStart?.Invoke();
        StartMain(built);
        Engine.prefsPath = null;
        File.Delete(prefs);
    }

    protected static string Text(string path) { return Player.Find(path).GetComponent<TextMesh>().text; }
}
