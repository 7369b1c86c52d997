// Stand-in for the Unity engine's audio: sources hold their clip, volume and play state (a clip ends after its length), mixers hold their values; nothing is heard.
using System;
using System.Collections.Generic;
using EngineStub;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        /// <summary>Seconds; a blank clip has 0. Settable here so that the host or a test can give a blank clip a duration.</summary>
        public float length { get; set; }
    }

    public class AudioSource : Behaviour
    {
        private static readonly List<AudioSource> s_playing = new List<AudioSource>();

        [SerializeField] private AudioClip m_audioClip;
        [SerializeField] private Audio.AudioMixerGroup m_OutputAudioMixerGroup;
        [SerializeField] private float m_Volume = 1;
        [SerializeField] private float m_Pitch = 1;
        [SerializeField] private bool m_Loop;
        [SerializeField] private int m_Priority = 128;
        [NonSerialized] private bool m_isPlaying;
        [NonSerialized] private float m_playedFor;

        static AudioSource()
        {
            World.Resetting += () => s_playing.Clear();
            World.Ticking += Advance;
        }

        public AudioClip clip { get { return m_audioClip; } set { m_audioClip = value; } }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get { return m_OutputAudioMixerGroup; } set { m_OutputAudioMixerGroup = value; } }
        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
        public float pitch { get { return m_Pitch; } set { m_Pitch = Mathf.Clamp(value, -3, 3); } }
        public bool loop { get { return m_Loop; } set { m_Loop = value; } }
        public int priority { get { return m_Priority; } set { m_Priority = Mathf.Clamp(value, 0, 256); } }
        public bool isPlaying => m_isPlaying;

        /// <summary>Starts the clip from the beginning; it stops by itself after its length unless it loops.</summary>
        public void Play()
        {
            if (!Live())
            {
                Debug.LogWarning("Can not play a disabled audio source");
                return;
            }
            if (m_audioClip == null) return;
            m_isPlaying = true;
            m_playedFor = 0;
            if (!s_playing.Contains(this)) s_playing.Add(this);
        }

        public void Stop()
        {
            m_isPlaying = false;
            s_playing.Remove(this);
        }

        private bool Live() => !m_destroyed && m_enabled && m_gameObject != null && m_gameObject.activeInHierarchy;

        private void OnDisable() => Stop();

        /// <summary>Plays on in unscaled time, as audio ignores the time scale; a non-looping clip ends after its length over the pitch.</summary>
        private static void Advance()
        {
            var dt = Time.unscaledDeltaTime;
            foreach (var s in s_playing.ToArray())
            {
                if (s.m_destroyed || !s.m_isPlaying)
                {
                    s_playing.Remove(s);
                    continue;
                }
                s.m_playedFor += dt * Math.Abs(s.m_Pitch);
                if (!s.m_Loop && (s.m_audioClip == null || s.m_playedFor >= s.m_audioClip.length))
                    s.Stop();
            }
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
    }

    /// <summary>A mixer whose exposed parameters hold the values set on them.</summary>
    public class AudioMixer : Object
    {
        [NonSerialized] private readonly Dictionary<string, float> m_values = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            m_values[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => m_values.TryGetValue(name, out value);
    }
}
