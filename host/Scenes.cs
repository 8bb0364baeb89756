// The scenes the host registers with the engine stand-in, built in code as the Unity scenes would hold them.
using UnityEngine;
using UnityEngine.Internal;

public static partial class Scenes
{
    public const string Main = "MainScene";

    public static void RegisterAll()
    {
        Engine.RegisterScene(Main, BuildMain);
    }

    static void BuildMain()
    {
        var camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.AddComponent<Camera>();
        camera.transform.position = new Vector3(0, 0, -10);
    }
}
