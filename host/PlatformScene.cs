// The main scene's platform objects: cheat detection with its cheater overlay, the web domain lock and the more games
// button (a GUITexture in the top left corner, clear of the 3D buttons).
using UnityEngine;

public static partial class Scenes
{
    static void BuildPlatform()
    {
        var cheaterOverlay = Text("CheaterOverlay", null, 0, 0, "Cheating detected!\nYour progress has been erased.");
        cheaterOverlay.transform.position = new Vector3(0, 0, -6);
        cheaterOverlay.gameObject.layer = UiLayer;
        cheaterOverlay.gameObject.SetActive(false);
        Node<CheatDetection>("CheatDetection", null).cheaterOverlay = cheaterOverlay.gameObject;

        Node<WebLocationChecker>("WebLocationChecker", null).domainMustContain = new[] { "kongregate.com" };

        var moreGames = Node<GUITexture>("MoreGamesButton", null, 0.04f, 0.95f);
        moreGames.transform.localScale = Vector3.zero;
        moreGames.pixelInset = new Rect(-32, -16, 64, 32);
        moreGames.gameObject.AddComponent<Button2D>();
        moreGames.gameObject.AddComponent<MoreGamesButton>();
    }
}
