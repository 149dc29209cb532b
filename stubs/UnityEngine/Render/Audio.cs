// Stand-in for UnityEngine (Unity engine core, Audio module): AudioClip, AudioSource, AudioListener.
// Nothing is heard: a source "plays" for clip length seconds of unscaled time (looping
// plays on), and every play prints one line "[Audio] <GameObject name>: <clip name>".
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        AudioClip() { }
        public float length { get; private set; }

        // For Resources (.wav files): a clip with the file's name and length.
        internal static AudioClip CreateStandIn(string name, float lengthSeconds) =>
            new AudioClip { name = name, length = lengthSeconds };
    }

    public sealed class AudioSource : Behaviour
    {
        bool _playing;
        float _start, _oneShotEnd = float.NegativeInfinity;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }

        static float Now => Time.unscaledTime;
        float Elapsed => Now - _start;
        bool MainPlaying => _playing && clip != null && (loop || Elapsed < clip.length);

        public bool isPlaying => MainPlaying || Now < _oneShotEnd;

        // Playback position in the clip, in seconds (0 when stopped).
        public float time
        {
            get
            {
                if (!MainPlaying) return 0f;
                float t = Elapsed;
                return loop && clip.length > 0f ? t % clip.length : t;
            }
        }

        public void Play()
        {
            if (clip == null) return;
            _playing = true; _start = Now;
            Log(clip);
        }

        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) return;
            _oneShotEnd = System.Math.Max(_oneShotEnd, Now + clip.length);
            Log(clip);
        }

        public void Stop() { _playing = false; _oneShotEnd = float.NegativeInfinity; }

        void Log(AudioClip c) => System.Console.WriteLine("[Audio] " + gameObject.name + ": " + c.name);
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }
}
