// Stand-in for UnityEngine.AudioSource, AudioClip, AudioListener and UnityEngine.Audio.AudioMixer/AudioMixerGroup
// (Unity can't be had here): nothing is heard; a source keeps its settings and is playing for its clip's length
// from Play (a looping one until Stop), measured on the game clock; a mixer keeps the values set on it.
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    /// <summary>A placeholder clip: its name and a length in seconds (1 unless the prefab or asset gives one).</summary>
    public class AudioClip : Object
    {
        [SerializeField] float m_Length = 1f;

        internal AudioClip() { name = ""; }

        public float length { get { return m_Length; } set { m_Length = value; } }
    }

    public class AudioListener : Behaviour { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public AudioMixerGroup outputAudioMixerGroup;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool mute;
        public bool playOnAwake = true;
        public bool bypassEffects;
        public bool bypassListenerEffects;
        public bool bypassReverbZones;
        public int priority = 128;
        public float spatialBlend;
        public float minDistance = 1f;
        public float maxDistance = 500f;

        [NonSerialized] bool playing;
        [NonSerialized] float playedAt;
        [NonSerialized] bool awakePlayDone;

        /// <summary>Playing from Play for the clip's length at this pitch, or until Stop when looping; never while
        /// the source is disabled or its object inactive.</summary>
        public bool isPlaying
        {
            get
            {
                if (!playing || clip == null || !isActiveAndEnabled) return false;
                if (loop || pitch == 0f) return true;
                // A hair under the length, so that the clock's rounding doesn't add a frame.
                return Time.time - playedAt < clip.length / Mathf.Abs(pitch) - 1e-4f;
            }
        }

        public void Play()
        {
            awakePlayDone = true;
            playing = true;
            playedAt = Time.time;
        }

        public void Stop()
        {
            awakePlayDone = true;
            playing = false;
        }

        /// <summary>playOnAwake: a source that has a clip plays once when it first runs, unless the scripts have
        /// played or stopped it already.</summary>
        internal override void InternalUpdate()
        {
            if (awakePlayDone) return;
            awakePlayDone = true;
            if (playOnAwake && clip != null) Play();
        }
    }
}

namespace UnityEngine.Audio
{
    /// <summary>A placeholder mixer: its exposed parameters keep the values set on them.</summary>
    public class AudioMixer : Object
    {
        [NonSerialized] Dictionary<string, float> values;

        internal AudioMixer() { name = ""; }

        public bool SetFloat(string name, float value)
        {
            if (values == null) values = new Dictionary<string, float>();
            values[name] = value;
            return true;
        }

        /// <summary>False for a parameter never set (value 0), as for a name the mixer doesn't expose.</summary>
        public bool GetFloat(string name, out float value)
        {
            value = 0f;
            return values != null && values.TryGetValue(name, out value);
        }
    }

    /// <summary>A placeholder mixer group; groups whose asset names no mixer share one mixer, as the groups of a
    /// mixer asset do.</summary>
    public class AudioMixerGroup : Object
    {
        static AudioMixer sharedMixer;
        [SerializeField] AudioMixer m_AudioMixer;

        internal AudioMixerGroup() { name = ""; }

        public AudioMixer audioMixer
        {
            get
            {
                if (m_AudioMixer != null) return m_AudioMixer;
                if (!Object.IsAlive(sharedMixer)) sharedMixer = new AudioMixer { name = "Mixer" };
                return sharedMixer;
            }
            set { m_AudioMixer = value; }
        }
    }
}
