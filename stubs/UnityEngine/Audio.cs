// Stand-in for Unity's audio: AudioClip, AudioSource, AudioSettings, AudioMixer; nothing is heard, sources keep their clip, volume and isPlaying for the clip's length, mixers keep their floats.
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        // Settable by the host: a blank clip lasts one second.
        public float length { get; set; } = 1f;
    }

    public class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip _clip;
        [SerializeField] private float _volume = 1f;
        [SerializeField] private float _pitch = 1f;
        [SerializeField] private bool _loop;

        [System.NonSerialized] private bool _playing;
        [System.NonSerialized] private double _endTime;
        [System.NonSerialized] private double _oneShotEndTime;

        public AudioClip clip { get => _clip; set => _clip = value; }
        public float volume { get => _volume; set => _volume = Mathf.Clamp01(value); }
        public float pitch { get => _pitch; set => _pitch = value; }
        public bool loop { get => _loop; set => _loop = value; }

        public bool isPlaying
        {
            get
            {
                double now = AudioSettings.dspTime;
                return isActiveAndEnabled && ((_playing && (_loop || now < _endTime)) || now < _oneShotEndTime);
            }
        }

        public void Play()
        {
            PlayScheduled(AudioSettings.dspTime);
        }

        public void PlayScheduled(double time)
        {
            if (_clip == null)
            {
                return;
            }
            _playing = true;
            _endTime = time + Duration(_clip);
        }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip == null)
            {
                return;
            }
            _oneShotEndTime = System.Math.Max(_oneShotEndTime, AudioSettings.dspTime + Duration(clip));
        }

        public void Stop()
        {
            _playing = false;
            _oneShotEndTime = 0;
        }

        private void OnDisable()
        {
            Stop();
        }

        private double Duration(AudioClip clip)
        {
            return _pitch == 0f ? double.PositiveInfinity : clip.length / System.Math.Abs(_pitch);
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
