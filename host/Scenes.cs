// The scenes the host registers with the engine stand-in, built in code as the Unity scenes would hold them: the
// objects, children, components and field values that the game's code reaches. Art is a blank placeholder.
using System;
using UnityEngine;
using UnityEngine.Internal;

public static partial class Scenes
{
    public const string Main = "MainScene";
    const int UiLayer = 5;

    public static void RegisterAll()
    {
        Engine.RegisterScene(Main, BuildMain);
        // The project's script execution order: the battle view runs after the towers and sites that set it up.
        Engine.executionOrder[typeof(BattleViewManager)] = 100;
        RegisterMainPrefabs();
        RegisterBattlePrefabs();
        RegisterFlowPrefabs();
    }

    // ---- building blocks ----

    static GameObject Node(string name, Transform parent, float x = 0, float y = 0, float z = 0)
    {
        var go = new GameObject(name);
        if (parent != null)
        {
            go.transform.parent = parent;
            go.layer = parent.gameObject.layer;
        }
        go.transform.localPosition = new Vector3(x, y, z);
        return go;
    }

    static T Node<T>(string name, Transform parent, float x = 0, float y = 0, float z = 0) where T : Component, new()
    {
        return Node(name, parent, x, y, z).AddComponent<T>();
    }

    static TextMesh Text(string name, Transform parent, float x, float y, string text = "")
    {
        var mesh = Node<TextMesh>(name, parent, x, y);
        mesh.gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null) { name = "Font Material" };
        mesh.text = text;
        mesh.characterSize = 0.1f;
        mesh.fontSize = 30;
        mesh.anchor = TextAnchor.MiddleCenter;
        return mesh;
    }

    /// <summary>A flat quad with a material, and a box collider when it is to be tapped.</summary>
    static GameObject Quad(string name, Transform parent, float x, float y, float width = 1, float height = 0.8f, bool collider = true)
    {
        var go = Node(name, parent, x, y);
        go.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null) { name = name + " Material" };
        if (collider) go.AddComponent<BoxCollider>().size = new Vector3(width, height, 0.1f);
        go.transform.localScale = Vector3.one;
        return go;
    }

    static ButtonIn3D Button(string name, Transform parent, float x, float y, float width = 1, float height = 0.8f)
    {
        var go = Quad(name, parent, x, y, width, height);
        go.layer = UiLayer;
        return go.AddComponent<ButtonIn3D>();
    }

    static EnergyBar Bar(string name, Transform parent, float x, float y)
    {
        var go = Quad(name, parent, x, y, 2, 0.2f, false);
        go.AddComponent<Flash>().enabled = false;
        return go.AddComponent<EnergyBar>();
    }

    static Material Mat(string name) { return new Material((Shader)null) { name = name }; }
}
