// Stand-in for Unity's audio (UnityEngine, UnityEngine.Audio): sources that keep their clip, loop,
// volume and play state and remember the last clip they played, clips as named placeholders, and
// mixers that keep the floats set on them. Left out: sound output, clip lengths (a played clip
// stays playing until stopped), 3D audio, mixer groups and snapshots.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float volume = 1;

        public bool isPlaying { get; private set; }
        public AudioClip LastPlayed { get; private set; }

        public void Play() { isPlaying = true; LastPlayed = clip; }
        public void PlayOneShot(AudioClip oneShot) { LastPlayed = oneShot; }
        public void Stop() { isPlaying = false; }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> Floats = new Dictionary<string, float>();

        public bool SetFloat(string name, float value) { Floats[name] = value; return true; }
        public bool GetFloat(string name, out float value) { return Floats.TryGetValue(name, out value); }
    }
}
