// Stands in for UnityEngine's audio (AudioSource, AudioClip, AudioListener, AudioSettings) and UnityEngine.Audio (AudioMixer keeps
// SetFloat values, AudioMixerGroup, AudioMixerSnapshot) as plain holders: no sound is played; isPlaying follows the clip's length.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Audio;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }
    public enum AudioVelocityUpdateMode { Auto, Fixed, Dynamic }
    public enum FFTWindow { Rectangular, Triangle, Hamming, Hanning, Blackman, BlackmanHarris }
    public enum AudioDataLoadState { Unloaded, Loading, Loaded, Failed }
    public enum AudioSpeakerMode { Mono = 1, Stereo = 2, Quad = 3, Surround = 4, Mode5point1 = 5, Mode7point1 = 6, Prologic = 7 }

    public sealed class AudioClip : Object
    {
        public float length { get; set; } = 1f;
        public int samples => (int)(length * frequency);
        public int channels { get; set; } = 2;
        public int frequency { get; set; } = 44100;
        public bool preloadAudioData => true;
        public AudioDataLoadState loadState => AudioDataLoadState.Loaded;
        public bool LoadAudioData() => true;
        public bool UnloadAudioData() => true;
        /// <summary>
        /// GetData and SetData return true without touching the array or the clip in this stub;
        /// Unity copies samples out of or into the clip.
        /// </summary>
        public bool GetData(float[] data, int offsetSamples) => true;
        public bool SetData(float[] data, int offsetSamples) => true;
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) => new AudioClip { name = name, channels = channels, frequency = frequency, length = (float)lengthSamples / Math.Max(1, frequency) };
    }

    public sealed class AudioSource : Behaviour
    {
        [NonSerialized] float m_PlayStart = -1f; [NonSerialized] bool m_Paused; [NonSerialized] float m_PausedAt;
        public AudioClip clip { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public float panStereo { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public float dopplerLevel { get; set; } = 1f;
        public float spread { get; set; }
        public int priority { get; set; } = 128;
        public float reverbZoneMix { get; set; } = 1f;
        public bool bypassEffects { get; set; }
        public bool bypassListenerEffects { get; set; }
        public bool bypassReverbZones { get; set; }
        public bool ignoreListenerPause { get; set; }
        public bool ignoreListenerVolume { get; set; }
        public AudioRolloffMode rolloffMode { get; set; }
        public AudioVelocityUpdateMode velocityUpdateMode { get; set; }
        public bool spatialize { get; set; }
        public float time
        {
            get => !isPlaying ? 0f : clip == null ? 0f : loop ? Mathf.Repeat(Elapsed, clip.length) : Math.Min(Elapsed, clip.length);
            set { m_PlayStart = Time.unscaledTime - value / Math.Max(1e-4f, Math.Abs(pitch)); }
        }
        public int timeSamples { get => clip == null ? 0 : (int)(time * clip.frequency); set { if (clip != null) time = (float)value / clip.frequency; } }
        float Elapsed => (m_Paused ? m_PausedAt : Time.unscaledTime - m_PlayStart) * Math.Abs(pitch);
        public bool isPlaying => m_PlayStart >= 0 && !m_Paused && clip != null && (loop || Elapsed < clip.length) && isActiveAndEnabled;
        public bool isVirtual => false;
        internal override void StandInAwake() { if (playOnAwake && clip != null && enabled) Play(); }
        public void Play() { m_PlayStart = Time.unscaledTime; m_Paused = false; }
        public void Play(ulong delay) => Play();
        public void PlayDelayed(float delay) { m_PlayStart = Time.unscaledTime + delay; m_Paused = false; }
        /// <summary>
        /// Playback starts at once here and the scheduled time is ignored; Unity starts the source
        /// at that dspTime.
        /// </summary>
        public void PlayScheduled(double time) => Play();
        public void SetScheduledStartTime(double time) { }
        public void SetScheduledEndTime(double time) { }
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
        public void Stop() { m_PlayStart = -1f; m_Paused = false; }
        public void Pause() { if (m_PlayStart >= 0 && !m_Paused) { m_PausedAt = Time.unscaledTime - m_PlayStart; m_Paused = true; } }
        public void UnPause() { if (m_Paused) { m_PlayStart = Time.unscaledTime - m_PausedAt; m_Paused = false; } }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { }
        public void GetSpectrumData(float[] samples, int channel, FFTWindow window) { Array.Clear(samples, 0, samples.Length); }
        public void GetOutputData(float[] samples, int channel) { Array.Clear(samples, 0, samples.Length); }
        public void SetCustomCurve(AudioSourceCurveType type, AnimationCurve curve) { }
        public AnimationCurve GetCustomCurve(AudioSourceCurveType type) => new AnimationCurve();
    }
    public enum AudioSourceCurveType { CustomRolloff, SpatialBlend, ReverbZoneMix, Spread }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
        public static void GetSpectrumData(float[] samples, int channel, FFTWindow window) { Array.Clear(samples, 0, samples.Length); }
        public static void GetOutputData(float[] samples, int channel) { Array.Clear(samples, 0, samples.Length); }
    }
    public sealed class AudioReverbZone : Behaviour { public float minDistance { get; set; } = 10; public float maxDistance { get; set; } = 15; }
    public sealed class AudioLowPassFilter : Behaviour { public float cutoffFrequency { get; set; } = 5000; public float lowpassResonanceQ { get; set; } = 1; }
    public sealed class AudioHighPassFilter : Behaviour { public float cutoffFrequency { get; set; } = 5000; }
    public struct AudioConfiguration { public AudioSpeakerMode speakerMode; public int dspBufferSize; public int sampleRate; public int numRealVoices; public int numVirtualVoices; }
    public static class AudioSettings
    {
        /// <summary>
        /// Follows Time.unscaledTime in this stub; Unity counts it from the samples the audio
        /// system has processed.
        /// </summary>
        public static double dspTime => Time.unscaledTime;
        public static int outputSampleRate => 48000;
        public static AudioSpeakerMode speakerMode { get; set; } = AudioSpeakerMode.Stereo;
        public static AudioSpeakerMode driverCapabilities => AudioSpeakerMode.Stereo;
        public static AudioConfiguration GetConfiguration() => new AudioConfiguration { speakerMode = speakerMode, sampleRate = 48000, dspBufferSize = 1024, numRealVoices = 32, numVirtualVoices = 512 };
        /// <summary>
        /// Only the speaker mode is kept and true is returned; Unity restarts the audio system with
        /// the whole configuration.
        /// </summary>
        public static bool Reset(AudioConfiguration config) { speakerMode = config.speakerMode; return true; }
        public delegate void AudioConfigurationChangeHandler(bool deviceWasChanged);
        public static event AudioConfigurationChangeHandler OnAudioConfigurationChanged;
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        public AudioMixerUpdateMode updateMode { get; set; }
        /// <summary>
        /// Any name is accepted and stored, so true is always returned; Unity returns false for a
        /// name the mixer does not expose.
        /// </summary>
        public bool SetFloat(string name, float value) { values[name] = value; return true; }
        public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);
        public bool ClearFloat(string name) => values.Remove(name);
        /// <summary>
        /// Builds one new group named after subPath instead of searching; Unity returns the mixer's
        /// existing groups whose path matches.
        /// </summary>
        public AudioMixerGroup[] FindMatchingGroups(string subPath) => new[] { new AudioMixerGroup { name = subPath, audioMixer = this } };
        public AudioMixerSnapshot FindSnapshot(string name) => new AudioMixerSnapshot { name = name, audioMixer = this };
        public void TransitionToSnapshots(AudioMixerSnapshot[] snapshots, float[] weights, float timeToReach) { }
    }
    public enum AudioMixerUpdateMode { Normal, UnscaledTime }
    public class AudioMixerGroup : Object { public AudioMixer audioMixer { get; set; } }
    public class AudioMixerSnapshot : Object { public AudioMixer audioMixer { get; set; } public void TransitionTo(float timeToReach) { } }
}
