// Stand-in for UnityEngine's rendering components (Renderer, MeshRenderer, MeshFilter, LineRenderer, Light, TextMesh, RenderSettings); Unity is not on these machines, so they keep their values and nothing is drawn.
using System;
using System.Runtime.CompilerServices;
using UnityEngine.Internal;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public enum TextAlignment { Left, Center, Right }

    public enum FogMode { Linear = 1, Exponential = 2, ExponentialSquared = 3 }

    /// <summary>
    /// Draws its object with its shared materials. Reading material or materials first makes this renderer its own
    /// copies of the shared ones (named "... (Instance)"), so changing them changes only this renderer.
    /// </summary>
    public class Renderer : Component
    {
        public bool enabled = true;
        Material[] shared = new Material[0];
        [NonSerialized] Material[] instanced;

        public bool isVisible { get { return enabled && gameObject != null && gameObject.activeInHierarchy; } }

        public Material sharedMaterial
        {
            get { return shared.Length > 0 ? shared[0] : null; }
            set
            {
                SetFirst(ref shared, value);
                if (instanced != null && instanced.Length > 0) instanced[0] = null;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])shared.Clone(); }
            set { shared = value == null ? new Material[0] : (Material[])value.Clone(); instanced = null; }
        }

        public Material material
        {
            get { return shared.Length == 0 ? null : Instance(0); }
            set
            {
                SetFirst(ref shared, value);
                Instances();
                instanced[0] = value;
            }
        }

        public Material[] materials
        {
            get
            {
                var result = new Material[shared.Length];
                for (var i = 0; i < shared.Length; i++) result[i] = Instance(i);
                return result;
            }
            set
            {
                shared = value == null ? new Material[0] : (Material[])value.Clone();
                instanced = (Material[])shared.Clone();
            }
        }

        /// <summary>The world box around what this renderer draws: its MeshFilter's mesh bounds, else the box of its
        /// TextMesh's text, else a unit cube, through the transform's position, rotation and scale.</summary>
        public Bounds bounds
        {
            get
            {
                var local = LocalBounds();
                var t = transform;
                var position = t.position;
                var rotation = t.rotation;
                var scale = t.lossyScale;
                Bounds result = default;
                for (var i = 0; i < 8; i++)
                {
                    var e = local.extents;
                    var corner = local.center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
                    var world = position + rotation * Vector3.Scale(scale, corner);
                    if (i == 0) result = new Bounds(world, Vector3.zero); else result.Encapsulate(world);
                }
                return result;
            }
        }

        Bounds LocalBounds()
        {
            var filter = GetComponent<MeshFilter>();
            if (filter != null && filter.sharedMesh != null) return filter.sharedMesh.bounds;
            var text = GetComponent<TextMesh>();
            if (text != null) return text.LocalBox();
            return new Bounds(Vector3.zero, Vector3.one);
        }

        Material Instance(int index)
        {
            Instances();
            if (instanced[index] == null && shared[index] != null)
            {
                instanced[index] = new Material(shared[index]) { name = shared[index].name + " (Instance)" };
            }
            return instanced[index];
        }

        void Instances()
        {
            if (instanced == null) instanced = new Material[shared.Length];
            else if (instanced.Length != shared.Length) Array.Resize(ref instanced, shared.Length);
        }

        static void SetFirst(ref Material[] array, Material value)
        {
            if (array.Length == 0) array = new Material[1];
            else array = (Material[])array.Clone();
            array[0] = value;
        }
    }

    public class MeshRenderer : Renderer { }

    /// <summary>Holds the mesh its object's renderer draws; reading mesh first makes this filter its own copy.</summary>
    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        [NonSerialized] Mesh ownMesh;

        public Mesh mesh
        {
            get
            {
                if (ownMesh != null && ownMesh == sharedMesh) return ownMesh;
                ownMesh = sharedMesh == null
                    ? new Mesh()
                    : new Mesh { name = sharedMesh.name + " Instance", bounds = sharedMesh.bounds, uv = (Vector2[])sharedMesh.uv.Clone() };
                sharedMesh = ownMesh;
                return ownMesh;
            }
            set { sharedMesh = value; ownMesh = value; }
        }
    }

    /// <summary>A line through the positions it is given; only the positions are kept.</summary>
    public class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[0];

        public int positionCount { get { return positions.Length; } }

        public void SetVertexCount(int count) { Array.Resize(ref positions, Math.Max(0, count)); }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= positions.Length) throw new ArgumentOutOfRangeException(nameof(index));
            positions[index] = position;
        }

        public Vector3 GetPosition(int index) { return positions[index]; }
    }

    public class Light : Behaviour
    {
        public Color color = Color.white;
        public float intensity = 1f;
    }

    /// <summary>Text drawn in the world at its object; the box it takes is about 0.6 of a line high per character.</summary>
    public class TextMesh : Component
    {
        public string text = string.Empty;
        public Color color = Color.white;
        public int fontSize;
        public TextAnchor anchor = TextAnchor.UpperLeft;
        public TextAlignment alignment = TextAlignment.Left;
        public float characterSize = 1f;
        public Font font;

        /// <summary>The text's box in the object's own space: a line is characterSize * fontSize / 10 high (fontSize
        /// 0 is 16), a character 0.6 of that wide, placed around the origin by anchor.</summary>
        internal Bounds LocalBox()
        {
            var lines = (text ?? string.Empty).Split('\n');
            var longest = 0;
            foreach (var line in lines) longest = Math.Max(longest, line.TrimEnd('\r').Length);
            var lineHeight = characterSize * (fontSize == 0 ? 16 : fontSize) * 0.1f;
            var width = longest * lineHeight * 0.6f;
            var height = lines.Length * lineHeight;
            var column = (int)anchor % 3;
            var row = (int)anchor / 3;
            var x = column == 0 ? width / 2 : column == 1 ? 0f : -width / 2;
            var y = row == 0 ? -height / 2 : row == 1 ? 0f : height / 2;
            return new Bounds(new Vector3(x, y, 0f), new Vector3(width, height, 0f));
        }
    }

    /// <summary>The scene's lighting and fog settings; a Reset of the engine puts them back to their defaults.</summary>
    public static class RenderSettings
    {
        public static Color ambientLight { get; set; }
        public static bool fog { get; set; }
        public static Color fogColor { get; set; }
        public static float fogDensity { get; set; }
        public static FogMode fogMode { get; set; }
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; }

        static RenderSettings() { Defaults(); }

        internal static void Defaults()
        {
            ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f);
            fog = false;
            fogColor = Color.gray;
            fogDensity = 0.01f;
            fogMode = FogMode.ExponentialSquared;
            fogStartDistance = 0f;
            fogEndDistance = 300f;
        }
    }

    static class RenderingSetup
    {
#pragma warning disable CA2255
        [ModuleInitializer]
#pragma warning restore CA2255
        internal static void Init() { Engine.ResetHook += RenderSettings.Defaults; }
    }
}
