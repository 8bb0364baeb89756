// The host's player: applies typed commands between frames (tap, hold, key, wait, show, clip, quit) and prints the
// screen. Tests drive it the same way, with a fixed step.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Internal;

public class Player
{
    readonly TextWriter output;
    readonly List<KeyValuePair<float, Action>> timers = new List<KeyValuePair<float, Action>>();
    float clock;
    float busyUntil;

    public Player(TextWriter output) { this.output = output; }

    /// <summary>No wait, tap, hold or key press is still running.</summary>
    public bool Ready { get { return clock >= busyUntil && timers.Count == 0; } }

    /// <summary>Runs one frame, then whatever was due after it (a release, the end of a wait).</summary>
    public void Step(float seconds)
    {
        Engine.Step(seconds);
        clock += seconds;
        foreach (var timer in timers.Where(t => t.Key <= clock).ToList())
        {
            timers.Remove(timer);
            timer.Value();
        }
    }

    /// <summary>Runs frames of the given length until the commands so far are done.</summary>
    public void Settle(float step = 1f / 30)
    {
        do Step(step); while (!Ready && !Engine.quitRequested);
    }

    public void Run(string line)
    {
        var parts = line.Trim().Split(new[] { ' ' }, 2);
        var arg = parts.Length > 1 ? parts[1].Trim() : string.Empty;
        switch (parts[0])
        {
            case "": break;
            case "tap": Press(arg, 0); break;
            case "hold":
                var split = arg.LastIndexOf(' ');
                Press(arg.Substring(0, split), float.Parse(arg.Substring(split + 1), CultureInfo.InvariantCulture));
                break;
            case "key":
                if (!Enum.TryParse(arg, out KeyCode key)) { output.WriteLine("no such key: " + arg); break; }
                Engine.Key(key, true);
                After(0, () => Release(() => Engine.Key(key, false)));
                break;
            case "wait": busyUntil = clock + float.Parse(arg, CultureInfo.InvariantCulture); break;
            case "show": output.Write(Show()); break;
            case "clip":
                if (arg.Length == 0) output.WriteLine("clipboard: " + Engine.clipboard);
                else Engine.clipboard = arg;
                break;
            case "quit": Application.Quit(); break;
            default: output.WriteLine("unknown command: " + line); break;
        }
    }

    void After(float seconds, Action action) { timers.Add(new KeyValuePair<float, Action>(clock + seconds, action)); }

    /// <summary>Presses the left button (and a touch) over the named thing, and lets go after the given seconds (a tap: the next frame).</summary>
    void Press(string name, float seconds)
    {
        var point = ScreenPointOf(name);
        if (point == null) { output.WriteLine("nothing to tap: " + name); return; }
        Engine.MoveMouse(point.Value);
        Engine.MouseButton(0, true);
        After(seconds, () => Release(() => Engine.MouseButton(0, false)));
    }

    /// <summary>Lets go, and gives the game one frame without the press before the next command, as a hand would.</summary>
    void Release(Action release)
    {
        release();
        After(0, () => { });
    }

    /// <summary>Where the named object shows on screen: its collider as its input camera sees it, its GUI element's
    /// rect, or an OnGUI button with that label.</summary>
    public static Vector3? ScreenPointOf(string name)
    {
        var target = Find(name);
        if (target != null)
        {
            var element = target.GetComponent<GUIElement>();
            if (element != null) return element.GetScreenRect().center;
            var collider = target.GetComponent<Collider>();
            var button = target.GetComponent<ButtonIn3D>();
            var camera = button != null && button.inputCamera != null ? button.inputCamera : Camera.main;
            if (collider != null && camera != null)
            {
                var point = camera.WorldToScreenPoint(collider.bounds.center);
                return new Vector3(point.x, point.y, 0);
            }
        }
        foreach (var drawn in Engine.guiDrawn)
        {
            var m = Regex.Match(drawn, "^button \"?(.*?)\"? at \\(([-\\d.]+), ([-\\d.]+), ([-\\d.]+), ([-\\d.]+)\\)$");
            if (!m.Success || m.Groups[1].Value != name) continue;
            float F(int i) => float.Parse(m.Groups[i].Value, CultureInfo.InvariantCulture);
            return new Vector3(F(2) + F(4) / 2, Screen.height - (F(3) + F(5) / 2), 0);
        }
        return null;
    }

    /// <summary>
    /// The first active object whose path ends with the given name or path, one with a collider or GUI element first;
    /// "NAME#N" takes the Nth of several such objects, in the order they were made.
    /// </summary>
    public static GameObject Find(string name)
    {
        var nth = Regex.Match(name, "^(.*)#(\\d+)$");
        if (nth.Success) name = nth.Groups[1].Value;
        var matches = UnityEngine.Object.FindObjectsOfType<GameObject>().Where(g => ("/" + PathOf(g.transform)).EndsWith("/" + name))
            .OrderBy(g => g.GetComponent<Collider>() != null || g.GetComponent<GUIElement>() != null ? 0 : 1).ThenBy(g => g.GetInstanceID()).ToList();
        return nth.Success ? matches.Skip(int.Parse(nth.Groups[2].Value) - 1).FirstOrDefault() : matches.FirstOrDefault();
    }

    public static string PathOf(Transform t)
    {
        return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
    }

    /// <summary>The screen: each active TextMesh and GUIText with its path, what OnGUI drew, and the active buttons.</summary>
    public static string Show()
    {
        var lines = new List<string> { "--- " + Application.loadedLevelName + " at " + Time.time.ToString("0.0", CultureInfo.InvariantCulture) + "s ---" };
        foreach (var go in UnityEngine.Object.FindObjectsOfType<GameObject>().OrderBy(g => PathOf(g.transform), StringComparer.Ordinal))
        {
            var text = go.GetComponent<TextMesh>() != null ? go.GetComponent<TextMesh>().text : go.GetComponent<GUIText>() != null && go.GetComponent<GUIText>().enabled ? go.GetComponent<GUIText>().text : null;
            if (!string.IsNullOrEmpty(text)) lines.Add(PathOf(go.transform) + ": " + text.Replace("\n", " / "));
        }
        lines.AddRange(Engine.guiDrawn.Select(d => "gui " + d));
        var buttons = UnityEngine.Object.FindObjectsOfType<MonoBehaviour>()
            .Where(b => b is Button2D || (b is ButtonIn3D && b.GetComponent<Collider>() != null && b.GetComponent<Collider>().enabled)).Select(b => b.name).Distinct();
        lines.Add("buttons: " + string.Join(", ", buttons));
        if (Engine.activityIndicatorOn) lines.Add("(activity indicator)");
        return string.Join(Environment.NewLine, lines) + Environment.NewLine;
    }
}
