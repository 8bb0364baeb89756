// Stand-in for UnityEngine's player services (Unity is not on these machines): Time, Application, Debug, Screen,
// SystemInfo, Handheld, PlayerPrefs kept in a file, Resources from the Resources folder, and WWW over real HTTP.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using UnityEngine.Internal;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get { return Engine.inFixedStep ? Engine.fixedTime : Engine.time; } }
        public static float deltaTime { get { return Engine.inFixedStep ? fixedDeltaTime : Engine.deltaTime; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static float timeSinceLevelLoad { get { return time - Engine.levelLoadTime; } }
        public static float realtimeSinceStartup { get { return (float)Engine.realtimeClock(); } }
        public static int frameCount { get { return Engine.frameCount; } }
    }

    public enum RuntimePlatform
    {
        OSXEditor, OSXPlayer, WindowsPlayer, OSXWebPlayer, WindowsWebPlayer, WindowsEditor, IPhonePlayer, Android,
        LinuxPlayer, WebGLPlayer
    }

    public static class Application
    {
        public static RuntimePlatform platform { get { return Engine.platform; } }
        /// <summary>
        /// Always false in this stub, unlike Unity, which gives true when running inside the
        /// editor.
        /// </summary>
        public static bool isEditor { get { return false; } }
        public static bool isWebPlayer { get { return platform == RuntimePlatform.OSXWebPlayer || platform == RuntimePlatform.WindowsWebPlayer; } }
        public static bool isMobilePlatform { get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; } }
        public static string absoluteURL { get { return Engine.absoluteURL; } }
        public static bool runInBackground { get; set; }
        public static string loadedLevelName { get { return Engine.loadedLevelName; } }
        public static int loadedLevel { get { return Engine.loadedLevel; } }

        public static void LoadLevel(string name) { Engine.RequestLevel(name); }
        public static void Quit() { Engine.Quit(); }

        /// <summary>
        /// Only logs the URL and records it in Engine.openedUrls, unlike Unity, which opens it in
        /// the browser.
        /// </summary>
        public static void OpenURL(string url)
        {
            Debug.Log("Application.OpenURL: " + url);
            Engine.openedUrls.Add(url);
        }

        /// <summary>
        /// Logs the script and hands it to Engine.externalEval if one is set, unlike Unity, which
        /// runs it in the page itself.
        /// </summary>
        public static void ExternalEval(string script)
        {
            Debug.Log("Application.ExternalEval: " + script);
            Engine.externalEval?.Invoke(script);
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Engine.Write("log", message); }
        public static void LogWarning(object message) { Engine.Write("warning", message); }
        public static void LogError(object message) { Engine.Write("error", message); }
        /// <summary>
        /// Draws nothing in this stub, unlike Unity, which draws the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed values from Engine, 1024 by 768 unless the host changes them, unlike Unity, which
        /// gives the window's size.
        /// </summary>
        public static int width { get { return Engine.screenWidth; } }
        public static int height { get { return Engine.screenHeight; } }
    }

    public static class SystemInfo
    {
        /// <summary>
        /// The machine's name here, unlike Unity, which gives the device's model.
        /// </summary>
        public static string deviceModel { get { return Environment.MachineName; } }
        public static bool supportsAccelerometer { get { return Application.isMobilePlatform; } }
    }

    public enum AndroidActivityIndicatorStyle { DontShow = -1, Large = 0, InversedLarge = 1, Small = 2, InversedSmall = 3 }

    /// <summary>The device's activity indicator: only its on/off state, which the screen shows.</summary>
    public static class Handheld
    {
        /// <summary>
        /// Ignores the style; only start and stop change anything.
        /// </summary>
        public static void SetActivityIndicatorStyle(AndroidActivityIndicatorStyle style) { }
        public static void StartActivityIndicator() { Engine.activityIndicatorOn = true; }
        public static void StopActivityIndicator() { Engine.activityIndicatorOn = false; }
    }

    /// <summary>Key-value store kept in the file the UNITY_PLAYERPREFS setting names, read at first use, written by Save and on quit.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;

        static Dictionary<string, object> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, object>();
                if (Engine.prefsPath != null && File.Exists(Engine.prefsPath))
                {
                    foreach (var line in File.ReadAllLines(Engine.prefsPath))
                    {
                        var parts = line.Split('\t');
                        if (parts.Length != 3) continue;
                        var key = Unescape(parts[1]);
                        var text = Unescape(parts[2]);
                        values[key] = parts[0] == "i" ? int.Parse(text) : parts[0] == "f" ? float.Parse(text, System.Globalization.CultureInfo.InvariantCulture) : (object)text;
                    }
                }
                return values;
            }
        }

        static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }

        static string Unescape(string s)
        {
            var sb = new StringBuilder();
            for (var i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 == s.Length) { sb.Append(s[i]); continue; }
                var c = s[++i];
                sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
            }
            return sb.ToString();
        }

        public static int GetInt(string key) { return Values.TryGetValue(key, out var v) && v is int i ? i : 0; }
        public static float GetFloat(string key) { return Values.TryGetValue(key, out var v) && v is float f ? f : 0f; }
        public static string GetString(string key) { return Values.TryGetValue(key, out var v) && v is string s ? s : string.Empty; }
        public static void SetInt(string key, int value) { Values[key] = value; }
        public static void SetFloat(string key, float value) { Values[key] = value; }
        public static void SetString(string key, string value) { Values[key] = value ?? string.Empty; }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteAll() { Values.Clear(); }

        public static void Save()
        {
            if (Engine.prefsPath == null) return;
            var lines = Values.Select(p => (p.Value is int ? "i" : p.Value is float ? "f" : "s") + "\t" + Escape(p.Key) + "\t" +
                Escape(p.Value is float f ? f.ToString("R", System.Globalization.CultureInfo.InvariantCulture) : p.Value.ToString()));
            File.WriteAllLines(Engine.prefsPath, lines);
        }

        /// <summary>Forgets what is held in memory, so the next use reads the file again (a new run).</summary>
        internal static void Unload() { values = null; }
    }

    public class TextAsset : Object
    {
        public string text { get; internal set; }
        /// <summary>
        /// The text encoded again as UTF-8, unlike Unity, which gives the file's own bytes.
        /// </summary>
        public byte[] bytes { get { return Encoding.UTF8.GetBytes(text); } }
    }

    /// <summary>Assets by path: a prefab the host registered, else a file under the Resources folder by its extension.</summary>
    public static class Resources
    {
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        static Resources() { Engine.ResetHook += cache.Clear; }

        public static Object Load(string path)
        {
            if (cache.TryGetValue(path, out var cached) && cached) return cached;
            Object asset = Engine.LoadPrefab(path);
            if (asset == null)
            {
                // Only a .txt file gives its contents; a .mat, .png or .wav gives only a named
                // material with no shader, a 1x1 texture or an empty clip, unlike Unity, which
                // loads the asset itself.
                var file = Path.Combine(Engine.resourcesPath, path);
                var name = Path.GetFileName(path);
                if (File.Exists(file + ".txt")) asset = new TextAsset { name = name, text = File.ReadAllText(file + ".txt") };
                else if (File.Exists(file + ".mat")) asset = new Material((Shader)null) { name = name };
                else if (File.Exists(file + ".png")) asset = new Texture2D(1, 1) { name = name };
                else if (File.Exists(file + ".wav")) asset = new AudioClip { name = name };
            }
            if (asset != null) cache[path] = asset;
            return asset;
        }

        public static T Load<T>(string path) where T : Object { return Load(path) as T; }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            var prefix = path.TrimEnd('/') + "/";
            var paths = Engine.PrefabPaths().Where(p => p.StartsWith(prefix) || path == string.Empty).ToList();
            var dir = Path.Combine(Engine.resourcesPath, path);
            if (Directory.Exists(dir))
            {
                paths.AddRange(Directory.GetFiles(dir).Select(f => Path.Combine(path, Path.GetFileNameWithoutExtension(f)).Replace('\\', '/')));
            }
            return paths.Distinct().OrderBy(p => p).Select(Load).OfType<T>().ToArray();
        }
    }

    /// <summary>A real HTTP GET (HttpClient, so the standard proxy setting applies); a coroutine may yield on it.</summary>
    public class WWW : IWaitable
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        readonly Task<string> request;

        public WWW(string url)
        {
            this.url = url;
            request = client.GetStringAsync(url);
        }

        public string url { get; private set; }
        public bool isDone { get { return request.IsCompleted; } }
        public string text { get { return request.IsCompletedSuccessfully ? request.Result : string.Empty; } }
        public string error { get { return request.IsFaulted ? request.Exception.InnerException.Message : null; } }
    }
}

namespace UnityEngine.Internal
{
    public static partial class Engine
    {
        public static RuntimePlatform platform = Enum.TryParse(Environment.GetEnvironmentVariable("UNITY_PLATFORM"), out RuntimePlatform p) ? p : RuntimePlatform.LinuxPlayer;
        public static string absoluteURL = Environment.GetEnvironmentVariable("UNITY_URL") ?? string.Empty;
        /// <summary>The PlayerPrefs file; null keeps them in memory only.</summary>
        public static string prefsPath = Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS") ?? "player.prefs";
        public static string resourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");
        public static int screenWidth = 1024, screenHeight = 768;
        public static bool activityIndicatorOn;
        public static string clipboard = string.Empty;
        public static readonly List<string> openedUrls = new List<string>();
        /// <summary>The web page the player is embedded in, answering Application.ExternalEval.</summary>
        public static Action<string> externalEval;
        /// <summary>Every Debug line, as (type, message); by default printed one line each to standard error.</summary>
        public static Action<string, string> logged = (type, message) => Console.Error.WriteLine("[" + type + "] " + message.Replace("\n", " | "));

        internal static void Write(string type, object message) { logged?.Invoke(type, message == null ? "Null" : message.ToString()); }
    }
}
