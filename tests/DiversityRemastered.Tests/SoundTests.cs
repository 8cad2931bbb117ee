/*
 * Exercises the mod's sound handling in a simulated game: 3D sounds placed at steam vents, the
 * single and random clip sets loaded from the bundles, and the ship speaker lines set off by ship
 * resets, quotas, dogs and silencing. Each test starts the game and then moves simulated time
 * forward with Engine.Step so that per-frame code runs. The speaker tests go through
 * StartWatchingSpeaker. It patches AudioSource.PlayOneShot once per process and collects the
 * speaker's clips into the shared static spoken list. Because that list is cleared only there, any
 * test that reads it must start through that helper rather than through Game.Start alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using Xunit;
using SoundType = DiversityRemastered.DiversitySoundManager.SoundType;

namespace DiversityRemastered.Tests
{
    public class SoundTests
    {
        /// <summary>
        /// Clips handed to the ship speaker, in call order; shared by every test and emptied by
        /// StartWatchingSpeaker.
        /// </summary>
        private static readonly List<AudioClip> spoken = new List<AudioClip>();
        /// <summary>
        /// Set once the Harmony patch is applied, so later calls don't add a second postfix, which
        /// would record each clip twice.
        /// </summary>
        private static bool watching;

        // Starts the game and records every clip the ship's speaker is given from now on.
        private static AudioSource StartWatchingSpeaker()
        {
            Game.Start();
            if (!watching)
            {
                // The postfix runs after every PlayOneShot(AudioClip) on any AudioSource; Spoken
                // filters the calls down to the speaker.
                new Harmony("tests.speaker").Patch(AccessTools.Method(typeof(AudioSource), "PlayOneShot", new[] { typeof(AudioClip) }), postfix: new HarmonyMethod(typeof(SoundTests), nameof(Spoken)));
                watching = true;
            }
            // Cleared after Game.Start so that clips played by earlier tests or during start-up
            // don't count.
            spoken.Clear();
            return StartOfRound.Instance.speakerAudioSource;
        }

        /// <summary>
        /// Harmony binds __instance to the source PlayOneShot was called on, and binds clip by
        /// matching the patched method's parameter name.
        /// </summary>
        private static void Spoken(AudioSource __instance, AudioClip clip)
        {
            // The speaker is looked up on each call, so the check follows whichever StartOfRound
            // instance is current.
            if (__instance == StartOfRound.Instance.speakerAudioSource)
                spoken.Add(clip);
        }

        /// <summary>
        /// Clips of the one random set of the given type; Single throws when the type has no random
        /// set or more than one.
        /// </summary>
        private static AudioClip[] Set(SoundType type) => DiversityAssets.Instance.randomSoundAudioClipArray.Single(x => x.soundType == type).audioClips;

        private static GameObject DogAt(Vector3 position) => RoundManager.Instance.SpawnEnemyGameObject(position, GameWorld.EnemyTypes["MouthDog"]);

        [Fact]
        public void A3DSoundPlaysAtItsPlaceAndGoesOncePastThirtySixUnits()
        {
            Game.Start();
            Transform player = StartOfRound.Instance.localPlayerController.transform;
            Vector3 steam = DiversityManager.steamSounds[0].transform.position;
            // 20 units off the first steam vent along z, inside the range where the sound is
            // expected to start.
            player.position = steam + new Vector3(0f, 0f, 20f);
            Engine.Step(0.6f);

            // Matched by exact position, so only sound objects spawned at the vent itself are
            // picked.
            GameObject[] sounds = DiversitySoundManager.Instance.current3Daudios.Where(x => x.transform.position == steam).ToArray();
            Assert.NotEmpty(sounds);
            AudioSource source = sounds[0].GetComponent<AudioSource>();
            Assert.True(source.isPlaying);
            // A spatialBlend of 1 means the source is fully 3D in Unity.
            Assert.Equal(1f, source.spatialBlend);
            Assert.Equal("steam", source.clip.name);

            player.position = steam + new Vector3(0f, 0f, 35f);
            Engine.Step(0.6f);
            // Unity's overloaded == makes a destroyed object equal null, so this checks that the
            // sound still exists at 35 units.
            Assert.True(sounds[0] != null);

            player.position = steam + new Vector3(0f, 0f, 37f);
            Engine.Step(0.6f);
            // At 37 units, one past the limit of 36, every sound object at the vent must be
            // destroyed.
            Assert.All(sounds, x => Assert.True(x == null));
            // The list must also have dropped the destroyed entries, and no new sound may have
            // been spawned at the vent.
            Assert.DoesNotContain(DiversitySoundManager.Instance.current3Daudios, x => x == null || x.transform.position == steam);
        }

        [Fact]
        public void ADeadPlayerHearsFromThePlayerTheySpectate()
        {
            Game.Start();
            var local = StartOfRound.Instance.localPlayerController;
            Vector3 steam = DiversityManager.steamSounds[0].transform.position;
            local.transform.position = steam;
            local.isPlayerDead = true;
            // The dead local player stands on the vent but spectates player 1; the empty list
            // shows that player 1's position, not the local one, decides the distance.
            local.spectatedPlayerScript = StartOfRound.Instance.allPlayerScripts[1];
            Engine.Step(0.6f);

            Assert.Empty(DiversitySoundManager.Instance.current3Daudios);
        }

        [Fact]
        public void EverySoundTypeHasOneSetLoadedFromTheBundles()
        {
            Game.Start();
            // Single-clip and random sets are flattened into (type, clips) pairs so that both
            // kinds can be checked against the enum together.
            var single = DiversityAssets.Instance.soundAudioClipArray.Select(x => (x.soundType, clips: new[] { x.audioClip }));
            var sets = single.Concat(DiversityAssets.Instance.randomSoundAudioClipArray.Select(x => (x.soundType, clips: x.audioClips))).ToList();

            // Both sides are sorted, so the order doesn't matter, but each SoundType must appear
            // exactly once across the two arrays; a missing or doubled type fails.
            Assert.Equal(Enum.GetValues<SoundType>().OrderBy(x => x), sets.Select(x => x.soundType).OrderBy(x => x));
            Assert.All(sets, x => Assert.All(x.clips, clip => Assert.NotNull(clip)));
        }

        [Fact]
        public void ARandomSetPicksAmongItsClips()
        {
            Game.Start();
            // 60 draws from the WalkerFootStep set; Distinct keeps the clips actually chosen, and
            // these must equal the whole set.
            var picked = Enumerable.Range(0, 60).Select(_ => DiversitySoundManager.PlaySound(SoundType.WalkerFootStep, true).clip).Distinct();

            Assert.Equal(Set(SoundType.WalkerFootStep).OrderBy(x => x.name), picked.OrderBy(x => x.name));
            Assert.Equal("heartbeat", DiversitySoundManager.PlaySound(SoundType.HeartBeat).clip.name);
            // HeartBeat has a single clip: PlaySound returns that clip, while the random lookup
            // returns null for it.
            Assert.Null(DiversitySoundManager.GetRandomAudioClipByType(SoundType.HeartBeat));
            Assert.Empty(DiversitySoundManager.Instance.current3Daudios);
        }

        [Fact]
        public void TheShipResetSwapsInLinesPickedByTheMapSeed()
        {
            StartWatchingSpeaker();
            StartOfRound ship = StartOfRound.Instance;
            // A fixed map seed, so the lines picked by the reset can be compared across resets.
            ship.randomMapSeed = 1234;
            ship.ResetShip();
            AudioClip[] lines = { ship.shipIntroSpeechSFX, ship.zeroDaysLeftAlertSFX, ship.firedVoiceSFX };

            Assert.Contains(lines[0], Set(SoundType.SpeakerReturn));
            Assert.Contains(lines[1], Set(SoundType.SpeakerDays));
            Assert.Contains(lines[2], Set(SoundType.SpeakerEject));
            // The reset plays only the return line; the other two lines are only assigned.
            Assert.Equal(new[] { lines[0] }, spoken);

            // Reseeding Unity's global Random before a second reset with the same map seed leaves
            // all three picks unchanged, so they follow the map seed alone.
            UnityEngine.Random.InitState(7);
            ship.ResetShip();
            Assert.Equal(lines, new[] { ship.shipIntroSpeechSFX, ship.zeroDaysLeftAlertSFX, ship.firedVoiceSFX });

            var returns = new HashSet<AudioClip>();
            for (ship.randomMapSeed = 1; ship.randomMapSeed <= 20; ship.randomMapSeed++)
            {
                ship.ResetShip();
                returns.Add(ship.shipIntroSpeechSFX);
            }
            // Across map seeds 1 to 20, the return line must take exactly two distinct clips.
            Assert.Equal(2, returns.Count);
        }

        [Fact]
        public void TheFirstQuotaHasItsLineThenTheAgainLine()
        {
            AudioSource speaker = StartWatchingSpeaker();
            // The flag lives as long as the process: start it over.
            typeof(Diversity).Assembly.GetType("DiversityRemastered.Patches.TimeOfDayPatch").GetField("firstQuota", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);

            TimeOfDay.Instance.SetNewProfitQuota();
            // The speaker is stopped between the two quotas, so the second line is played while
            // the speaker is idle.
            speaker.Stop();
            TimeOfDay.Instance.SetNewProfitQuota();

            Assert.Equal(2, spoken.Count);
            Assert.Contains(spoken[0], Set(SoundType.SpeakerQuota));
            Assert.Contains(spoken[1], Set(SoundType.SpeakerQuotaAgain));
        }

        [Fact]
        public void TheDogsLinePlaysOnceWhenADogComesNearTheShip()
        {
            AudioSource speaker = StartWatchingSpeaker();
            // Round state is reset so the dog line is free to play in this test.
            DiversityManager.ResetRound();
            GameObject dog = DogAt(new Vector3(0f, 0f, 40f));
            Engine.Step(1.2f);
            // A dog 40 units out along z, left for 1.2 s, sets off no line.
            Assert.Empty(spoken);

            dog.transform.position = new Vector3(0f, 0f, -10f);
            Engine.Step(0.1f);
            // Within one 0.1 s step of the dog being moved to z = -10, the spoken list equals the
            // whole dogs set, so the line played exactly once.
            Assert.Equal(Set(SoundType.SpeakerDogs), spoken);

            speaker.Stop();
            Engine.Step(0.5f);
            // Stopping the speaker and waiting doesn't replay the line.
            Assert.Single(spoken);
        }

        [Fact]
        public void TheShutOffLinePlaysWhenTheSpeakerIsSilenced()
        {
            AudioSource speaker = StartWatchingSpeaker();
            StartOfRound.Instance.DisableShipSpeakerLocalClient();

            Assert.Single(spoken);
            Assert.Contains(spoken[0], Set(SoundType.SpeakerShutOff));
            // The shut-off line is still playing after the speaker is disabled.
            Assert.True(speaker.isPlaying);
        }

        [Fact]
        public void WithTheSpeakerSettingOffNoLinePlays()
        {
            StartWatchingSpeaker();
            // Configuration values outlive the test, so finally restores this one.
            Configuration.speaker.Value = false;
            try
            {
                StartOfRound ship = StartOfRound.Instance;
                DiversityManager.ResetRound();
                DogAt(new Vector3(0f, 0f, -20f));
                ship.randomMapSeed = 42;
                ship.ResetShip();
                TimeOfDay.Instance.SetNewProfitQuota();
                Engine.Step(1.2f);
                ship.DisableShipSpeakerLocalClient();

                // Every trigger from the other tests runs here; any call that reached the speaker
                // must have carried a null clip.
                Assert.All(spoken, x => Assert.Null(x));
                Assert.Null(ship.shipIntroSpeechSFX);
                Assert.False(DiversityManager.dogsLinePLayed);
            }
            finally
            {
                Configuration.speaker.Value = true;
            }
        }
    }
}
