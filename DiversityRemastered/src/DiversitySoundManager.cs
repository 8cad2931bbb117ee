/*
 * Plays the plugin's sounds by creating a throwaway object with an AudioSource for each request,
 * picking its clip by sound type from the DiversityAssets tables. PlaySound configures the source,
 * positions it in 3D when given a position and tracks it, then hands it to a coroutine that
 * delays, starts and either fades it in or waits for it to end and destroys it. Both static entry
 * points need a DiversitySoundManager and a DiversityAssets instance to have awoken, since they
 * read their static Instance fields. StopSound is the shared cleanup path for ended sounds and for
 * fading ones, which never end on their own.
 */
using System.Collections;
using System.Collections.Generic;
using GameNetcodeStuff;
using UnityEngine;
using Random = UnityEngine.Random;

namespace DiversityRemastered
{
    public class DiversitySoundManager : MonoBehaviour
    {
        public enum SoundType
        {
            SteamLeak,
            LightOn,
            LightBuzz,
            HeartBeat,
            Ambience,
            BrackenScream,
            BrackenSpeech,
            DressGirlSpeech,
            WalkerFootStep,
            DoorSlam,
            SpeakerWelcome,
            SpeakerTerminal,
            SpeakerDogs,
            SpeakerShutOff,
            SpeakerEject,
            SpeakerReturn,
            SpeakerDays,
            SpeakerQuota,
            SpeakerQuotaAgain,
            WatcherScream,
            WatcherScreech,
            WatcherScreamHit,
            HumanScream,
            VentBanging,
            BloodSplat,
            GroundSlam,
            Stab,
            VentHit,
            LowEerie,
            Eerie,
        }

        /// <summary>
        /// Set in Awake; if several managers awake, the last one wins.
        /// </summary>
        public static DiversitySoundManager Instance;

        /// <summary>
        /// The eerie sound of the last hallucination, stopped when it ends.
        /// </summary>
        public static AudioSource walkerEerie;

        /// <summary>
        /// Every sound played at a position, until it ends or the local player gets too far from it.
        /// </summary>
        public List<GameObject> current3Daudios = new List<GameObject>();

        private void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// loop picks the clip from the type's random set instead of its single clip. A fading
        /// sound fades in and keeps looping until it is stopped. Without pos the sound is 2D.
        /// </summary>
        public static AudioSource PlaySound(SoundType type, bool loop = false, float volume = 1f, float mix = 1f, bool fade = false, Vector3? pos = null, float range = 32f, float delay = 0f, float distFromPlayer = 1f, Transform followObject = null)
        {
            GameObject soundObject = new GameObject("Sound_" + type);
            AudioSource source = soundObject.AddComponent<AudioSource>();
            source.clip = loop ? GetRandomAudioClipByType(type) : GetAudioClipByType(type);
            source.volume = fade ? 0f : volume;
            // Looping follows fade, not the loop parameter, so a non-fading sound always plays
            // once.
            source.loop = fade;
            source.reverbZoneMix = mix;
            // Takes the first mixer group whose path matches SFX; an empty match would throw here.
            source.outputAudioMixerGroup = SoundManager.Instance.diageticMixer.FindMatchingGroups("SFX")[0];

            // Only positional sounds are fully 3D with linear falloff, silent past range; with the
            // defaults they fade from full volume at 1 unit to nothing at 32.
            if (pos.HasValue)
            {
                soundObject.transform.position = pos.Value;
                source.spatialBlend = 1f;
                source.dopplerLevel = 0f;
                source.rolloffMode = AudioRolloffMode.Linear;
                source.minDistance = distFromPlayer;
                source.maxDistance = range;
                Instance.current3Daudios.Add(soundObject);
            }
            if (followObject)
            {
                // Passing true keeps the world position just set, so the sound starts at pos and
                // then moves with the followed object.
                soundObject.transform.SetParent(followObject, true);
            }

            if (type == SoundType.LowEerie || type == SoundType.Eerie)
            {
                // Each new eerie sound replaces the reference, so only the latest one can be
                // reached through this field.
                walkerEerie = source;
            }

            Instance.StartCoroutine(Instance.Play(source, volume, fade, delay));
            return source;
        }

        /// <summary>
        /// Same as PlaySound, but the sound skips the listener's effects and the reverb zones.
        /// </summary>
        public static AudioSource PlaySoundBypass(SoundType type, bool loop = false, float volume = 1f, float mix = 1f, bool fade = false, Vector3? pos = null)
        {
            // Range, minimum distance, delay and follow target keep their defaults here.
            AudioSource source = PlaySound(type, loop, volume, mix, fade, pos);
            source.bypassListenerEffects = true;
            source.bypassReverbZones = true;
            return source;
        }

        /// <summary>
        /// Runs on the instance, so all sounds share its lifetime.
        /// </summary>
        private IEnumerator Play(AudioSource source, float volume, bool fade, float delay)
        {
            if (delay > 0f)
            {
                yield return new WaitForSeconds(delay);
            }
            // The source may have been stopped and destroyed during the delay; Unity's null check
            // catches that.
            if (!source)
            {
                yield break;
            }

            source.Play();

            if (fade)
            {
                float timeElapsed = 0f;
                while (source && timeElapsed < 1f)
                {
                    timeElapsed += Time.deltaTime;
                    // Volume rises linearly over one second: after 0.5 s a volume of 0.8 sits at
                    // 0.4. A fading sound then keeps playing and must be stopped with StopSound.
                    source.volume = Mathf.Lerp(0f, volume, timeElapsed / 1f);
                    yield return null;
                }
                yield break;
            }

            // Ends when playback finishes or the source is destroyed elsewhere; StopSound then
            // cleans up.
            yield return new WaitUntil(() => !source || !source.isPlaying);
            StopSound(source);
        }

        public static void StopSound(AudioSource source)
        {
            if (!source)
            {
                return;
            }
            source.Stop();
            // 2D sounds were never added, so removing them simply finds nothing.
            Instance.current3Daudios.Remove(source.gameObject);
            Destroy(source.gameObject);
        }

        public static AudioClip GetRandomAudioClipByType(SoundType type)
        {
            foreach (DiversityAssets.RandomSoundAudioClip randomSoundAudioClip in DiversityAssets.Instance.randomSoundAudioClipArray)
            {
                // The first entry with the type wins; later duplicates are ignored.
                if (randomSoundAudioClip.soundType == type)
                {
                    // The integer Range excludes its maximum, so three clips give index 0, 1 or 2;
                    // an empty set would throw.
                    return randomSoundAudioClip.audioClips[Random.Range(0, randomSoundAudioClip.audioClips.Length)];
                }
            }
            Diversity.mls.LogError($"No random sound of type {type}!");
            // Callers receive a null clip after this log.
            return null;
        }

        private static AudioClip GetAudioClipByType(SoundType type)
        {
            foreach (DiversityAssets.SoundAudioClip soundAudioClip in DiversityAssets.Instance.soundAudioClipArray)
            {
                if (soundAudioClip.soundType == type)
                {
                    return soundAudioClip.audioClip;
                }
            }
            Diversity.mls.LogError($"No sound of type {type}!");
            return null;
        }

        /// <summary>
        /// Where the player hears from: a dead player hears from the player they spectate.
        /// </summary>
        public static Vector3 CheckPosition(PlayerControllerB player)
        {
            // A dead player spectating nobody falls back to their own position.
            if (player.isPlayerDead && player.spectatedPlayerScript != null)
            {
                return player.spectatedPlayerScript.transform.position;
            }
            return player.transform.position;
        }
    }
}
