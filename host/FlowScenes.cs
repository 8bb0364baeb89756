// The prefabs that the scene-flow parts load by Resources path: the exit confirmation overlay (ExitConfirmationManager)
// and the intro dialog (DialogSceneManager's default dialog). The scenes that hold those parts are not the main scene,
// so the host registers only these prefabs.
using UnityEngine;
using UnityEngine.Internal;

public static partial class Scenes
{
    static void RegisterFlowPrefabs()
    {
        Engine.RegisterPrefab("ExitConfirmationOverlay", () =>
        {
            var overlay = Node<ExitConfirmationOverlay>("ExitConfirmationOverlay", null);
            ScreenButton("ContinueButton", overlay.transform, 0.5f, 0.55f);
            ScreenButton("ExitButton", overlay.transform, 0.5f, 0.4f);
            return overlay.gameObject;
        });
        Engine.RegisterPrefab("IntroDialog", () =>
        {
            var bubble = Node<TalkBubble>("TalkBubble", null);
            Text("BubbleText", bubble.transform, 0, 0.5f);
            var dialog = Node<DialogController>("IntroDialog", null);
            dialog.talkBubble = bubble;
            dialog.characters = new[]
            {
                new DialogController.Character { characterPrefab = Quad("Character1", null, 0, 0, 1, 2), position = new Vector3(-2, 0, 0) },
                new DialogController.Character { characterPrefab = Quad("Character2", null, 0, 0, 1, 2), position = new Vector3(2, 0, 0) },
            };
            dialog.dialogArray = new[]
            {
                new DialogController.Dialog { characterIndex = 0, text = "Welcome to town!" },
                new DialogController.Dialog { characterIndex = 1, text = "Let's open a business!" },
            };
            dialog.nextSceneToLoad = Main;
            return dialog.gameObject;
        });
    }

    /// <summary>A GUITexture button at a viewport point, 200 by 60 pixels.</summary>
    static Button2D ScreenButton(string name, Transform parent, float x, float y)
    {
        var texture = Node<GUITexture>(name, parent, x, y);
        texture.transform.localScale = Vector3.zero;
        texture.texture = new Texture2D(1, 1) { name = name };
        texture.pixelInset = new Rect(-100, -30, 200, 60);
        return texture.gameObject.AddComponent<Button2D>();
    }
}
