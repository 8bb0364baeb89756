// Stand-in for Unity's GUI: GUIElement, GUITexture, GUIText, the immediate-mode GUI (GUI, GUIStyle, GUISkin, GUIContent) and TextEditor; Unity is not on these machines, so what OnGUI draws is recorded as lines, not drawn.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using UnityEngine.Internal;

namespace UnityEngine
{
    /// <summary>A flat element placed on the screen by its object's transform. Screen rects have their origin at the bottom left.</summary>
    public class GUIElement : Behaviour
    {
        public virtual Rect GetScreenRect() { return new Rect(0f, 0f, 0f, 0f); }

        /// <summary>True when the element is enabled on an active object and the screen point is inside its rect.</summary>
        public bool HitTest(Vector3 screenPosition)
        {
            return isActiveAndEnabled && GetScreenRect().Contains(screenPosition);
        }
    }

    /// <summary>
    /// A texture on the screen. The transform's position x,y are the viewport point (0..1) of the rect's centre, its
    /// scale x,y a size in screen widths and heights, and pixelInset a further offset and size in pixels.
    /// </summary>
    public class GUITexture : GUIElement
    {
        public Color color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
        public Texture texture;
        public Rect pixelInset;

        public override Rect GetScreenRect()
        {
            float w = Screen.width, h = Screen.height;
            var position = transform.position;
            var scale = transform.lossyScale;
            return new Rect(position.x * w - scale.x * w / 2 + pixelInset.x,
                            position.y * h - scale.y * h / 2 + pixelInset.y,
                            scale.x * w + pixelInset.width,
                            scale.y * h + pixelInset.height);
        }
    }

    /// <summary>
    /// Text on the screen at its transform's viewport position x,y plus pixelOffset, placed by anchor. Its rect is
    /// about the size of the text: 0.6 of the font size wide per character, the font size high per line (size 0 is 16).
    /// </summary>
    public class GUIText : GUIElement
    {
        public string text = string.Empty;
        public Color color = Color.white;
        public int fontSize;
        public TextAnchor anchor = TextAnchor.UpperLeft;
        public Vector2 pixelOffset;
        [NonSerialized] Material ownMaterial;

        /// <summary>The material the text is drawn with; this element's own unless one is set.</summary>
        public Material material
        {
            get { return ownMaterial ?? (ownMaterial = new Material((Shader)null) { name = "Font Material" }); }
            set { ownMaterial = value; }
        }

        public override Rect GetScreenRect()
        {
            var size = GUIStyle.TextSize(text, fontSize);
            var position = transform.position;
            var x = position.x * Screen.width + pixelOffset.x;
            var y = position.y * Screen.height + pixelOffset.y;
            var column = (int)anchor % 3;
            var row = (int)anchor / 3;
            var xMin = column == 0 ? x : column == 1 ? x - size.x / 2 : x - size.x;
            var yMin = row == 0 ? y - size.y : row == 1 ? y - size.y / 2 : y;
            return new Rect(xMin, yMin, size.x, size.y);
        }
    }

    [Serializable]
    public class GUIContent
    {
        public string text = string.Empty;

        public GUIContent() { }
        public GUIContent(string text) { this.text = text ?? string.Empty; }
    }

    [Serializable]
    public class GUIStyleState
    {
        public Texture2D background;
        public Color textColor = Color.black;
    }

    [Serializable]
    public class GUIStyle
    {
        public string name = string.Empty;
        public TextAnchor alignment = TextAnchor.UpperLeft;
        public Font font;
        public int fontSize;
        public GUIStyleState normal = new GUIStyleState();

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            if (other == null) return;
            name = other.name;
            alignment = other.alignment;
            font = other.font;
            fontSize = other.fontSize;
            normal = new GUIStyleState { background = other.normal.background, textColor = other.normal.textColor };
        }

        /// <summary>About the size the content's text takes: 0.6 of the font size wide per character, 1.2 of it high per line.</summary>
        public Vector2 CalcSize(GUIContent content)
        {
            var size = TextSize(content == null ? null : content.text, fontSize);
            return new Vector2(size.x, size.y * 1.2f);
        }

        /// <summary>Width (longest line times 0.6 of the size) and height (lines times the size) of a text; size 0 is 16.</summary>
        internal static Vector2 TextSize(string text, int fontSize)
        {
            var size = fontSize == 0 ? 16 : fontSize;
            var lines = (text ?? string.Empty).Split('\n');
            var longest = 0;
            foreach (var line in lines) longest = Math.Max(longest, line.TrimEnd('\r').Length);
            return new Vector2(longest * size * 0.6f, lines.Length * size);
        }

        public override string ToString() { return name; }
    }

    /// <summary>A set of named styles. GetStyle never answers null: an unknown name gets a new plain style, kept.</summary>
    public class GUISkin : Object
    {
        readonly Dictionary<string, GUIStyle> custom = new Dictionary<string, GUIStyle>(StringComparer.OrdinalIgnoreCase);

        public Font font;
        public GUIStyle label = new GUIStyle { name = "label" };
        public GUIStyle button = new GUIStyle { name = "button", alignment = TextAnchor.MiddleCenter };
        public GUIStyle box = new GUIStyle { name = "box", alignment = TextAnchor.UpperCenter };

        public GUISkin() { name = "GameSkin"; }

        public GUIStyle GetStyle(string styleName)
        {
            if (string.Equals(styleName, "label", StringComparison.OrdinalIgnoreCase)) return label;
            if (string.Equals(styleName, "button", StringComparison.OrdinalIgnoreCase)) return button;
            if (string.Equals(styleName, "box", StringComparison.OrdinalIgnoreCase)) return box;
            if (!custom.TryGetValue(styleName ?? string.Empty, out var style))
                custom[styleName ?? string.Empty] = style = new GUIStyle { name = styleName ?? string.Empty };
            return style;
        }
    }

    /// <summary>
    /// The immediate-mode GUI, for OnGUI. Rects are in GUI coordinates (origin top left, y down), inside the current
    /// groups and through GUI.matrix. Every Label, Button and DrawTexture adds a line to Engine.guiDrawn.
    /// </summary>
    public static class GUI
    {
        struct Group { public Vector2 offset; public Rect clip; }

        static readonly Stack<Group> groups = new Stack<Group>();
        static GUISkin defaultSkin;
        static GUISkin currentSkin;

        public static Color color { get; set; } = Color.white;
        public static Color contentColor { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static int depth { get; set; }
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static GUISkin skin
        {
            get { return currentSkin ?? (currentSkin = DefaultSkin); }
            set { currentSkin = value; }
        }

        static GUISkin DefaultSkin { get { return defaultSkin ?? (defaultSkin = new GUISkin()); } }

        public static void BeginGroup(Rect position)
        {
            if (groups.Count == 0)
            {
                groups.Push(new Group { offset = new Vector2(position.x, position.y), clip = position });
                return;
            }
            var parent = groups.Peek();
            var absolute = new Rect(position.x + parent.offset.x, position.y + parent.offset.y, position.width, position.height);
            groups.Push(new Group { offset = new Vector2(absolute.x, absolute.y), clip = Intersect(parent.clip, absolute) });
        }

        public static void EndGroup()
        {
            if (groups.Count == 0) { Debug.LogError("GUI.EndGroup without a matching GUI.BeginGroup"); return; }
            groups.Pop();
        }

        public static void Label(Rect position, string text) { Label(position, text, skin.label); }
        public static void Label(Rect position, string text, GUIStyle style) { Record("label", Quote(text), position); }
        public static void Label(Rect position, Texture image, GUIStyle style) { Record("label", TextureName(image), position); }

        public static void DrawTexture(Rect position, Texture image) { Record("texture", TextureName(image), position); }

        public static bool Button(Rect position, string text) { return Clicked(Record("button", Quote(text), position)); }
        public static bool Button(Rect position, Texture image) { return Clicked(Record("button", TextureName(image), position)); }

        /// <summary>The rect on the screen (top-left origin, y down), or null when the groups clip it away; one line is recorded.</summary>
        static Rect? Record(string kind, string what, Rect position)
        {
            var rect = position;
            if (groups.Count > 0)
            {
                var group = groups.Peek();
                rect = Intersect(group.clip, new Rect(rect.x + group.offset.x, rect.y + group.offset.y, rect.width, rect.height));
                if (rect.width <= 0f || rect.height <= 0f) return null;
            }
            var a = matrix.MultiplyPoint(new Vector3(rect.xMin, rect.yMin, 0f));
            var b = matrix.MultiplyPoint(new Vector3(rect.xMax, rect.yMax, 0f));
            var screen = MinMax(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Max(a.x, b.x), Math.Max(a.y, b.y));
            Engine.guiDrawn.Add(kind + " " + what + " at (" + F(screen.x) + ", " + F(screen.y) + ", " + F(screen.width) + ", " + F(screen.height) + ")");
            return screen;
        }

        /// <summary>This frame the left mouse button went down, or a touch began, inside the rect.</summary>
        static bool Clicked(Rect? rect)
        {
            if (rect == null) return false;
            var r = rect.Value;
            if (Input.GetMouseButtonDown(0) && r.Contains(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y))) return true;
            for (var i = 0; i < Input.touchCount; i++)
            {
                var touch = Input.GetTouch(i);
                if (touch.phase == TouchPhase.Began && r.Contains(new Vector2(touch.position.x, Screen.height - touch.position.y))) return true;
            }
            return false;
        }

        static Rect Intersect(Rect a, Rect b)
        {
            var xMin = Math.Max(a.xMin, b.xMin);
            var yMin = Math.Max(a.yMin, b.yMin);
            var xMax = Math.Min(a.xMax, b.xMax);
            var yMax = Math.Min(a.yMax, b.yMax);
            return MinMax(xMin, yMin, Math.Max(xMin, xMax), Math.Max(yMin, yMax));
        }

        static Rect MinMax(float xMin, float yMin, float xMax, float yMax) { return new Rect(xMin, yMin, xMax - xMin, yMax - yMin); }

        static string Quote(string text) { return "\"" + (text ?? string.Empty).Replace("\r", "").Replace("\n", "\\n") + "\""; }

        static string TextureName(Texture image)
        {
            if (image == null) return "(none)";
            return string.IsNullOrEmpty(image.name) ? "(unnamed)" : image.name;
        }

        static string F(float v) { return Math.Round(v, 1).ToString(CultureInfo.InvariantCulture); }

        /// <summary>Start of the OnGUI pass: the record is emptied and the GUI state is fresh.</summary>
        internal static void BeginPass()
        {
            Engine.guiDrawn.Clear();
            groups.Clear();
            color = contentColor = backgroundColor = Color.white;
            depth = 0;
            matrix = Matrix4x4.identity;
            currentSkin = null;
        }

        internal static void EndPass()
        {
            if (groups.Count > 0) Debug.LogError("GUI.BeginGroup without a matching GUI.EndGroup (" + groups.Count + " left open)");
            groups.Clear();
        }

        internal static void ResetAll()
        {
            BeginPass();
            defaultSkin = null;
        }
    }

    /// <summary>Holds a text; Copy and Paste go through the host's clipboard (Engine.clipboard).</summary>
    public class TextEditor
    {
        public GUIContent content = new GUIContent();

        public string text
        {
            get { return content == null ? string.Empty : content.text; }
            set { if (content == null) content = new GUIContent(); content.text = value ?? string.Empty; }
        }

        public void SelectAll() { }
        public void Copy() { Engine.clipboard = text; }
        public void Paste() { text = Engine.clipboard; }
    }

    static class GuiSetup
    {
#pragma warning disable CA2255
        [ModuleInitializer]
#pragma warning restore CA2255
        internal static void Init()
        {
            Engine.guiBegin += GUI.BeginPass;
            Engine.guiEnd += GUI.EndPass;
            Engine.ResetHook += GUI.ResetAll;
        }
    }
}

namespace UnityEngine.Internal
{
    public static partial class Engine
    {
        /// <summary>What OnGUI drew this frame, one line each, e.g. `label "text" at (x, y, w, h)`, `button "Play" at (...)`,
        /// `texture NAME at (...)`, in screen pixels with the origin at the top left; emptied when the OnGUI pass begins.</summary>
        public static readonly List<string> guiDrawn = new List<string>();
    }
}
