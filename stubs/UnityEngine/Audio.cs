// Stand-in for the Unity engine's audio (AudioClip, AudioSource, UnityEngine.Audio.AudioMixer and its groups
// and snapshots, AudioListener, AudioSettings). There is no audio device: a source keeps its play state on the frame clock (Time.unscaledTime),
// and a mixer keeps its exposed parameters.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Audio;

namespace UnityEngine
{
    /// <summary>A clip of silence; missing art loads as one second long.</summary>
    public class AudioClip : Object
    {
        public float length { get; private set; } = 1f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = (float)lengthSamples / frequency };
        }
    }

    public class AudioSource : Behaviour
    {
        float m_startTime;
        bool m_playing;
        bool m_paused;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        /// <summary>The volume of the last PlayOneShot, for the host's and tests' eyes.</summary>
        public float lastOneShotVolume { get; private set; }

        public bool isPlaying
        {
            get
            {
                if (!m_playing || m_paused || clip == null) { return false; }
                if (Time.unscaledTime < m_startTime) { return true; }
                return loop || Time.unscaledTime < m_startTime + clip.length;
            }
        }

        public void Play() { PlayDelayed(0f); }

        public void PlayDelayed(float delay)
        {
            m_startTime = Time.unscaledTime + delay;
            m_playing = true;
            m_paused = false;
        }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            lastOneShotVolume = volumeScale;
        }

        public void Stop() { m_playing = false; m_paused = false; }

        public void Pause() { m_paused = true; }

        public void UnPause() { m_paused = false; }
    }

    public enum AudioSpeakerMode { Raw, Mono, Stereo, Quad, Surround, Mode5point1, Mode7point1, Prologic }

    public static class AudioSettings
    {
        public static AudioSpeakerMode speakerMode { get { return AudioSpeakerMode.Stereo; } }
        public static int outputSampleRate { get { return 44100; } }
    }

    /// <summary>The scene's ears. Without a device the mix it hears is silence.</summary>
    public class AudioListener : Behaviour
    {
        public static void GetOutputData(float[] samples, int channel) { System.Array.Clear(samples, 0, samples.Length); }
    }
}

namespace UnityEngine.Audio
{
    /// <summary>A mixer asset (.asset: groups, snapshots and exposed parameters by name).</summary>
    public class AudioMixer : Object
    {
        List<string> groups = new List<string>();
        List<string> snapshots = new List<string>();
        List<string> exposedParameters = new List<string>();
        readonly Dictionary<string, float> m_values = new Dictionary<string, float>();
        List<AudioMixerGroup> m_groups;

        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            if (m_groups == null) { m_groups = groups.Select(g => new AudioMixerGroup { name = g }).ToList(); }
            return m_groups.Where(g => g.name.Contains(subPath ?? string.Empty)).ToArray();
        }

        public AudioMixerSnapshot FindSnapshot(string name)
        {
            return snapshots.Contains(name) ? new AudioMixerSnapshot { name = name } : null;
        }

        public bool SetFloat(string name, float value)
        {
            if (!exposedParameters.Contains(name)) { return false; }
            m_values[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            value = 0f;
            if (!exposedParameters.Contains(name)) { return false; }
            m_values.TryGetValue(name, out value);
            return true;
        }
    }

    public class AudioMixerGroup : Object { }

    public class AudioMixerSnapshot : Object
    {
        public void TransitionTo(float timeToReach) { }
    }
}
