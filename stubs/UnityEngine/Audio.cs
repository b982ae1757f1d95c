// Stand-in for Unity's AudioListener, AudioSource and AudioClip (UnityEngine): the play state only, no sound is made,
// so the game's scripts run outside Unity.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        // Seconds; the host gives it.
        public float length;
    }

    public class AudioListener : Behaviour
    {
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;

        [System.NonSerialized]
        bool playing;
        [System.NonSerialized]
        float clipEnd;
        [System.NonSerialized]
        float shotsEnd = float.NegativeInfinity;

        // True from Play until Stop or until the clip's length has passed (one-shots count too).
        public bool isPlaying
        {
            get { return isActiveAndEnabled && ((playing && Time.time < clipEnd) || Time.time < shotsEnd); }
        }

        public void Play()
        {
            playing = clip != null;
            clipEnd = clip != null ? Time.time + clip.length : 0f;
        }

        public void PlayOneShot(AudioClip clip)
        {
            if (clip != null)
            {
                shotsEnd = Mathf.Max(shotsEnd, Time.time + clip.length);
            }
        }

        public void Stop()
        {
            playing = false;
            shotsEnd = float.NegativeInfinity;
        }
    }
}
