// Stand-in for Unity's audio: AudioClip, AudioSource, AudioSettings, AudioMixer; nothing is heard, sources keep their clip, pitch and loop, mixers keep their floats.
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        // A blank clip lasts one second.
        public float length => 1f;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }

        public void Play()
        {
        }

        public void PlayScheduled(double time)
        {
        }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
        }

        public void Stop()
        {
        }
    }

    public static class AudioSettings
    {
        // The audio clock runs with the frame loop, unaffected by timeScale.
        public static double dspTime => Time.unscaledTime;
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            _floats[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            return _floats.TryGetValue(name, out value);
        }
    }
}
