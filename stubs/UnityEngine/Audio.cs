// Stand-in for the Unity engine's audio (AudioSource, AudioClip): nothing is heard; a source plays its clip on the
// engine's unscaled clock, so isPlaying follows Play/Stop, loop and the clip's length.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = frequency > 0 ? (float)lengthSamples / frequency : 0 };
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1;
        public bool loop;
        bool playing;
        float since;

        public bool isPlaying { get { return playing && clip != null && (loop ? clip.length > 0 : Time.unscaledTime - since < clip.length); } }

        public void Play()
        {
            playing = true;
            since = Time.unscaledTime;
        }

        public void Stop()
        {
            playing = false;
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }
}
