/*
 * Central audio controller kept as one static instance: the first to wake claims it, and later
 * copies destroy their GameObject. Music plays by index on one source. Effects play as one-shots
 * on a shared source or on temporary clones of it that keep its settings. Sliders drive mixer
 * volumes in decibels, and a coroutine times light cues against the audio DSP clock.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public class AudioManager : MonoBehaviour
{
    [Header("Audio Sources")]
    [SerializeField] private AudioSource _musicSource;
    [SerializeField] private AudioSource _sfxSource;
    [SerializeField] private AudioSource _weatherSource;

    [Header("Deafult Audio Clips")]
    [SerializeField] private AudioClip[] _musicTracks;
    [SerializeField] private AudioClip[] _sfxTracks;

    [Header("Weather Audio Clips")]
    [SerializeField] private AudioClip[] _winterMusic;
    
    [Header("Audio Mixer")]
    [SerializeField] private AudioMixer _audioMixer;


    [Header("UI Sliders")]
    [SerializeField] private Slider musicSlider;
    [SerializeField] private Slider sfxSlider;

    [Header("Animation Syncs")]
    [SerializeField] private List<GameObject> _excaliburLights = new List<GameObject>();
    public static AudioManager instance;
    /// <summary>
    /// -1 means no track is playing; PlayMusic compares against this index to skip restarts.
    /// </summary>
    private int _musicIndex = -1;
    private const float MinSliderVolume = 0.0001f;
    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void Start()
    {
        musicSlider.onValueChanged.AddListener(SetMusicVolume);
        sfxSlider.onValueChanged.AddListener(SetSFXVolume);
    }

    public void PlayMusic(int i)
    {
        // Asking for the playing track again does not restart it.
        if (_musicIndex == i) return;

        _musicSource.clip = _musicTracks[i];
        _musicIndex = i;
        _musicSource.Play();
    }

    public void PlaySFX(AudioClip sfx)
    {
        _sfxSource.PlayOneShot(sfx);
    }

    public void PlaySFXFromBand(AudioClipPool[] bands, float normalizedValue)
    {
        if (bands == null || bands.Length == 0) return;

        // Higher values select earlier bands. With 4 bands, 1 gives index 0, 0.6 gives
        // floor(1.6)=1, and 0 gives 4, which is clamped to 3.
        int index = Mathf.Clamp(
            Mathf.FloorToInt((1f - Mathf.Clamp01(normalizedValue)) * bands.Length),
            0, bands.Length - 1
        );

        AudioClip clip = bands[index].PickRandom();
        if (clip != null)
            PlaySFX(clip);
    }
    
    public void PlayScheduledSFX(AudioClip sfx, List<double> times, Animator animator)
    {
        StartCoroutine(PlayScheduledRoutine(sfx, times, animator));
    }

    private System.Collections.IEnumerator PlayScheduledRoutine(AudioClip sfx, List<double> times, Animator animator)
    {
        int index = 0;
        _sfxSource.clip = sfx;
        // Scheduling 0.1 s ahead gives the audio system lead time, so cue offsets are measured
        // from an exact start.
        double startTime = AudioSettings.dspTime + 0.1;
        _sfxSource.PlayScheduled(startTime);

        while (AudioSettings.dspTime < startTime) yield return null;

        // At most one cue fires per frame, and each index also selects a light, so
        // _excaliburLights needs at least times.Count entries.
        while (index < times.Count)
        {
            double musicTime = AudioSettings.dspTime - startTime;
            if (musicTime >= times[index])
            {
                // The fourth cue also advances the animator.
                if (index == 3)
                {
                    _excaliburLights[3].SetActive(true);
                    animator.SetTrigger("Next");
                }
                _excaliburLights[index].SetActive(true);
                index++;
            }
            yield return null;
        }
    }

    
    
    public void PlaySFX(int sfxIndex)
    {
        _sfxSource.PlayOneShot(_sfxTracks[sfxIndex]);
    }
    
    public void LoopSFX(AudioClip clip)
    {
        // The clone inherits the SFX source's mixer routing and loops until it is destroyed after
        // 100 s.
        AudioSource source = Instantiate(_sfxSource, transform);
        source.clip = clip;
        source.loop = true;
        source.Play();
        Destroy(source.gameObject, 100f);
    }
    
    public void PlaySFXWithDuration(AudioClip sfx, float targetDuration)
    {
        AudioSource source = Instantiate(_sfxSource, transform);
        source.clip = sfx;
        // A 2 s clip with targetDuration 1 plays at pitch 2 and is destroyed after 1 s.
        source.pitch = sfx.length / targetDuration;
        source.Play();

        Destroy(source.gameObject, targetDuration);
    }


    public void SetMusicVolume(float volume)
    {
        Debug.Log("music: " + volume);
        _audioMixer.SetFloat("MusicVolume", SliderToDecibels(volume));
    }

    public void SetSFXVolume(float volume)
    {
        Debug.Log("sfx: " + volume);
        _audioMixer.SetFloat("SFXVolume", SliderToDecibels(volume));
    }

    private static float SliderToDecibels(float volume)
    {
        // A value of 1 gives 0 dB and 0.1 gives -20 dB; at or below 0.0001 the result is -80 dB,
        // matching the log there and avoiding log of zero.
        return volume <= MinSliderVolume ? -80f : Mathf.Log10(volume) * 20f;
    }

    public void StopMusic()
    {
        _musicSource.Stop();
        // Resetting the index lets PlayMusic restart the same track.
        _musicIndex = -1;
    }
}
