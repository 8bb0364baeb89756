using UnityEngine;

/// <summary>
/// Scene loading with the device's activity indicator turned on first; it spins until the next
/// scene stops it.
/// </summary>
public static class LoadWithIndicator
{
    public static void Load(string scene)
    {
        Handheld.SetActivityIndicatorStyle(AndroidActivityIndicatorStyle.Large);
        Handheld.StartActivityIndicator();
        Application.LoadLevel(scene);
    }
}
