/*
 * Front end for game audio over the shared AudioManager singleton. It keeps one looping music
 * source, plays sound effects by group name with a random numbered variant, and holds the music
 * and SFX on/off flags that mirror SaveGameManager.Active. SoundDict maps a base name to how many
 * variants exist. PopulateSoundDict builds it in the editor from clip names, and every lookup
 * rebuilds a clip name as base + "_" + two-digit number. Awake sets the static Instance and
 * fetches AudioManager, so callers use Instance after Awake; Start then applies the saved flags.
 */
using System.Collections;
using UnityEngine;

namespace Briteto
{
    [System.Serializable]
    public class FlipperAudioManager : MonoBehaviour
    {
        /// <summary>
        /// Length of the "_NN" suffix that the PlaySound overloads append, such as "_01".
        /// </summary>
        private const int AUDIO_NAME_REMOVAL_AMOUNT = 3;

        public SoundDictionary SoundDict;
        public AudioSource music;

        private AudioManager audioManager;

        public bool playSFX = true;
        public bool playMusic = true;

        public string audioParentFolderResourcesPath = "Game/Audio/Groups/";

        public static FlipperAudioManager Instance { get; set; }

        public void Awake()
        {
            Instance = this;
            audioManager = Singleton<AudioManager>.Instance;
        }

        private void Start()
        {
            playMusic = SaveGameManager.Active.Music;
            playSFX = SaveGameManager.Active.SFX;

            // Only the SFX volume is applied here. Music is silenced instead by PlayMusic, which
            // stops the source when playMusic is false.
            audioManager.SetSFXVolume(playSFX ? 1f : 0f);
        }

        public void PopulateSoundDict()
        {
            if (Application.isPlaying)
            {
                Debug.LogError("This function is only meant to be used in editor!");
                return;
            }

            if (SoundDict != null)
            {
                SoundDict.Clear();
            }
            else
            {
                SoundDict = new SoundDictionary();
            }

            AudioClip[] audioClips = Resources.LoadAll<AudioClip>(audioParentFolderResourcesPath);

            string currentClipName = string.Empty;
            string forLoopClipName = string.Empty;

            int howManyAreInAGroup = 0;
            // Counts runs of consecutive clips that share a base name. For example, SFX_Jump_01,
            // SFX_Jump_02 and SFX_Land_01 give Jump = 2 and Land = 1.
            for (int i = 0; i < audioClips.Length; i++)
            {
                forLoopClipName = audioClips[i].name;

                // A name of three characters or fewer cannot hold a base plus the suffix, so it is
                // skipped.
                if (forLoopClipName.Length <= AUDIO_NAME_REMOVAL_AMOUNT)
                {
                    Debug.LogWarning("Invalid audio clip name: " + forLoopClipName.Length);

                    continue;
                }

                forLoopClipName =  forLoopClipName.Remove(forLoopClipName.Length - AUDIO_NAME_REMOVAL_AMOUNT);

                //Check if its a new name
                if (forLoopClipName != currentClipName)
                {
                    if (currentClipName != string.Empty && howManyAreInAGroup > 0)
                    {
                        SoundDict.Add(currentClipName, howManyAreInAGroup);
                    }
                    currentClipName = forLoopClipName;

                    //You still count it as being in a group - otherwise you miss 1
                    howManyAreInAGroup = 1;
                }
                else
                {
                    howManyAreInAGroup++;
                }
            }

            // The loop adds a group only when the next name begins, so the final group is added
            // here.
            if (currentClipName != string.Empty && howManyAreInAGroup > 0)
            {
                SoundDict.Add(currentClipName, howManyAreInAGroup);
            }

            // Only the counts are kept, so the loaded clips are unloaded again.
            for (int i = audioClips.Length - 1; i >= 0; i--)
            {
                Resources.UnloadAsset(audioClips[i]);
            }
        }

        public void PlayMusic(string musicTrackName)
        {
            if (null != music)
            {
                // When the requested track is already loaded, it keeps playing without a restart.
                if (musicTrackName == music.clip.name)
                {
                    return;
                }

                music.Stop();
                audioManager.ReleaseSound(music);
            }

            // The new music is requested from the "Music" group.
            music = audioManager.PlaySound(musicTrackName, "Music");

            if (null == music)
            {
                TDebug.LogWarning("Could not play music: " + musicTrackName);
                return;
            }

            music.loop = true;
            // Whatever volume the returned source has is cut to a quarter.
            music.volume *= 0.25f;

            // The track is still loaded and then stopped, so music holds it and ToggleMusic can
            // Play it later.
            if (!playMusic)
            {
                music.Stop();
            }
        }

        public void PlayMusic(FlipperLevelManager.LevelTheme worldTheme, int difficulty)
        {
            string trackName = "MU_" + worldTheme.ToString() + "_" + difficulty.ToString("00");

            PlayMusic(trackName);
        }

        public void CrossfadeNewMusic(string trackName)
        {
            // With music off or no track loaded there is nothing to fade, so the track is switched
            // directly.
            if (!playMusic || null == music)
            {
                PlayMusic(trackName);
            }
            else
            {
                if (null != music && trackName == music.clip.name)
                {
                    return;
                }

                StartCoroutine(CrossfadeNewMusicTrackCoroutine(trackName));
            }
        }

        public void CrossfadeNewMusic(FlipperLevelManager.LevelTheme worldTheme, int difficulty)
        {
           string trackName = "MU_" + worldTheme.ToString() + "_" + difficulty.ToString("00");

           CrossfadeNewMusic(trackName);
        }

        private IEnumerator CrossfadeNewMusicTrackCoroutine(string musicTrackName)
        {
            AudioSource newMusic = audioManager.PlaySound(musicTrackName, "Music");

            // A track that is not found is changed to as PlayMusic does (the old track stops).
            if (null == newMusic)
            {
                PlayMusic(musicTrackName);
                yield break;
            }

            newMusic.loop = true;
            newMusic.volume = 0f;

            // The fade target is the current music volume, which PlayMusic has already quartered.
            float targetVolume = music.volume;

            float timer = 0.0f;
            // The fade lasts about one second; at timer 0.5 both tracks sit at half the target.
            // Mathf.Lerp clamps t, so on the last frame the new track reaches the target and the
            // old one reaches 0.
            while (timer < 1)
            {
                timer += Time.deltaTime;
                newMusic.volume = Mathf.Lerp(0, targetVolume, timer);
                music.volume = Mathf.Lerp(0, targetVolume, 1 - timer);
                yield return null;
            }

            music.Stop();
            audioManager.ReleaseSound(music);

            music = newMusic;
            // If music was switched off during the fade, the new track is stopped once the fade
            // ends.
            if (!playMusic) music.Stop();
        }

        public AudioSource PlaySound(string s)
        {
            int soundNo = 1;
            try
            {
                // Random.Range with ints excludes its maximum, so the +1 makes the count
                // inclusive: a count of 3 picks 1, 2 or 3. A name missing from SoundDict throws in
                // the indexer, which the catch turns into null.
                soundNo = Random.Range(1, SoundDict[s] + 1);
            }
            catch
            {
                TDebug.LogWarning("Could not find " + s + " in our sound dictionary.");

                return null;
            }

            return PlaySound(s, soundNo);
        }

        public AudioSource PlaySound(string s, int soundNo)
        {
            string soundName = s + "_" + soundNo.ToString("00");

            // Uses PlayAutoReleaseSound, while the PlaySoundPersistant overloads use
            // audioManager.PlaySound; a source from those can be handed back through ReleaseSound.
            AudioSource sound = audioManager.PlayAutoReleaseSound(soundName, "Global");
            sound.volume = 0.3f;

            return sound;
        }

        public AudioSource PlaySoundPersistant(string s)
        {
            string soundName = string.Empty;
            try
            {
                int soundNo = Random.Range (1, SoundDict [s] + 1);
                soundName = s + "_" + soundNo.ToString ("00");
            }
            catch
            {
                TDebug.LogWarning("Could not find " + s + " in our sound dictionary.");

                return null;
            }
                                        
            AudioSource sound = audioManager.PlaySound(soundName, "Global");

            return sound;
        }

        public AudioSource PlaySoundPersistant(string s, int soundNo)
        {
            string soundName = s + "_" + soundNo.ToString("00");

            AudioSource sound = audioManager.PlaySound(soundName, "Global");

            return sound;
        }

        public void ReleaseSound(AudioSource source)
        {
            audioManager.ReleaseSound(source);
        }

        /// <summary>
        /// Flips the music state. The new state is read back from isPlaying (flipped when no
        /// track is loaded), and it is saved only when saveResult is set.
        /// </summary>
        public bool ToggleMusic(bool saveResult = true)
        {
            if (null != music && music.isPlaying)
            {
                music.Stop();
            }
            else if (null != music)
            {
                music.Play();
            }

            // With a track loaded, the flag follows isPlaying after the Stop or Play above. With
            // no track, the flag just flips.
            playMusic = null != music ? music.isPlaying : !playMusic;

            if (saveResult)
            {
                SaveGameManager.Active.Music = playMusic;
                return SaveGameManager.Active.Music;
            }
            else
            {
                return playMusic;
            }
        }

        public bool ToggleSFX(bool saveResult = true)
        {
            // SFX are muted through volume (1 or 0), not by stopping sources.
            playSFX = !playSFX;

            audioManager.SetSFXVolume(playSFX ? 1f : 0f);

            if (saveResult)
            {
                SaveGameManager.Active.SFX = playSFX;
                return SaveGameManager.Active.SFX;
            }
            else
            {
                return playSFX;
            }
        }
    }
}
