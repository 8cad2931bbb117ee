/*
 * Hooks the game's round controller with Harmony so the mod's own systems and assets are in place
 * when it starts, and keeps them in step with its later lifecycle events. When it wakes, it
 * attaches the mod's helper components and fills the asset component's fixed and random sound
 * tables from asset bundles. At start, it runs game setup and, on the host, spawns registered ship
 * unlockables that aren't already present. Ship resets swap in speaker voice lines chosen from the
 * map seed and respawn the floppy disk. Each frame it checks for dogs near the ship, and it also
 * adds the walker enemy to the debug spawn menu.
 */
using BepInEx;
using BepInEx.Bootstrap;
using DiversityRemastered.Items;
using DiversityRemastered.Misc;
using GameNetcodeStuff;
using HarmonyLib;
using System.Collections.Generic;
using System.Linq;
using Unity.Netcode;
using UnityEngine;

namespace DiversityRemastered.Patches
{
    /// <summary>
    /// The class-level attribute names the round controller as the default target, and each
    /// method's own attribute picks the method it hooks and whether it runs before (prefix) or
    /// after (postfix) the original; the last method overrides the target type to the quick menu.
    /// </summary>
    [HarmonyPatch(typeof(StartOfRound))]
    internal class StartOfRoundPatch
    {
        /// <summary>
        /// Seconds added up from frame times by the Update prefix; it is static, so a single
        /// running total covers every round-controller instance, and nothing shown here resets it.
        /// </summary>
        static float interval = 0f;
    
        /// <summary>
        /// Runs before the original Awake, so the components and sound tables below exist before
        /// any of the game's own Awake code runs.
        /// </summary>
        [HarmonyPatch(typeof(StartOfRound), "Awake")]
        [HarmonyPrefix]
        private static void AwakePre(StartOfRound __instance)
        {
            // Adds the revamp component only when no instance is registered yet, so a second Awake
            // doesn't attach a second one.
            if (StartOfRoundRevamp.Instance == null)
            {
                __instance.gameObject.AddComponent<StartOfRoundRevamp>();
                Diversity.mls.LogDebug($"Added StartOfRoundRevamp to: {__instance.gameObject.name}");
            }

            // Unlike the revamp component, this manager is added on every call, with no check for
            // an existing one.
            __instance.gameObject.AddComponent<DiversityAIManager>();
            Diversity.mls.LogDebug("Added DiversityAIManager!");

            // The sound manager is looked up first and only added when missing; the asset
            // component is added here and then checked with the same pattern.
            DiversitySoundManager diversitySoundManager = __instance.gameObject.GetComponent<DiversitySoundManager>();
            DiversityAssets diversityAssets = __instance.gameObject.AddComponent<DiversityAssets>();

            if (!diversitySoundManager)
            {
                diversitySoundManager = __instance.gameObject.AddComponent<DiversitySoundManager>();
            }

            if (!diversityAssets) 
            {
                diversityAssets = __instance.gameObject.AddComponent<DiversityAssets>(); 
            }

            // The table sizes must match the number of entries assigned at the end of this method:
            // 4 fixed sounds and 26 random groups. Adding a sound type means growing the matching
            // array and filling the new slot, or an index past the end throws.
            diversityAssets.soundAudioClipArray = new DiversityAssets.SoundAudioClip[4];
            diversityAssets.randomSoundAudioClipArray = new DiversityAssets.RandomSoundAudioClip[26];

            //Non random soundtype
            DiversityAssets.SoundAudioClip soundAudioClip = new DiversityAssets.SoundAudioClip();
            soundAudioClip.soundType = DiversitySoundManager.SoundType.SteamLeak;
            // Each fixed entry pairs one sound type with exactly one clip loaded by its full asset
            // path from the main bundle.
            soundAudioClip.audioClip = ContentLoader.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/bracken/rooms/audio/steam.ogg");

            DiversityAssets.SoundAudioClip soundAudioClip2 = new DiversityAssets.SoundAudioClip();
            soundAudioClip2.soundType = DiversitySoundManager.SoundType.LightOn;
            soundAudioClip2.audioClip = ContentLoader.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/bracken/rooms/audio/lighton.ogg");

            DiversityAssets.SoundAudioClip soundAudioClip3 = new DiversityAssets.SoundAudioClip();
            soundAudioClip3.soundType = DiversitySoundManager.SoundType.LightBuzz;
            soundAudioClip3.audioClip = ContentLoader.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/bracken/rooms/audio/lightbuzz.ogg");

            DiversityAssets.SoundAudioClip soundAudioClip4 = new DiversityAssets.SoundAudioClip();
            soundAudioClip4.soundType = DiversitySoundManager.SoundType.HeartBeat;
            soundAudioClip4.audioClip = ContentLoader.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/player/audio/heartbeat.ogg");

            //Randomized sound type
            DiversityAssets.RandomSoundAudioClip randomSoundAudioClip = new DiversityAssets.RandomSoundAudioClip();
            randomSoundAudioClip.soundType = DiversitySoundManager.SoundType.Ambience;
            // A random entry holds an array of clips for one sound type; a single-element array
            // like this one still works, since picking at random from one clip always gives that
            // clip.
            randomSoundAudioClip.audioClips = new[]
            {
                ContentLoader.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/bracken/ambience.ogg"),
            };

            DiversityAssets.RandomSoundAudioClip randomSoundAudioClip2 = new DiversityAssets.RandomSoundAudioClip();
            randomSoundAudioClip2.soundType = DiversitySoundManager.SoundType.BrackenScream;
            randomSoundAudioClip2.audioClips = new[]
            {
                ContentLoader.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/bracken/brakenScream.mp3"),
            };

            DiversityAssets.RandomSoundAudioClip randomSoundAudioClip3 = new DiversityAssets.RandomSoundAudioClip();
            randomSoundAudioClip3.soundType = DiversitySoundManager.SoundType.BrackenSpeech;
            randomSoundAudioClip3.audioClips = new[]
            {
                ContentLoader.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/bracken/you're next.mp3"),
            };

            DiversityAssets.RandomSoundAudioClip randomSoundAudioClip4 = new DiversityAssets.RandomSoundAudioClip();
            randomSoundAudioClip4.soundType = DiversitySoundManager.SoundType.DressGirlSpeech;          
            var audioClips = new List<AudioClip>();
            // Loads numbered voice clips 1 through 18 but skips 13, so this group ends up with 17
            // clips; their order in the array follows the loop counter.
            for (int i = 1; i <= 18; i++)
            {
                if (i == 13) { continue; }
                audioClips.Add(ContentLoader.MainAssets.LoadAsset<AudioClip>($"Assets/custom/diversity/girl/voice/voice_Insert {i}.wav"));
            }
            randomSoundAudioClip4.audioClips = audioClips.ToArray();

            DiversityAssets.RandomSoundAudioClip randomSoundAudioClip5 = new DiversityAssets.RandomSoundAudioClip();
            randomSoundAudioClip5.soundType = DiversitySoundManager.SoundType.WalkerFootStep;
            // Four footstep variants; anything drawing a random clip of this type can pick any of
            // them.
            randomSoundAudioClip5.audioClips = new[]
            {
                ContentLoader.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/walker/audios/footsteps/step1.ogg"),
                ContentLoader.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/walker/audios/footsteps/step2.ogg"),
                ContentLoader.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/walker/audios/footsteps/step3.ogg"),
                ContentLoader.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/walker/audios/footsteps/step4.ogg"),
            };

            DiversityAssets.RandomSoundAudioClip randomSoundAudioClip6 = new DiversityAssets.RandomSoundAudioClip();
            randomSoundAudioClip6.soundType = DiversitySoundManager.SoundType.DoorSlam;
            randomSoundAudioClip6.audioClips = new[]
            {
                ContentLoader.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/walker/audios/DoorBash/DoorSlam1.ogg"),
                ContentLoader.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/walker/audios/DoorBash/DoorSlam2.ogg"),
            };

            DiversityAssets.RandomSoundAudioClip randomSoundAudioClip7 = new DiversityAssets.RandomSoundAudioClip();
            randomSoundAudioClip7.soundType = DiversitySoundManager.SoundType.SpeakerWelcome;
            // The speaker entries from here on supply the clips that ResetShip and Update draw by
            // type to replace or add ship speaker lines.
            randomSoundAudioClip7.audioClips = new[]
            {
                ContentLoader.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Speaker/Welcome_1.wav"),
                ContentLoader.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Speaker/Welcome_2.wav"),
            };

            DiversityAssets.RandomSoundAudioClip randomSoundAudioClip8 = new DiversityAssets.RandomSoundAudioClip();
            randomSoundAudioClip8.soundType = DiversitySoundManager.SoundType.SpeakerTerminal;
            randomSoundAudioClip8.audioClips = new[]
            {
                ContentLoader.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Speaker/Terminal_Error_With_Laugh.wav"),
                ContentLoader.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Speaker/Terminal_Error_No_Laugh.wav"),
                ContentLoader.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Speaker/Terminal_Error_2.wav")           
            };

            DiversityAssets.RandomSoundAudioClip randomSoundAudioClip9 = new DiversityAssets.RandomSoundAudioClip();
            randomSoundAudioClip9.soundType = DiversitySoundManager.SoundType.SpeakerDogs;
            randomSoundAudioClip9.audioClips = new[]
            {
                ContentLoader.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Speaker/Dog_Spawn_Or_When_Close_to_Ship.wav")
            };

            DiversityAssets.RandomSoundAudioClip randomSoundAudioClip10 = new DiversityAssets.RandomSoundAudioClip();
            randomSoundAudioClip10.soundType = DiversitySoundManager.SoundType.SpeakerShutOff;
            randomSoundAudioClip10.audioClips = new[]
            {
                ContentLoader.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Speaker/Attempt_To_Shut_Off_Speaker.wav"),
                ContentLoader.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Speaker/Turning_Off_Speaker_2.wav")
            };

            DiversityAssets.RandomSoundAudioClip randomSoundAudioClip11 = new DiversityAssets.RandomSoundAudioClip();
            randomSoundAudioClip11.soundType = DiversitySoundManager.SoundType.SpeakerEject;
            randomSoundAudioClip11.audioClips = new[]
            {
                ContentLoader.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Speaker/Eject_1.wav"),
                ContentLoader.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Speaker/Eject_2.wav")
            };

            DiversityAssets.RandomSoundAudioClip randomSoundAudioClip12 = new DiversityAssets.RandomSoundAudioClip();
            randomSoundAudioClip12.soundType = DiversitySoundManager.SoundType.SpeakerReturn;
            randomSoundAudioClip12.audioClips = new[]
            {
                ContentLoader.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Speaker/Loading_Back_In_After_An_Eject.wav"),
                ContentLoader.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Speaker/Return_From_Eject_2.wav")
            };

            DiversityAssets.RandomSoundAudioClip randomSoundAudioClip13 = new DiversityAssets.RandomSoundAudioClip();
            randomSoundAudioClip13.soundType = DiversitySoundManager.SoundType.SpeakerDays;
            randomSoundAudioClip13.audioClips = new[]
            {
                ContentLoader.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Speaker/0_Days_Left.wav"),
                ContentLoader.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Speaker/0_Days_Left_2.wav")
            };

            DiversityAssets.RandomSoundAudioClip randomSoundAudioClip14 = new DiversityAssets.RandomSoundAudioClip();
            randomSoundAudioClip14.soundType = DiversitySoundManager.SoundType.SpeakerQuota;
            randomSoundAudioClip14.audioClips = new[]
            {
                ContentLoader.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Speaker/Reaching_Quota.wav"),
                ContentLoader.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Speaker/Reaching_Quota_2.wav")
            };

            DiversityAssets.RandomSoundAudioClip randomSoundAudioClip15 = new DiversityAssets.RandomSoundAudioClip();
            randomSoundAudioClip15.soundType = DiversitySoundManager.SoundType.SpeakerQuotaAgain;
            randomSoundAudioClip15.audioClips = new[]
            {
                ContentLoader.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Speaker/Reaching_Quota_Again.wav"),
                ContentLoader.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Speaker/Reaching_Quota_Again_2.wav")
            };

            //Watcher
            DiversityAssets.RandomSoundAudioClip randomSoundAudioClip16 = new DiversityAssets.RandomSoundAudioClip();
            randomSoundAudioClip16.soundType = DiversitySoundManager.SoundType.WatcherScream;
            randomSoundAudioClip16.audioClips = new[]
            {
                ContentLoader.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Watcher/Audios/WatcherScream.wav"),
            };

            DiversityAssets.RandomSoundAudioClip randomSoundAudioClip17 = new DiversityAssets.RandomSoundAudioClip();
            randomSoundAudioClip17.soundType = DiversitySoundManager.SoundType.WatcherScreech;
            randomSoundAudioClip17.audioClips = new[]
            {
                ContentLoader.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Watcher/Audios/WatcehrScreech.wav")
            };

            DiversityAssets.RandomSoundAudioClip randomSoundAudioClip18 = new DiversityAssets.RandomSoundAudioClip();
            randomSoundAudioClip18.soundType = DiversitySoundManager.SoundType.WatcherScreamHit;
            randomSoundAudioClip18.audioClips = new[]
            {
                ContentLoader.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Watcher/Audios/get_hurt_1.wav"),
                ContentLoader.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Watcher/Audios/get_hurt_2.wav"),
                ContentLoader.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Watcher/Audios/get_hurt_3.wav")
            };

            DiversityAssets.RandomSoundAudioClip randomSoundAudioClip19 = new DiversityAssets.RandomSoundAudioClip();
            randomSoundAudioClip19.soundType = DiversitySoundManager.SoundType.HumanScream;
            randomSoundAudioClip19.audioClips = new[]
            {
                ContentLoader.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Watcher/Audios/scream1.ogg"),
                ContentLoader.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Watcher/Audios/scream2.ogg"),
                ContentLoader.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Watcher/Audios/scream3.ogg")
            };

            DiversityAssets.RandomSoundAudioClip randomSoundAudioClip20 = new DiversityAssets.RandomSoundAudioClip();
            randomSoundAudioClip20.soundType = DiversitySoundManager.SoundType.VentBanging;
            randomSoundAudioClip20.audioClips = new[]
            {
                ContentLoader.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Watcher/Audios/banging1.wav"),
                ContentLoader.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Watcher/Audios/banging2.wav")
            };

            DiversityAssets.RandomSoundAudioClip randomSoundAudioClip21 = new DiversityAssets.RandomSoundAudioClip();
            randomSoundAudioClip21.soundType = DiversitySoundManager.SoundType.BloodSplat;
            randomSoundAudioClip21.audioClips = new[]
            {
                ContentLoader.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Watcher/Audios/blood splat1.ogg"),
                ContentLoader.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Watcher/Audios/blood splat2.ogg"),
                ContentLoader.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Watcher/Audios/blood splat3.ogg")
            };

            DiversityAssets.RandomSoundAudioClip randomSoundAudioClip22 = new DiversityAssets.RandomSoundAudioClip();
            randomSoundAudioClip22.soundType = DiversitySoundManager.SoundType.GroundSlam;
            randomSoundAudioClip22.audioClips = new[]
            {
                ContentLoader.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Watcher/Audios/slam1.ogg"),
                ContentLoader.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Watcher/Audios/slam2.ogg"),
                ContentLoader.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Watcher/Audios/slam3.ogg")
            };

            DiversityAssets.RandomSoundAudioClip randomSoundAudioClip23 = new DiversityAssets.RandomSoundAudioClip();
            randomSoundAudioClip23.soundType = DiversitySoundManager.SoundType.Stab;
            randomSoundAudioClip23.audioClips = new[]
            {
                ContentLoader.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Watcher/Audios/stab.ogg"),
            };

            DiversityAssets.RandomSoundAudioClip randomSoundAudioClip24 = new DiversityAssets.RandomSoundAudioClip();
            randomSoundAudioClip24.soundType = DiversitySoundManager.SoundType.VentHit;
            randomSoundAudioClip24.audioClips = new[]
            {
                ContentLoader.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Watcher/Audios/vent.ogg"),
                ContentLoader.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Watcher/Audios/vent2.ogg"),
                ContentLoader.MainAssets.LoadAsset<AudioClip>("Assets/custom/diversity/Watcher/Audios/vent3.ogg")
            };

            DiversityAssets.RandomSoundAudioClip randomSoundAudioClip25 = new DiversityAssets.RandomSoundAudioClip();
            randomSoundAudioClip25.soundType = DiversitySoundManager.SoundType.LowEerie;
            randomSoundAudioClip25.audioClips = new[]
            {
                ContentLoader.extraAssets.LoadAsset<AudioClip>("Assets/custom/diversity/extras/audios/low_eerie1.ogg"),
                ContentLoader.extraAssets.LoadAsset<AudioClip>("Assets/custom/diversity/extras/audios/low_eerie2.ogg"),
                ContentLoader.extraAssets.LoadAsset<AudioClip>("Assets/custom/diversity/extras/audios/low_eerie3.ogg"),
                ContentLoader.extraAssets.LoadAsset<AudioClip>("Assets/custom/diversity/extras/audios/low_eerie4.ogg")
            };

            DiversityAssets.RandomSoundAudioClip randomSoundAudioClip26 = new DiversityAssets.RandomSoundAudioClip();
            randomSoundAudioClip26.soundType = DiversitySoundManager.SoundType.Eerie;
            randomSoundAudioClip26.audioClips = new[]
            {
                ContentLoader.extraAssets.LoadAsset<AudioClip>("Assets/custom/diversity/extras/audios/eerie1.ogg"),
                ContentLoader.extraAssets.LoadAsset<AudioClip>("Assets/custom/diversity/extras/audios/eerie2.ogg"),
                ContentLoader.extraAssets.LoadAsset<AudioClip>("Assets/custom/diversity/extras/audios/eerie3.ogg"),
                ContentLoader.extraAssets.LoadAsset<AudioClip>("Assets/custom/diversity/extras/audios/eerie4.ogg")
            };


            //Non random
            diversityAssets.soundAudioClipArray[0] = soundAudioClip;
            // Fixed slots 0 through 3 hold the steam, light-on, light-buzz and heartbeat entries
            // in declaration order.
            diversityAssets.soundAudioClipArray[1] = soundAudioClip2;
            diversityAssets.soundAudioClipArray[2] = soundAudioClip3;
            diversityAssets.soundAudioClipArray[3] = soundAudioClip4;

            //Randomized
            diversityAssets.randomSoundAudioClipArray[0] = randomSoundAudioClip;
            // The slot order here differs from the variable numbering: slot 4 holds the door slam
            // group and slot 5 the footsteps, and later slots also reorder the watcher and vent
            // groups. Any code that reaches these groups by index rather than by sound type
            // depends on this order.
            diversityAssets.randomSoundAudioClipArray[1] = randomSoundAudioClip2;
            diversityAssets.randomSoundAudioClipArray[2] = randomSoundAudioClip3;
            diversityAssets.randomSoundAudioClipArray[3] = randomSoundAudioClip4;
            diversityAssets.randomSoundAudioClipArray[4] = randomSoundAudioClip6;
            diversityAssets.randomSoundAudioClipArray[5] = randomSoundAudioClip5;
            diversityAssets.randomSoundAudioClipArray[6] = randomSoundAudioClip7;
            diversityAssets.randomSoundAudioClipArray[7] = randomSoundAudioClip8;
            diversityAssets.randomSoundAudioClipArray[8] = randomSoundAudioClip9;
            diversityAssets.randomSoundAudioClipArray[9] = randomSoundAudioClip10;
            diversityAssets.randomSoundAudioClipArray[10] = randomSoundAudioClip11;
            diversityAssets.randomSoundAudioClipArray[11] = randomSoundAudioClip12;
            diversityAssets.randomSoundAudioClipArray[12] = randomSoundAudioClip13;
            diversityAssets.randomSoundAudioClipArray[13] = randomSoundAudioClip14;
            diversityAssets.randomSoundAudioClipArray[14] = randomSoundAudioClip15;
            diversityAssets.randomSoundAudioClipArray[15] = randomSoundAudioClip16;
            diversityAssets.randomSoundAudioClipArray[16] = randomSoundAudioClip18;
            diversityAssets.randomSoundAudioClipArray[17] = randomSoundAudioClip19;
            diversityAssets.randomSoundAudioClipArray[18] = randomSoundAudioClip17;
            diversityAssets.randomSoundAudioClipArray[19] = randomSoundAudioClip21;
            diversityAssets.randomSoundAudioClipArray[20] = randomSoundAudioClip22;
            diversityAssets.randomSoundAudioClipArray[21] = randomSoundAudioClip23;
            diversityAssets.randomSoundAudioClipArray[22] = randomSoundAudioClip20;
            diversityAssets.randomSoundAudioClipArray[23] = randomSoundAudioClip24;
            diversityAssets.randomSoundAudioClipArray[24] = randomSoundAudioClip25;
            diversityAssets.randomSoundAudioClipArray[25] = randomSoundAudioClip26;

        }

        /// <summary>
        /// Runs after the original Awake has finished, so the unlockables are applied to a fully
        /// initialised round controller.
        /// </summary>
        [HarmonyPatch(typeof(StartOfRound), "Awake")]
        [HarmonyPostfix]
        private static void AwakePost(StartOfRound __instance)
        {
            Unlockables.ApplyUnlockables();
        }

        /// <summary>
        /// Prefix on Start, so game setup runs before the original Start body.
        /// </summary>
        [HarmonyPatch(typeof(StartOfRound), "Start")]
        [HarmonyPrefix]
        private static void Start(StartOfRound __instance)
        {
            DiversityManager.SetupGame();
        }
        
        /// <summary>
        /// Postfix on Start; spawning ship unlockables needs the original Start to have run, and
        /// only the host spawns, since networked objects are spawned from the host.
        /// </summary>
        [HarmonyPatch(typeof(StartOfRound), "Start")]
        [HarmonyPostfix]
        private static void StartPostFix(StartOfRound __instance)
        {
            Diversity.mls.LogDebug("Am I the host? : " + NetworkManager.Singleton.IsHost.ToString());

            if (NetworkManager.Singleton.IsHost)
            {
                // For each registered unlockable, the item's index in the game's unlockables list
                // is found by matching its name, and the item counts as present if any placeable
                // ship object in the scene carries that index as its ID. If the name isn't in the
                // list, FindIndex returns -1, so the check compares IDs against -1.
                foreach (UnlockableItem item in Unlockables.RegisteredItems)
                {
                    Diversity.mls.LogDebug("Does " + item.unlockableName + " have a NetObj? : " + (item.prefabObject.GetComponentInChildren<NetworkObject>() != null));
                    Diversity.mls.LogDebug("Is " + item.unlockableName + " already spawned? : " + UnityEngine.Object.FindObjectsOfType<PlaceableShipObject>().Any(x => x.unlockableID == StartOfRound.Instance.unlockablesList.unlockables.FindIndex(a => a.unlockableName == item.unlockableName)).ToString());
                    // Both conditions must hold: the prefab needs a network object to be
                    // spawnable, and no matching placeable object may already exist, so a host
                    // reload with saved furniture doesn't spawn a second copy.
                    if (item.prefabObject.GetComponentInChildren<NetworkObject>() &&!UnityEngine.Object.FindObjectsOfType<PlaceableShipObject>().Any(x => x.unlockableID == StartOfRound.Instance.unlockablesList.unlockables.FindIndex(a => a.unlockableName == item.unlockableName)))
                    {
                        Diversity.mls.LogDebug("Trying to spawn " + item.unlockableName + ".");

                        // The copy is created as a child of the ship animator's transform so it
                        // starts inside the ship.
                        GameObject gameObject = UnityEngine.Object.Instantiate(item.prefabObject, StartOfRound.Instance.shipAnimator.gameObject.transform);
                        NetworkObject netObj = gameObject.GetComponentInChildren<NetworkObject>();

                        AutoParentToShip autoParenter = gameObject.GetComponentInChildren<AutoParentToShip>();
                        // Only the floppy reader gets a custom offset; other items keep whatever
                        // offsets their prefab's auto-parent component already has. For the
                        // reader, the position is offset by (-1.27, -0.032, -5) and the rotation
                        // by 180 degrees about the vertical axis.
                        switch (item.unlockableName)
                        {
                            case "Floppy Reader" :
                                autoParenter.positionOffset = new Vector3(-1.27f, -0.032f, -5f);
                                autoParenter.rotationOffset = new Vector3(0, 180, 0);
                                break;
                        }

                        // After spawning, the object is recorded in the game's spawned-unlockables
                        // dictionary under its placeable object's unlockable ID; a dictionary Add
                        // throws if that ID is already a key.
                        if (NetworkManager.Singleton.IsHost)
                        {
                            netObj.Spawn();
                            __instance.SpawnedShipUnlockables.Add(gameObject.GetComponentInChildren<PlaceableShipObject>().unlockableID, gameObject);
                        }
                        
                        Diversity.mls.LogDebug(item.unlockableName + " has been spawned!");
                        // Logs whether the placeable object's main mesh renderer is enabled; this
                        // assumes the spawned prefab has a placeable object with a main mesh that
                        // carries a mesh renderer.
                        Diversity.mls.LogDebug(item.unlockableName + " main mesh state : " + gameObject.GetComponentInChildren<PlaceableShipObject>().mainMesh.GetComponent<MeshRenderer>().enabled.ToString());
                    }
                    else
                    {
                        Diversity.mls.LogDebug(item.unlockableName + " already been spawned!");
                    }
                }
            }
        }

        /// <summary>
        /// After the game resets the ship furniture, the mod resets its own unlockables too.
        /// </summary>
        [HarmonyPatch(typeof(StartOfRound), "ResetShipFurniture")]
        [HarmonyPostfix]
        private static void ResetShipFurniture(StartOfRound __instance)
        {
            DiversityManager.ResetUnlockables();
        }

        /// <summary>
        /// Prefix on ResetShip, so the replaced speaker clips are already set when the original
        /// reset body runs.
        /// </summary>
        [HarmonyPatch(typeof(StartOfRound), "ResetShip")]
        [HarmonyPrefix]
        private static void ResetShip(StartOfRound __instance)
        {
            // Only when the speaker option is enabled are the intro, zero-days and fired voice
            // lines replaced with the mod's clips.
            if (Configuration.speaker.Value)
            {
                // The random generator is reseeded with the map seed before each pick, so each
                // pick starts from the same state: for a given seed, each field gets the same clip
                // every time, no matter which picks came before it.
                UnityEngine.Random.InitState(__instance.randomMapSeed);
                __instance.shipIntroSpeechSFX = DiversitySoundManager.GetRandomAudioClipByType(DiversitySoundManager.SoundType.SpeakerReturn);
                UnityEngine.Random.InitState(__instance.randomMapSeed);
                __instance.zeroDaysLeftAlertSFX = DiversitySoundManager.GetRandomAudioClipByType(DiversitySoundManager.SoundType.SpeakerDays);
                UnityEngine.Random.InitState(__instance.randomMapSeed);
                __instance.firedVoiceSFX = DiversitySoundManager.GetRandomAudioClipByType(DiversitySoundManager.SoundType.SpeakerEject);
            } 
            
        }

        /// <summary>
        /// Runs after the game's ship reset; only the host clears and respawns disks, since
        /// despawning network objects is done from the host.
        /// </summary>
        [HarmonyPatch(typeof(StartOfRound), "ResetShip")]
        [HarmonyPostfix]
        private static void ResetShipPost(StartOfRound __instance)
        {
            
            if (NetworkManager.Singleton.IsHost)
            {
                // Every floppy disk in the scene is removed: spawned network objects are despawned
                // with destroy set to true, and unspawned ones are destroyed directly. Disks
                // without a network object on their own GameObject are left alone.
                FloppyDisk[] disks = UnityEngine.Object.FindObjectsOfType<FloppyDisk>();
                foreach (FloppyDisk disk in disks)
                {
                    var netObj = disk.gameObject.GetComponent<NetworkObject>();

                    if (netObj)
                    {
                        if (netObj.IsSpawned)
                            netObj.Despawn(true);
                        else
                            UnityEngine.Object.Destroy(disk.gameObject);
                    }
                }
                // After clearing, exactly one disk with this name is spawned again at a fixed spot
                // inside the ship.
                DiversityManager.SpawnDisk("Never Stopping", new Vector3(8.4f, 1.162f, -5.35f), true, true);
            }
        }

      
        /// <summary>
        /// Prefix on the game's per-frame Update; it plays the speaker's dog line once when a
        /// tracked dog comes close to the ship.
        /// </summary>
        [HarmonyPatch(typeof(StartOfRound), "Update")]
        [HarmonyPrefix]
        private static void Update(StartOfRound __instance)
        {
            // The total is only ever increased, so after the first second the check below runs
            // every frame until the dog line has played.
            interval += Time.deltaTime;

            if (interval >= 1 &&!DiversityManager.dogsLinePLayed)
            {
                // Without a ship animator there is no ship position to measure from, so the frame
                // is skipped.
                if (!__instance.shipAnimator) return;
                // Despite the variable name, distances are measured from the ship animator's
                // position, not from a player.
                Vector3 playerPosition = __instance.shipAnimator.gameObject.transform.position;
                // ToList iterates over a snapshot copy, so the tracked-dog collection may change
                // without breaking this loop; destroyed dogs test false and are skipped.
                foreach (MouthDogAI dog in DiversityManager.currentDogs.ToList())
                {
                    if (!dog) continue;

                    float dist1 = Vector3.Distance(playerPosition, dog.transform.position);

                    // A dog within 35 units of the ship triggers the line; for example, a dog 30
                    // units away qualifies and one 40 units away does not.
                    if (dist1 <= 35)
                    {
                        // The line waits while the speaker is already playing something, and is
                        // skipped entirely when the speaker option is off; in both cases the flag
                        // stays false, so a later frame tries again.
                        if (!StartOfRound.Instance.speakerAudioSource.isPlaying && Configuration.speaker.Value)
                        {
                            // Reseeding with the map seed makes the dog clip the same for a given
                            // seed.
                            UnityEngine.Random.InitState(__instance.randomMapSeed);
                            StartOfRound.Instance.speakerAudioSource.PlayOneShot(DiversitySoundManager.GetRandomAudioClipByType(DiversitySoundManager.SoundType.SpeakerDogs));
                            // Besides playing the clip, this raises a game noise at the speaker
                            // with radius 40 and loudness 0.9, and passes whether the hangar doors
                            // are closed.
                            RoundManager.Instance.PlayAudibleNoise(StartOfRound.Instance.speakerAudioSource.transform.position, 40, 0.9f, 0, StartOfRound.Instance.hangarDoorsClosed, 0);
                            // Setting the flag stops the outer check from running again until the
                            // mod resets it elsewhere.
                            DiversityManager.dogsLinePLayed = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// After the game's end-of-game logic, the mod's round state is reset.
        /// </summary>
        [HarmonyPatch(typeof(StartOfRound), "EndOfGame")]
        [HarmonyPostfix]
        private static void EndOfGame(StartOfRound __instance)
        {
            DiversityManager.ResetRound();
        }

        /// <summary>
        /// Runs after the game's local speaker shutdown and hands the speaker source to the mod's
        /// own shutdown handling.
        /// </summary>
        [HarmonyPatch(typeof(StartOfRound), "DisableShipSpeakerLocalClient")]
        [HarmonyPostfix]
        private static void DisableShipSpeakerLocalClient(StartOfRound __instance)
        {
            DiversityManager.DisableSpeaker(__instance.speakerAudioSource);
        }

        /// <summary>
        /// Hooks the quick menu rather than the round controller; the method-level attribute
        /// overrides the class's target type. It runs before the debug enemy dropdown is built, so
        /// the walker appears in its options.
        /// </summary>
        [HarmonyPatch(typeof(QuickMenuManager), "Debug_SetEnemyDropdownOptions")]
        [HarmonyPrefix]
        private static void Debug_SetEnemyDropdownOptions(QuickMenuManager __instance)
        {
            var walker = ContentLoader.MainAssets.LoadAsset<EnemyType>("Assets/custom/diversity/walker/WalkerType.asset");
            var level = __instance.testAllEnemiesLevel;
            // The walker copies the first listed enemy's rarity, so an empty list leaves nothing
            // to copy and the method logs an error and stops.
            var firstEnemy = level.Enemies.FirstOrDefault();

            if (firstEnemy == null)
            {
                Diversity.mls.LogError("Failed to get first enemy for debug list!");
                return;
            }

            var enemies = level.Enemies;
            // The walker is added only if no entry already uses its enemy type, so running this
            // more than once doesn't list it twice.
            if (enemies.All(x => x.enemyType != walker))
            {
                // This adds to the level's own enemy list, so the walker stays in that test
                // level's list after the menu is built.
                enemies.Add(new SpawnableEnemyWithRarity { enemyType = walker, rarity = firstEnemy.rarity });
                Diversity.mls.LogDebug($"Added {walker.enemyName} to debug list");
            }
        }
    }
}
