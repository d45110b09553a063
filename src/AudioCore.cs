/*
 * Central sound playback built on a pool of child AudioSources, with global volume controls.
 * Instance finds or creates a single AudioCore. The Play overloads without a source argument take
 * an idle source from the queue or create one, configure it and add it to the playing list, and
 * Update returns finished sources to the queue. Pause and UnPause act on every pooled playing
 * source, and isPaused keeps paused sources from being recycled. The static volume setters map a
 * 0..1 value through a curve onto a decibel range on the master mixer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class AudioCore : MonoBehaviour
{
    #region CONSTANTS
    /// <summary>
    /// Mixer attenuation range in decibels: 0 dB is full volume and -80 dB is effectively silent.
    /// </summary>
    private const float maxVolumeValue = 0.0f;
    private const float minVolumeValue = -80.0f;
    #endregion

    #region STATICS
    private static AudioCore instance;
    public static AudioCore Instance
    {
        get
        {
            if (null == instance)
            {
                instance = GameObject.FindObjectOfType<AudioCore>();
                if (null == instance)
                {
                    // Created only when no AudioCore exists in the scene; DontDestroyOnLoad keeps
                    // this created instance across scene loads.
                    instance = new GameObject("AudioCore").AddComponent<AudioCore>();
                    DontDestroyOnLoad(instance);
                }
            }
            return instance;
        }
    }

    private static float soundVolume_ = 1.0f;
    public static float soundVolume
    {
        get
        {
            return soundVolume_;
        }

        set
        {
            // The mixer is written only when the value actually changes.
            if (soundVolume_ != value)
            {
                soundVolume_ = value;
                // The 0..1 value goes through volumeValueCurve and is then lerped from -80 to 0
                // dB; a curve output of 0.5 gives -40 dB.
                Singleton<Core>.Instance.masterMixer.SetFloat("soundVol", Mathf.Lerp(AudioCore.minVolumeValue, AudioCore.maxVolumeValue, Singleton<Core>.Instance.volumeValueCurve.Evaluate(soundVolume_)));
            }
        }
    }

    private static float musicVolume_ = 1.0f;
    public static float musicVolume
    {
        get
        {
            return musicVolume_;
        }

        set
        {
            if (musicVolume_ != value)
            {
                musicVolume_ = value;
                Singleton<Core>.Instance.masterMixer.SetFloat("musicVol", Mathf.Lerp(AudioCore.minVolumeValue, AudioCore.maxVolumeValue, Singleton<Core>.Instance.volumeValueCurve.Evaluate(musicVolume_)));
            }
        }
    }
    #endregion

    /// <summary>
    /// With index -1 the first AudioSource on the object plays; an out-of-range index plays
    /// nothing.
    /// </summary>
    public static void Play(GameObject gameObject, int index = -1)
    {
        AudioSource src = null;
        if (index == -1)
        {
            src = gameObject.GetComponent<AudioSource>();
        }
        else
        {
            var arr = gameObject.GetComponents<AudioSource>();
            if (index > -1 && index < arr.Length)
            {
                src = arr[index];
            }
        }
        if (null != src)
        {
            src.Play();
        }
    }
    public static void Play(AudioSource src, SoundEffect sound)
    {
        Play(src, sound.clip, sound.group, sound.volume, sound.pitch);
    }
    /// <summary>
    /// Plays on a caller-owned source that is not added to the pool, so IsPlaying, Stop, Pause and
    /// UnPause do not see it. This source always gets the default spatial blend.
    /// </summary>
    public static void Play(AudioSource src, AudioClip clip, AudioMixerGroup group, float volume = 1.0f, float pitch = 1.0f)
    {
        if (src == null || null == clip)
        {
            return;
        }

        src.UnPause();
        src.clip = clip;
        src.volume = volume;
        src.pitch = pitch;
        // A null group falls back to the default mixer group.
        src.outputAudioMixerGroup = null != group ? group : Instance.defaultAudioMixerGroup;
        src.Play();
        src.spatialBlend = Instance.defaultSpatialBlend;
        src.rolloffMode = AudioRolloffMode.Linear;
        src.maxDistance = 50;
        src.spread = Instance.defaultSpread;
    }
    public static AudioSource Play(SoundEffect sound)
    {
        if (sound == null)
        {
            return null;
        }

        return Play(sound.clip, sound.group, sound.volume, sound.pitch);
    }
    public static AudioSource Play(SoundEffect sound, Vector3 position)
    {
        if (sound == null)
        {
            return null;
        }

        return Play(sound.clip, sound.group, position, sound.volume, sound.pitch);
    }
    public static AudioSource Play(AudioClip clip, AudioMixerGroup group, float volume = 1.0f, float pitch = 1.0f)
    {
        // Vector3.zero as the position makes the sound non-spatial (see the spatialBlend rule
        // below).
        return Play(clip, group, Vector3.zero, volume, pitch);
    }
    public static AudioSource Play(AudioClip clip, AudioMixerGroup group, Vector3 position, float volume = 1.0f, float pitch = 1.0f)
    {
        if (null == clip)
        {
            return null;
        }
        AudioSource src = null;
        // An idle pooled source is reused first; a new child source is created only when the queue
        // is empty.
        if (Instance.sources.Count > 0)
        {
            src = Instance.sources.Dequeue();
        }
        if (null == src)
        {
            src = Instance.CreateSource();
        }
        // Tracked so Update can return it to the queue once it finishes.
        Instance.playingSources.Add(src);
        src.UnPause();
        src.clip = clip;
        src.volume = volume;
        src.pitch = pitch;
        src.outputAudioMixerGroup = null != group ? group : Instance.defaultAudioMixerGroup;
        src.Play();
        src.transform.position = position;
        // A position of exactly zero is treated as "no position", so a sound meant for the world
        // origin plays in 2D.
        src.spatialBlend = position == Vector3.zero ? 0.0f : Instance.defaultSpatialBlend;
        src.rolloffMode = AudioRolloffMode.Linear;
        src.maxDistance = 50;
        src.spread = Instance.defaultSpread;
        return src;
    }
    public static AudioSource Play(AudioClip clip, float volume = 1.0f, float pitch = 1.0f)
    {
        return Play(clip, null, volume, pitch);
    }
    /// <summary>
    /// Only pooled sources are checked.
    /// </summary>
    public static bool IsPlaying(AudioClip clip)
    {
        foreach (AudioSource src in Instance.playingSources)
        {
            if (src.clip == clip)
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// A null clip stops every pooled source; Update then recycles the stopped sources unless audio
    /// is paused.
    /// </summary>
    public static void Stop(AudioClip clip = null)
    {
        foreach (AudioSource src in Instance.playingSources)
        {
            if (clip == null || src.clip == clip)
            {
                src.Stop();
            }
        }
    }

    #region FIELDS
    /// <summary>
    /// Holds all sources currently playing.
    /// </summary>
    List<AudioSource> playingSources = new List<AudioSource>();
    /// <summary>
    /// Holds all sources currently *not* playing.
    /// </summary>
    Queue<AudioSource> sources = new Queue<AudioSource>();
    public AudioMixerGroup defaultAudioMixerGroup;
    public float defaultSpatialBlend = 1.0f;
    public float defaultSpread = 0;
    public static bool isPaused;
    #endregion

    public static void Pause()
    {
        isPaused = true;
        foreach (var src in AudioCore.Instance.playingSources)
        {
            src.Pause();
        }
    }

    public static void UnPause()
    {
        isPaused = false;
        foreach (var src in AudioCore.Instance.playingSources)
        {
            src.UnPause();
        }
    }

    /// <summary>
    /// Sources are children of the AudioCore object, so they live as long as it does.
    /// </summary>
    AudioSource CreateSource()
    {
        var gameObject = new GameObject("Source");
        gameObject.transform.SetParent(this.transform, false);
        return gameObject.AddComponent<AudioSource>();
    }

    /// <summary>
    /// Finished sources go back into the idle queue; while audio is paused, sources stay in the
    /// playing list.
    /// </summary>
    void Update()
    {
        // After RemoveAt, i is decremented so the element that shifted into slot i is not skipped.
        for (int i = 0; i < playingSources.Count; i++)
        {
            AudioSource src = playingSources[i];
            if (!src.isPlaying && !isPaused)
            {
                sources.Enqueue(src);
                playingSources.RemoveAt(i);
                i--;
            }
        }
    }
}
