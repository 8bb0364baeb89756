using UnityEngine;

/// <summary>
/// Mutes or unmutes the music AudioSource on its object; the choice is kept in PlayerPrefs, so an
/// unset key means music on.
/// </summary>
public class MusicManager : MonoBehaviour
{
    const string musicOffKey = "MusicOff";

    static MusicManager instance;

    void Awake()
    {
        instance = this;
        ApplySetting();
    }

    public static void ToggleMusic()
    {
        PlayerPrefs.SetInt(musicOffKey, PlayerPrefs.GetInt(musicOffKey) == 1 ? 0 : 1);
        instance.ApplySetting();
    }

    void ApplySetting()
    {
        GetComponent<AudioSource>().mute = PlayerPrefs.GetInt(musicOffKey) == 1;
    }
}
