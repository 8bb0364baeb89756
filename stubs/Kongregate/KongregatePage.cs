// Stand-in for the Kongregate web page a web build runs in (its sign-in, item list, purchase and statistics services;
// not rebuilt). It reads the scripts the game passes to Application.ExternalEval and, at the end of the frame, answers
// them as the page's Unity bridge does: by sending the messages the script names back to the named GameObject. It acts
// only on a web platform. The user is a guest (id 0, name "Guest", no token) who owns no items, and every purchase is
// refused; only a test's own call signs a user in.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Internal;

public static class KongregatePage
{
    /// <summary>The signed-in user as the page hands it on: id, name and game token joined by '|'.</summary>
    static string user = "0|Guest|";
    static readonly List<string> loginListeners = new List<string>();
    static readonly List<string> pending = new List<string>();

    /// <summary>The statistics the game submitted, name and value, oldest first.</summary>
    public static readonly List<KeyValuePair<string, int>> statistics = new List<KeyValuePair<string, int>>();

    static readonly Regex initApi = new Regex(@"kongregateUnitySupport\.initAPI\('([^']*)', '([^']*)'\)");
    static readonly Regex submit = new Regex(@"kongregate\.stats\.submit\('([^']*)', (-?\d+)\)");
    static readonly Regex statement = new Regex(@"SendMessage\('([^']*)',\s*'([^']*)',\s*(.*?)\);|if\(result\.success\)\{|\}\s*else\s*\{|for\s*\([^)]*\)\s*\{|\{|\}");
    static readonly Regex term = new Regex(@"'([^']*)'|[\w.\[\]]+");

#pragma warning disable CA2255
    [ModuleInitializer]
#pragma warning restore CA2255
    internal static void Init()
    {
        Engine.externalEval += script =>
        {
            if (Application.isWebPlayer || Application.platform == RuntimePlatform.WebGLPlayer) pending.Add(script);
        };
        Engine.FrameTick += Answer;
        Engine.ResetHook += () => { user = "0|Guest|"; loginListeners.Clear(); pending.Clear(); statistics.Clear(); };
    }

    /// <summary>Signs a user in on the page (a test's call): every login listener the game added hears of it.</summary>
    public static void SignIn(int userId, string name, string token)
    {
        user = userId + "|" + name + "|" + token;
        foreach (var listener in loginListeners.ToArray()) Run(listener, true);
    }

    static void Answer()
    {
        var scripts = pending.ToArray();
        pending.Clear();
        foreach (var script in scripts)
        {
            var init = initApi.Match(script);
            var stat = submit.Match(script);
            if (init.Success) Send(init.Groups[1].Value, init.Groups[2].Value, user);
            else if (script.Contains("kongregate.mtx.requestUserItemList(")) Run(script, true);
            else if (script.Contains("kongregate.mtx.purchaseItems(")) Run(script, false);
            else if (script.Contains("kongregate.services.addEventListener('login'")) loginListeners.Add(script);
            else if (stat.Success) statistics.Add(new KeyValuePair<string, int>(stat.Groups[1].Value, int.Parse(stat.Groups[2].Value)));
        }
    }

    /// <summary>Runs a script's callback for a result: its SendMessage calls in order, in the branch of
    /// `if(result.success){...}else{...}` the result takes. A `for` over the user's items runs for none.</summary>
    static void Run(string script, bool success)
    {
        var running = new Stack<bool>();
        running.Push(true);
        foreach (Match m in statement.Matches(script))
        {
            var on = running.Peek();
            if (m.Groups[1].Success)
            {
                if (on) Send(m.Groups[1].Value, m.Groups[2].Value, Value(m.Groups[3].Value));
            }
            else if (m.Value.StartsWith("if")) running.Push(on && success);
            else if (m.Value.StartsWith("}") && m.Value.EndsWith("{"))
            {
                running.Pop();
                running.Push(running.Peek() && !success);
            }
            else if (m.Value.StartsWith("for")) running.Push(false);
            else if (m.Value == "{") running.Push(on);
            else if (running.Count > 1) running.Pop();
        }
    }

    /// <summary>A message argument: null, or string literals and the page's values joined by '+'.</summary>
    static string Value(string expression)
    {
        if (expression.Trim() == "null") return null;
        var text = new StringBuilder();
        foreach (Match m in term.Matches(expression))
        {
            text.Append(m.Groups[1].Success ? m.Groups[1].Value : m.Value == "params" ? user : m.Value == "result.data.length" ? "0" : m.Value);
        }
        return text.ToString();
    }

    static void Send(string objectName, string method, string argument)
    {
        var target = GameObject.Find(objectName);
        if (target != null) target.SendMessage(method, argument, SendMessageOptions.DontRequireReceiver);
    }
}
