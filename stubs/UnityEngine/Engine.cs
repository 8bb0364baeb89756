// Stand-in for the Unity player loop (Unity is not on these machines): object lifetimes, messages by name, the frame
// (FixedUpdate, Update, coroutines, LateUpdate, OnGUI, end of frame), Instantiate, scenes by name and prefab assets.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Internal
{
    public interface IWaitable { bool isDone { get; } }

    public static partial class Engine
    {
        static readonly List<GameObject> gameObjects = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();
        static readonly List<Component> pendingAwake = new List<Component>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly List<string> sceneOrder = new List<string>();
        static readonly Dictionary<string, Func<GameObject>> prefabBuilders = new Dictionary<string, Func<GameObject>>();
        static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        static int buildDepth;
        static string pendingLevel;
        internal static bool buildingAsset;

        public static int frameCount { get; private set; }
        internal static float time, deltaTime, fixedTime, levelLoadTime, fixedAccumulator;
        internal static bool inFixedStep;
        public static float maximumDeltaTime = 1f / 3f;
        internal static string loadedLevelName = string.Empty;
        internal static int loadedLevel = -1;
        public static bool quitRequested { get; internal set; }

        static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
        /// <summary>The real clock behind Time.realtimeSinceStartup; a test may put a clock of its own here.</summary>
        public static Func<double> realtimeClock = () => clock.Elapsed.TotalSeconds;

        /// <summary>Raised once a frame, after the end of frame.</summary>
        public static event Action FrameTick;
        /// <summary>The physics step, run after each FixedUpdate.</summary>
        internal static Action<float> physicsStep;
        /// <summary>OnGUI framing: begin and end of the GUI pass.</summary>
        internal static Action guiBegin, guiEnd;

        // ---- registration and lookup ----

        internal static void Register(GameObject go) { gameObjects.Add(go); }

        internal static IEnumerable<GameObject> AllGameObjects()
        {
            return gameObjects.Where(g => !g.destroyed && !g.isAsset).ToList();
        }

        internal static IEnumerable<GameObject> Roots() { return AllGameObjects().Where(g => g.transform.parent == null); }

        /// <summary>The components of scene objects by their type, for FindObjectsOfType.</summary>
        static readonly Dictionary<Type, List<Component>> componentsByType = new Dictionary<Type, List<Component>>();

        internal static void RegisterComponent(Component c)
        {
            if (!componentsByType.TryGetValue(c.GetType(), out var list)) componentsByType[c.GetType()] = list = new List<Component>();
            list.Add(c);
            if (!(c is MonoBehaviour mb)) return;
            // Behaviours run in the project's script execution order, then in the order they were added.
            var order = ExecutionOrder(mb);
            // Inserting after every behaviour of equal or lower rank fixes the order among equal
            // ranks, which Unity leaves arbitrary, so a run here that depends on that order may
            // not behave the same in the player.
            var at = liveBehaviours.Count;
            while (at > 0 && ExecutionOrder(liveBehaviours[at - 1]) > order) at--;
            liveBehaviours.Insert(at, mb);
        }

        /// <summary>The project's script execution order (Unity's project setting), by script type; 0 for the rest.</summary>
        public static readonly Dictionary<Type, int> executionOrder = new Dictionary<Type, int>();

        static int ExecutionOrder(MonoBehaviour b) { return executionOrder.TryGetValue(b.GetType(), out var order) ? order : 0; }

        internal static IEnumerable<Object> FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            if (type == typeof(GameObject))
            {
                foreach (var g in gameObjects) if (!g.destroyed && g.activeInHierarchy) found.Add(g);
                return found;
            }
            foreach (var pair in componentsByType)
                if (type.IsAssignableFrom(pair.Key))
                    foreach (var c in pair.Value) if (!c.destroyed && c.owner.activeInHierarchy) found.Add(c);
            return found;
        }

        static IEnumerable<GameObject> Hierarchy(GameObject go)
        {
            yield return go;
            foreach (var child in go.transform.children.ToList())
                foreach (var g in Hierarchy(child.gameObject)) yield return g;
        }

        // ---- messages ----

        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();

        /// <summary>The instance method of that name (any access, base classes too), with that many parameters or -1 for any.</summary>
        public static MethodInfo FindMethod(Type type, string name, int parameterCount)
        {
            var key = (type, name, parameterCount);
            if (methods.TryGetValue(key, out var found)) return found;
            for (var t = type; t != null && found == null; t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && (parameterCount < 0 ? m.GetParameters().Length <= 1 : m.GetParameters().Length == parameterCount));
            }
            return methods[key] = found;
        }

        /// <summary>Calls the named message on a component; false when it has no such method.</summary>
        internal static bool Invoke(Component c, string name, object arg, bool anyArity)
        {
            var m = FindMethod(c.GetType(), name, anyArity ? -1 : (arg == null ? 0 : 1));
            if (m == null) return false;
            try
            {
                var parameters = m.GetParameters();
                if (parameters.Length == 1 && arg == null && parameters[0].ParameterType.IsValueType)
                    arg = Activator.CreateInstance(parameters[0].ParameterType);
                var result = m.Invoke(c, parameters.Length == 0 ? null : new[] { arg });
                if (result is IEnumerator routine && c is MonoBehaviour mb) StartCoroutine(mb, routine);
            }
            catch (TargetInvocationException e) { LogException(e.InnerException); }
            return true;
        }

        internal static void LogException(Exception e)
        {
            Debug.LogError(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
        }

        static void Message(Component c, string name, object arg = null)
        {
            if (c is MonoBehaviour && !c.destroyed) Invoke(c, name, arg, false);
        }

        /// <summary>Sends a message to every behaviour of every active object in the scene.</summary>
        public static void Broadcast(string name, object arg = null)
        {
            foreach (var b in Behaviours()) if (b.owner.activeInHierarchy) Invoke(b, name, arg, arg != null);
        }

        /// <summary>Every behaviour on a scene object, in the order they were added.</summary>
        internal static readonly List<MonoBehaviour> liveBehaviours = new List<MonoBehaviour>();

        static List<MonoBehaviour> Behaviours() { return new List<MonoBehaviour>(liveBehaviours); }

        /// <summary>The behaviours that run as a pass begins: one activated or enabled during the pass waits for the next, as in Unity.</summary>
        static List<MonoBehaviour> Running() { return liveBehaviours.Where(b => b.isActiveAndEnabled && b.startCalled).ToList(); }

        // ---- lifecycle ----

        internal static void ComponentAdded(Component c)
        {
            foreach (RequireComponent r in c.GetType().GetCustomAttributes(typeof(RequireComponent), true))
                if (c.owner.GetComponent(r.type) == null) c.owner.AddComponent(r.type);
            if (buildDepth > 0) { pendingAwake.Add(c); return; }
            if (c.owner.activeInHierarchy) Wake(c);
        }

        static void Wake(Component c)
        {
            if (!c.awakeCalled)
            {
                c.awakeCalled = true;
                FillSerializedNulls(c);
                Message(c, "Awake");
            }
            if (c is Behaviour b && b.enabled && !c.destroyed && c.owner.activeInHierarchy) Message(c, "OnEnable");
        }

        internal static Dictionary<GameObject, bool> ActiveStates(GameObject go)
        {
            return Hierarchy(go).ToDictionary(g => g, g => g.activeInHierarchy);
        }

        internal static void ActiveChanged(GameObject go, Dictionary<GameObject, bool> before)
        {
            foreach (var g in Hierarchy(go))
            {
                var now = g.activeInHierarchy;
                if (!before.TryGetValue(g, out var was) || was == now) continue;
                foreach (var c in g.components.ToList())
                {
                    if (now)
                    {
                        if (buildDepth > 0) pendingAwake.Add(c); else Wake(c);
                    }
                    else
                    {
                        if (c is Behaviour b && b.enabled && c.awakeCalled) Message(c, "OnDisable");
                        if (c is MonoBehaviour mb) StopCoroutines(mb);
                    }
                }
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b.owner == null || !b.owner.activeInHierarchy || buildDepth > 0) return;
            if (b.enabled) Wake(b);
            else if (b.awakeCalled) Message(b, "OnDisable");
        }

        /// <summary>
        /// Builds objects as a scene load does: components added inside get their fields set before Awake, which runs
        /// for every active one when the outermost build ends.
        /// </summary>
        public static T Build<T>(Func<T> build)
        {
            buildDepth++;
            T result;
            try { result = build(); }
            finally { buildDepth--; }
            if (buildDepth == 0)
            {
                var woken = pendingAwake.ToList();
                pendingAwake.Clear();
                foreach (var c in woken) if (!c.destroyed && c.owner.activeInHierarchy && !c.awakeCalled) Wake(c);
            }
            return result;
        }

        public static void Build(Action build) { Build<object>(() => { build(); return null; }); }

        static void RunStarts()
        {
            foreach (var b in Behaviours())
            {
                if (b.startCalled || !b.awakeCalled || !b.isActiveAndEnabled || DestroyDue(b)) continue;
                b.startCalled = true;
                Message(b, "Start");
            }
        }

        // ---- destruction ----

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            pendingDestroy.Add(new KeyValuePair<Object, float>(obj, time + delay));
        }

        /// <summary>A component (or its object) that Destroy removes at the end of this frame gets no Start.</summary>
        static bool DestroyDue(Component c)
        {
            return pendingDestroy.Any(p => p.Value <= time && (ReferenceEquals(p.Key, c) || ReferenceEquals(p.Key, c.owner)));
        }

        static void RunDestroys()
        {
            var due = pendingDestroy.Where(p => p.Value <= time).ToList();
            foreach (var p in due) pendingDestroy.Remove(p);
            foreach (var p in due) DestroyNow(p.Key);
            if (due.Count > 0) PruneDestroyed();
        }

        static void PruneDestroyed()
        {
            liveBehaviours.RemoveAll(b => b.destroyed);
            foreach (var list in componentsByType.Values) list.RemoveAll(c => c.destroyed);
        }

        public static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy)
                    foreach (var g in Hierarchy(go))
                        foreach (var c in g.components)
                            if (c is Behaviour b && b.enabled && g.activeInHierarchy && c.awakeCalled) Message(c, "OnDisable");
                foreach (var g in Hierarchy(go).Reverse().ToList())
                {
                    foreach (var c in g.components.ToList())
                    {
                        if (c.awakeCalled) Message(c, "OnDestroy");
                        if (c is MonoBehaviour mb) StopCoroutines(mb);
                        c.destroyed = true;
                    }
                    g.destroyed = true;
                }
                go.transform.parentValue?.children.Remove(go.transform);
                gameObjects.RemoveAll(g => g.destroyed);
            }
            else if (obj is Component c && !(c is Transform))
            {
                if (c is Behaviour b && b.enabled && c.owner.activeInHierarchy && c.awakeCalled) Message(c, "OnDisable");
                if (c.awakeCalled) Message(c, "OnDestroy");
                if (c is MonoBehaviour mb) StopCoroutines(mb);
                c.destroyed = true;
                c.owner.components.Remove(c);
            }
            else if (!(obj is Component)) obj.destroyed = true;
        }

        // ---- Instantiate ----

        internal static Object Instantiate(Object original, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var sourceGo = original as GameObject ?? (original as Component)?.gameObject;
            if (original is Material material) return new Material(material) { name = material.name + "(Clone)" };
            if (sourceGo == null)
            {
                var copy = (Object)CloneValue(original, new Dictionary<object, object>(), true);
                copy.instanceId = new Object().instanceId;
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<object, object>();
            // The copies wake when this Build ends, so inside an outer Build (a scene load) their
            // Awake and OnEnable wait for that outer build to finish, whereas Unity runs them
            // before Instantiate returns.
            Build(() =>
            {
                var clone = CloneHierarchy(sourceGo, map);
                clone.name = sourceGo.name + "(Clone)";
                foreach (var pair in map.ToList())
                    if (pair.Key is Component from && !(from is Transform)) CopyFields(from, (Component)pair.Value, map);
                clone.transform.localPosition = position ?? sourceGo.transform.position;
                clone.transform.localRotation = rotation ?? sourceGo.transform.rotation;
                clone.transform.localScale = sourceGo.transform.localScale;
            });
            return (Object)map[original];
        }

        static GameObject CloneHierarchy(GameObject source, Dictionary<object, object> map)
        {
            var go = new GameObject(source.name) { layer = source.layer, tag = source.tag };
            go.activeSelfValue = source.activeSelfValue;
            map[source] = go;
            map[source.transform] = go.transform;
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            go.transform.localScale = source.transform.localScale;
            foreach (var c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                var copy = go.AddComponentInternal((Component)Activator.CreateInstance(c.GetType(), true));
                if (c is Behaviour b) ((Behaviour)copy).enabled = b.enabled;
                map[c] = copy;
                pendingAwake.Add(copy);
            }
            foreach (var child in source.transform.children)
            {
                var childCopy = CloneHierarchy(child.gameObject, map);
                childCopy.transform.parentValue = go.transform;
                go.transform.children.Add(childCopy.transform);
            }
            return go;
        }

        static bool IsSerialized(FieldInfo f, bool engineType)
        {
            if (f.IsStatic || f.IsNotSerialized || f.IsInitOnly || typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
            return engineType || ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSerializableType(f.FieldType));
        }

        /// <summary>What Unity serializes: plain values, engine objects and structs, arrays and lists of them, [Serializable] classes.</summary>
        static bool IsSerializableType(Type t)
        {
            if (t.IsArray) return IsSerializableType(t.GetElementType());
            if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && IsSerializableType(t.GetGenericArguments()[0]);
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.Assembly == typeof(Engine).Assembly) return t.IsValueType;
            return t.IsSerializable && t.Assembly != typeof(object).Assembly;
        }

        /// <summary>As Unity's serializer leaves them: a serialized array, list, string or plain class is never null.</summary>
        static void FillSerializedNulls(Component c)
        {
            for (var t = c.GetType(); t != null && t.Assembly != typeof(Engine).Assembly; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerialized(f, false) || f.GetValue(c) != null || typeof(Object).IsAssignableFrom(f.FieldType)) continue;
                    var type = f.FieldType;
                    f.SetValue(c, type.IsArray ? Array.CreateInstance(type.GetElementType(), 0) : type == typeof(string) ? string.Empty : Activator.CreateInstance(type));
                }
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            for (var t = from.GetType(); t != null && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
            {
                var engineType = t.Assembly == typeof(Engine).Assembly;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (IsSerialized(f, engineType)) f.SetValue(to, CloneValue(f.GetValue(from), map, false));
            }
        }

        /// <summary>A field's value in the copy: objects inside the copied hierarchy become their copies, lists and
        /// plain serializable classes are copied, assets and other objects stay shared.</summary>
        static object CloneValue(object value, Dictionary<object, object> map, bool deep)
        {
            if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum) return value;
            if (map.TryGetValue(value, out var mapped)) return mapped;
            if (value is Object && !deep) return value;
            var type = value.GetType();
            if (value is Array array)
            {
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (var i = 0; i < array.Length; i++) copy.SetValue(CloneValue(array.GetValue(i), map, false), i);
                return copy;
            }
            if (value is IList list && type.IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (var item in list) copy.Add(CloneValue(item, map, false));
                return copy;
            }
            if (type.IsValueType || (type.Namespace ?? "").StartsWith("System") || !(deep || type.IsSerializable)) return value;
            var clone = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
            for (var t = type; t != null && t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsNotSerialized || deep) f.SetValue(clone, CloneValue(f.GetValue(value), map, false));
            return clone;
        }

        // ---- assets: prefabs by Resources path ----

        /// <summary>Registers the prefab that Resources.Load(path) gives; it is built on first load, out of the scene.</summary>
        public static void RegisterPrefab(string path, Func<GameObject> build)
        {
            prefabBuilders[path] = build;
            prefabs.Remove(path);
        }

        internal static GameObject LoadPrefab(string path)
        {
            if (prefabs.TryGetValue(path, out var prefab) && prefab) return prefab;
            if (!prefabBuilders.TryGetValue(path, out var build)) return null;
            return prefabs[path] = Asset(build);
        }

        /// <summary>Builds a prefab asset: out of the scene and sent no messages; Instantiate makes scene copies of it.</summary>
        public static GameObject Asset(Func<GameObject> build)
        {
            var was = buildingAsset;
            buildingAsset = true;
            buildDepth++;
            try { return build(); }
            finally { buildingAsset = was; buildDepth--; pendingAwake.RemoveAll(c => c.owner.isAsset); }
        }

        internal static IEnumerable<string> PrefabPaths() { return prefabBuilders.Keys; }

        // ---- scenes ----

        /// <summary>Registers the scene that Application.LoadLevel(name) builds.</summary>
        public static void RegisterScene(string name, Action build)
        {
            if (!scenes.ContainsKey(name)) sceneOrder.Add(name);
            scenes[name] = build;
        }

        internal static void RequestLevel(string name) { pendingLevel = name; }

        /// <summary>Loads a scene at once: what isn't DontDestroyOnLoad goes, the scene is built, OnLevelWasLoaded is sent.</summary>
        public static void LoadLevelNow(string name)
        {
            if (!scenes.TryGetValue(name, out var build))
            {
                Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            foreach (var root in Roots().Where(r => !r.dontDestroyOnLoad).ToList()) DestroyNow(root);
            pendingDestroy.RemoveAll(p => p.Key.destroyed);
            PruneDestroyed();
            loadedLevelName = name;
            loadedLevel = sceneOrder.IndexOf(name);
            levelLoadTime = time;
            Build(build);
            Broadcast("OnLevelWasLoaded", loadedLevel);
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.owner.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner };
            c.stack.Push(routine);
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var c in coroutines.Where(c => c.owner == (object)owner)) c.done = true;
        }

        static void Advance(Coroutine c)
        {
            while (!c.done)
            {
                var top = c.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { LogException(e); c.done = true; return; }
                if (!moved)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) c.done = true;
                    continue;
                }
                var current = top.Current;
                if (current is IEnumerator nested) { c.stack.Push(nested); continue; }
                c.waitFor = current;
                c.readyFrame = frameCount + 1;
                if (current is WaitForSeconds w) c.waitUntil = time + w.seconds;
                return;
            }
        }

        static void ResumeCoroutines(Func<Coroutine, bool> ready)
        {
            foreach (var c in coroutines.ToList())
            {
                if (c.done) continue;
                if (c.owner.destroyed || !c.owner.owner.activeInHierarchy) { c.done = true; continue; }
                if (ready(c)) Advance(c);
            }
            coroutines.RemoveAll(c => c.done);
        }

        static bool ReadyAfterUpdate(Coroutine c)
        {
            switch (c.waitFor)
            {
                case WaitForFixedUpdate _:
                case WaitForEndOfFrame _:
                    return false;
                case WaitForSeconds _:
                    return time >= c.waitUntil && frameCount >= c.readyFrame;
                case Coroutine other:
                    return other.done;
                case IWaitable w:
                    return w.isDone;
                default:
                    return frameCount >= c.readyFrame;
            }
        }

        // ---- the frame ----

        /// <summary>Runs one frame of deltaSeconds: fixed steps, Update, coroutines, LateUpdate, OnGUI, end of frame.</summary>
        public static void Step(float deltaSeconds)
        {
            frameCount++;
            deltaTime = Math.Min(deltaSeconds, maximumDeltaTime) * Time.timeScale;
            time += deltaTime;
            RunStarts();
            fixedAccumulator += deltaTime;
            var fixedBehaviours = Behaviours();
            while (Time.fixedDeltaTime > 0 && fixedAccumulator >= Time.fixedDeltaTime)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                fixedTime += Time.fixedDeltaTime;
                inFixedStep = true;
                try
                {
                    foreach (var b in fixedBehaviours) if (b.isActiveAndEnabled && b.startCalled) Message(b, "FixedUpdate");
                    physicsStep?.Invoke(Time.fixedDeltaTime);
                    ResumeCoroutines(c => c.waitFor is WaitForFixedUpdate);
                }
                finally { inFixedStep = false; }
            }
            RunStarts();
            foreach (var b in Running()) if (b.isActiveAndEnabled) Message(b, "Update");
            ResumeCoroutines(ReadyAfterUpdate);
            foreach (var b in Running()) if (b.isActiveAndEnabled) Message(b, "LateUpdate");
            guiBegin?.Invoke();
            foreach (var b in Running()) if (b.isActiveAndEnabled) Message(b, "OnGUI");
            guiEnd?.Invoke();
            ResumeCoroutines(c => c.waitFor is WaitForEndOfFrame);
            RunDestroys();
            if (pendingLevel != null)
            {
                var level = pendingLevel;
                pendingLevel = null;
                LoadLevelNow(level);
            }
            Input.EndFrame();
            FrameTick?.Invoke();
        }

        /// <summary>Sends OnApplicationFocus to every active behaviour, as the player does when the window gains or loses focus.</summary>
        public static void SetFocus(bool hasFocus) { Broadcast("OnApplicationFocus", hasFocus); }

        /// <summary>Ends the run: OnApplicationQuit is sent and PlayerPrefs are written.</summary>
        internal static void Quit()
        {
            if (quitRequested) return;
            quitRequested = true;
            // Unity follows OnApplicationQuit by disabling and destroying every object (OnDisable,
            // then OnDestroy); here nothing is torn down, and the objects stay until Reset.
            Broadcast("OnApplicationQuit");
            PlayerPrefs.Save();
        }

        /// <summary>Empties the world for a new run in the same process (tests): every object, scene, prefab and clock.</summary>
        public static void Reset()
        {
            foreach (var root in gameObjects.Where(g => g.transform.parent == null && !g.destroyed).ToList()) DestroyNow(root);
            gameObjects.Clear();
            liveBehaviours.Clear();
            componentsByType.Clear();
            coroutines.Clear();
            pendingDestroy.Clear();
            pendingAwake.Clear();
            scenes.Clear();
            sceneOrder.Clear();
            prefabBuilders.Clear();
            prefabs.Clear();
            pendingLevel = null;
            buildDepth = 0;
            frameCount = 0;
            time = deltaTime = fixedTime = levelLoadTime = fixedAccumulator = 0;
            Time.timeScale = 1;
            loadedLevelName = string.Empty;
            loadedLevel = -1;
            quitRequested = false;
            Input.Reset();
            PlayerPrefs.Unload();
            ResetHook?.Invoke();
        }

        /// <summary>Other parts of the stand-in clear their own state here on Reset.</summary>
        internal static event Action ResetHook;
    }
}

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitFor;
        internal int readyFrame;
        internal float waitUntil;
        internal bool done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
}
