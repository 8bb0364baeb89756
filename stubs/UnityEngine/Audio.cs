// Stand-in for UnityEngine.AudioSource (Unity is not on these machines): no sound is made, only the source's state is kept.
namespace UnityEngine
{
    /// <summary>Plays its clip in name only: Play makes isPlaying true until Stop.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float volume = 1f;
        public bool mute;
        [System.NonSerialized] bool playing;

        public bool isPlaying { get { return playing; } }

        public void Play() { playing = true; }
        public void Stop() { playing = false; }

        /// <summary>Plays a clip over this source's own; nothing to keep.</summary>
        public void PlayOneShot(AudioClip clip) { }

        /// <summary>Plays a clip at a point in the world; nothing to keep.</summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
    }
}
