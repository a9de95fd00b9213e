/*
 * Plays sounds from a fixed set of reusable AudioSource objects, with clips and mixer groups
 * loaded from Resources by lowercased name. After Awake, Initialise must be called before any
 * sound is created or released, because it builds the pool. AddAudioClipGroup and LoadAudioMixer
 * fill the lookup tables that CreateSound reads. PlaySound and the auto-release overloads build on
 * CreateSound, and sources come back to the pool through ReleaseSound. Volume setters map a 0..1
 * slider value to a -80..0 dB exposed mixer parameter, and GetVolume maps it back.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

namespace Briteto
{
    public class AudioManager : Singleton<AudioManager>
    {
        /// <summary>
        /// Created only by Initialise, so using the pool before that call hits a null field.
        /// </summary>
        private Pool<AudioSource> audioSourcePool = null;
        /// <summary>
        /// Maps a group name to that group's clips by clip name; every key on both levels is
        /// lowercased.
        /// </summary>
        private Dictionary<string, Dictionary<string, AudioClip>> audioClipGroups = null;

        private AudioMixer audioMixer = null;
        private Dictionary<string, AudioMixerGroup> audioMixerGroups = null;
                
        /// <summary>
        /// Pooled sources are parented here on return, which keeps them grouped under this manager.
        /// </summary>
        private Transform audioSourceParent = null;

        protected override void Awake()
        {
            base.Awake();
            
            DontDestroy();

            // The container object is a child of this manager, so the DontDestroy call above
            // covers it too.
            GameObject audioSourceParentObj = new GameObject("AudioSources");
            audioSourceParent = audioSourceParentObj.transform;
            audioSourceParent.transform.parent = transform;

            // initialise data structures
            audioClipGroups = new Dictionary<string, Dictionary<string, AudioClip>>();
            audioMixerGroups = new Dictionary<string, AudioMixerGroup>();
        }
      
        protected override void OnEnable()
        {
        }

        protected override void OnDisable()
        {
        }

        public void Initialise(int maxAudioSources)
        {
            // GetAudioSourceCallback and PutAudioSourceCallback are registered as the pool's get
            // and put callbacks, so sources are activated when taken out and reset when put back.
            audioSourcePool = new Pool<AudioSource>(maxAudioSources, GetAudioSourceCallback, PutAudioSourceCallback);

            for (int i = 0; i < maxAudioSources; ++i)
            {
                GameObject audioSourceObj = new GameObject("AudioSource");
                AudioSource audioSource = audioSourceObj.AddComponent<AudioSource>();
                // Each new source enters the pool through Put, so it gets the same reset and
                // reparenting as a returned one.
                audioSourcePool.Put(audioSource);
            }
        }

        public void LoadAudioMixer(string name)
        {
            name = name.ToLower();
            // Loads every AudioMixerGroup asset under the lowercased mixer folder; if nothing is
            // found, the current mixer and groups stay as they were.
            AudioMixerGroup[] audioMixerGroupArray = Resources.LoadAll<AudioMixerGroup>(string.Format("Game/Audio/Mixers/{0}", name));

            if (audioMixerGroupArray == null || audioMixerGroupArray.Length == 0)
            {
                return;
            }

            // The mixer is taken from the first group found, on the rule that every group in the
            // folder belongs to it.
            audioMixer = audioMixerGroupArray[0].audioMixer;
            for (int i = 0; i < audioMixerGroupArray.Length; ++i)
            {
                AudioMixerGroup audioMixerGroup = audioMixerGroupArray[i];
                // Group names are lowercased so CreateSound can match them without regard to case;
                // a later load with the same group name replaces the earlier entry.
                audioMixerGroups[audioMixerGroup.name.ToLower()] = audioMixerGroup;
            }
        }

        public void SetMusicVolume(float volume)
        {
            if (audioMixer == null)
            {
                return;
            }
            
            // Mathf.Lerp clamps volume to 0..1, so 0 gives -80 dB (silent), 0.5 gives -40 dB and 1
            // or more gives 0 dB; this is a linear dB mapping, not a perceptual curve.
            float logVol = Mathf.Lerp(-80, 0, volume);

            audioMixer.SetFloat("MusicVolume", logVol);
        }

        public void SetSFXVolume(float volume)
        {
            if (audioMixer == null)
            {
                return;
            }

            float logVol = Mathf.Lerp(-80, 0, volume);

            audioMixer.SetFloat("SFXVolume", logVol);
        }

        public void SetVolume(string propertyName, float volume)
        {
            if (audioMixer == null)
            {
                return;
            }

            float logVol = Mathf.Lerp(-80, 0, volume);

            audioMixer.SetFloat(propertyName, logVol);
        }

        public float GetMusicVolume()
        {
            return GetVolume("MusicVolume");
        }

        public float GetSFXVolume()
        {
            return GetVolume("SFXVolume");
        }

        /// <summary>
        /// Returns 1 when no mixer is loaded or when the parameter is not found, since GetFloat
        /// then leaves volume untouched.
        /// </summary>
        public float GetVolume(string propertyName)
        {
            if (audioMixer == null)
            {
                return 1f;
            }

            float volume = 1f;

            audioMixer.GetFloat(propertyName, out volume);

            // scale volume from -80 to 0 to 0 to 1
            volume = Mathf.Clamp(1f - (volume / -80f), 0f, 1f);

            return volume;
        }

        public void AddAudioClipGroup(string name)
        {
            name = name.ToLower();

            // A group that is already loaded is not reloaded, so new clips added under that folder
            // only show up after RemoveAudioClipGroup.
            if (audioClipGroups.ContainsKey(name))
            {
                return;
            }

            AudioClip[] audioClipArray = Resources.LoadAll<AudioClip>(string.Format("Game/Audio/Groups/{0}", name));

            // An empty folder still produces an empty group entry, since only a null result skips
            // the add.
            if (audioClipArray == null)
            {
                return;
            }

            var audioClipDictionary = new Dictionary<string, AudioClip>();
            for (int i = 0; i < audioClipArray.Length; ++i)
            {
                AudioClip audioClip = audioClipArray[i];
                string audioClipName = audioClip.name.ToLower();
                // If two clips lowercase to the same name, the one loaded later replaces the
                // earlier one.
                audioClipDictionary[audioClipName] = audioClip;
            }

            audioClipGroups[name] = audioClipDictionary;
        }

        public void RemoveAudioClipGroup(string name)
        {
            name = name.ToLower();

            if (audioClipGroups.ContainsKey(name))
            {
                audioClipGroups.Remove(name);
            }
        }

        public AudioSource CreateSound(string name, string group)
        {
            name = name.ToLower();
            group = group.ToLower();

            AudioClip audioClip = null;

            // The clip is searched across all loaded groups, and the first group holding the name
            // wins; the group argument only picks the mixer output, not where the clip comes from.
            foreach (KeyValuePair<string, Dictionary<string, AudioClip>> pair in audioClipGroups)
            {
                Dictionary<string, AudioClip> audioClipDictionary = pair.Value;

                if (audioClipDictionary.ContainsKey(name))
                {
                    audioClip = audioClipDictionary[name];
                    break;
                }
            }

            if (audioClip == null)
            {
                Debug.Log(string.Format("Unable to find audio clip with name {0}!", name));
                return null;
            }

            // A null from the pool is treated as all sources being checked out.
            AudioSource audioSource = audioSourcePool.Get();

            if (audioSource == null)
            {
                Debug.LogError("Failed to get audioSource from Pool,    Pool Full?");
                return null;
            }

            audioSource.clip = audioClip;

            // Without a loaded mixer, the source keeps the null output set by the reset callback.
            if (audioMixer != null)
            {
                if (audioMixerGroups.ContainsKey(group))
                {
                    audioSource.outputAudioMixerGroup = audioMixerGroups[group];
                }
                else
                {
                    Debug.Log(string.Format("Mixer group '{0}' does not exist. Defaulting to 'master'.", group));
                    // Falls back to the lowercased group named "master" from the loaded mixer
                    // folder.
                    audioSource.outputAudioMixerGroup = audioMixerGroups["master"];
                }
            }

            return audioSource;
        }

        /// <summary>
        /// The caller owns the returned source and must hand it to ReleaseSound, or the pool slot
        /// stays taken.
        /// </summary>
        public AudioSource PlaySound(string name, string group)
        {
            AudioSource audioSource = CreateSound(name, group);
            if (audioSource != null)
            {
                audioSource.Play();
            }
            return audioSource;
        }

        public AudioSource PlayAutoReleaseSound(string name, string group)
        {
            AudioSource audioSource = PlaySound(name, group);
            if (audioSource != null)
            {
                StartCoroutine(AutoReleaseCoroutine(audioSource));
            }
            return audioSource;
        }

        public void PlayAutoReleaseSound(string longName)
        {
            // Expects "group/name"; the part before the first slash is the mixer group and the
            // part after it is the clip name.
            string[] names = longName.Split('/');
            PlayAutoReleaseSound(names[1], names[0]);
        }

        public void PlayAutoReleaseSound(AudioSource audioSource)
        {
            if (null != audioSource)
            {
                audioSource.Play();
                StartCoroutine(AutoReleaseCoroutine(audioSource));
            }
        }

        public void ReleaseSound(AudioSource audioSource)
        {
            audioSourcePool.Put(audioSource);
        }

        /// <summary>
        /// Checks once per frame and returns the source as soon as isPlaying is false, so a stopped
        /// or paused source is also released, and a looping one stays out until it stops.
        /// </summary>
        private IEnumerator AutoReleaseCoroutine(AudioSource audioSource)
        {
            while (audioSource.isPlaying)
                yield return null;

            ReleaseSound(audioSource);
        }

        private void GetAudioSourceCallback(AudioSource audioSource)
        {
            audioSource.gameObject.SetActive(true);
        }

        private void PutAudioSourceCallback(AudioSource audioSource)
        {
            // Stops playback and restores default AudioSource settings, so the next CreateSound
            // caller gets a clean 2D source at the origin whatever the last user changed.
            audioSource.Stop();
            audioSource.clip = null;
            audioSource.outputAudioMixerGroup = null;
            audioSource.mute = false;
            audioSource.bypassEffects = false;
            audioSource.bypassListenerEffects = false;
            audioSource.bypassReverbZones = false;
            audioSource.playOnAwake = false;
            audioSource.loop = false;
            audioSource.priority = 128;
            audioSource.volume = 1f;
            audioSource.pitch = 1f;
            audioSource.transform.position = Vector3.zero;
            audioSource.minDistance = 1f;
            audioSource.maxDistance = 500f;
            audioSource.spatialBlend = 0f;
            // Reparenting before deactivating brings back a source that a caller may have attached
            // elsewhere.
            audioSource.transform.SetParent(audioSourceParent);
            audioSource.gameObject.SetActive(false);
        }
    }
}
