// Stand-in for UnityEngine.Input (Unity is not on these machines): the state the host sets between frames (mouse,
// keys, touches, named axes and buttons); "down" and "up" hold for the one frame after the change.
using System.Collections.Generic;
using UnityEngine.Internal;

namespace UnityEngine
{
    public enum KeyCode
    {
        /// <summary>
        /// Members count up from zero in this stub, so their int values differ from Unity's, where
        /// Backspace is 8 and A is 97; code that casts a KeyCode to int gets other numbers here.
        /// </summary>
        None, Backspace, Tab, Return, Escape, Space, Delete, BackQuote, Minus, Equals,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Keypad0, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9, KeypadMinus, KeypadPlus,
        UpArrow, DownArrow, RightArrow, LeftArrow, PageUp, PageDown, Home, End,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt,
        Mouse0, Mouse1, Mouse2, JoystickButton0
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
        public int tapCount { get; set; }
    }

    public static class Input
    {
        internal static Vector3 mouse;
        internal static readonly HashSet<int> buttonsHeld = new HashSet<int>(), buttonsDown = new HashSet<int>(), buttonsUp = new HashSet<int>();
        internal static readonly HashSet<KeyCode> keysHeld = new HashSet<KeyCode>(), keysDown = new HashSet<KeyCode>(), keysUp = new HashSet<KeyCode>();
        internal static readonly HashSet<string> namedHeld = new HashSet<string>(), namedDown = new HashSet<string>();
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        internal static Touch[] touchList = new Touch[0];

        public static Vector3 mousePosition { get { return mouse; } }
        /// <summary>
        /// Only the platform flag decides this in this stub, unlike Unity, which reports whether a
        /// mouse device is detected.
        /// </summary>
        public static bool mousePresent { get { return !Application.isMobilePlatform; } }
        public static bool GetMouseButton(int button) { return buttonsHeld.Contains(button); }
        public static bool GetMouseButtonDown(int button) { return buttonsDown.Contains(button); }
        public static bool GetMouseButtonUp(int button) { return buttonsUp.Contains(button); }
        public static bool GetKey(KeyCode key) { return keysHeld.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return keysUp.Contains(key); }
        public static bool GetButton(string name) { return namedHeld.Contains(name); }
        public static bool GetButtonDown(string name) { return namedDown.Contains(name); }
        /// <summary>
        /// A name never set gives 0 in this stub, unlike Unity, which throws for an axis that is
        /// not set up in the input settings.
        /// </summary>
        public static float GetAxis(string name) { return axes.TryGetValue(name, out var v) ? v : 0f; }
        public static int touchCount { get { return touchList.Length; } }
        public static Touch[] touches { get { return (Touch[])touchList.Clone(); } }
        public static Touch GetTouch(int index) { return touchList[index]; }

        internal static void EndFrame()
        {
            buttonsDown.Clear();
            buttonsUp.Clear();
            keysDown.Clear();
            keysUp.Clear();
            namedDown.Clear();
            axes.Remove("Mouse ScrollWheel");
        }

        internal static void Reset()
        {
            EndFrame();
            buttonsHeld.Clear();
            keysHeld.Clear();
            namedHeld.Clear();
            axes.Clear();
            touchList = new Touch[0];
            mouse = Vector3.zero;
        }
    }
}

namespace UnityEngine.Internal
{
    /// <summary>What the host (or a test) does to the input between frames.</summary>
    public static partial class Engine
    {
        public static void MoveMouse(Vector3 screenPosition) { Input.mouse = screenPosition; }

        public static void MouseButton(int button, bool pressed)
        {
            if (pressed && Input.buttonsHeld.Add(button)) Input.buttonsDown.Add(button);
            if (!pressed && Input.buttonsHeld.Remove(button)) Input.buttonsUp.Add(button);
        }

        public static void Key(KeyCode key, bool pressed)
        {
            if (pressed && Input.keysHeld.Add(key)) Input.keysDown.Add(key);
            if (!pressed && Input.keysHeld.Remove(key)) Input.keysUp.Add(key);
        }

        public static void NamedButton(string name, bool pressed)
        {
            if (pressed && Input.namedHeld.Add(name)) Input.namedDown.Add(name);
            if (!pressed) Input.namedHeld.Remove(name);
        }

        /// <summary>Sets a named axis; "Mouse ScrollWheel" holds for one frame only.</summary>
        public static void Axis(string name, float value) { Input.axes[name] = value; }

        public static void Touches(params Touch[] touches) { Input.touchList = touches; }
    }
}
