using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DiversityDungeonGen;
using DiversityRemastered.Items;
using DiversityRemastered.Misc;
using DiversityRemastered.Player;
using DiversityRemastered.ScriptableObjects;
using GameNetcodeStuff;
using GraphicsAPI.CustomPostProcessing;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.UI;

namespace DiversityRemastered
{
    /// <summary>
    /// Shared state of the plug-in: the screen effects and their target values, the blink, the HUD
    /// prompts, the places the players are sent to and the lists the monsters read.
    /// </summary>
    public static class DiversityManager
    {
        // Effect targets, eased or applied by HUDManagerRevamp every frame.
        public static float sinkingIntensity = 0f;
        public static float hauntedIntensity = 0f;
        public static float shakeIntensity = 0f;
        public static float staticIntensity = 0f;

        // Blink state. blinkingTime rises to 1 while blinking and falls back to 0 after.
        public static bool blinking = false;
        public static float blinkingTime = 0f;
        public static float closedIntensity = 0f;

        public static FullScreenCustomPass fullscreenPass;
        public static FullScreenCustomPass fullscreenPass2;
        public static FullScreenCustomPass cameraFSPass;
        public static FullScreenCustomPass eyeFSPass;
        public static FullScreenCustomPass walkerFSPass;

        public static Volume haunted;
        public static Volume black;

        public static TextMeshProUGUI tipText;
        public static Image holderBar;
        public static Image clickBar;

        // The places the players are sent to, set up by SetupGame.
        public static AudioSource ambience;
        public static AudioSource mazeAudio;
        public static DungeonTile startTile;
        public static GameObject walkerDoor;
        public static Transform brackenSpawn;

        public static List<Animator> brackenLights = new List<Animator>();
        public static List<Animator> affectedLights = new List<Animator>();
        public static List<RadarBoosterItem> radarBoosters = new List<RadarBoosterItem>();
        public static List<PullObjects> currentBlobs = new List<PullObjects>();
        public static List<MouthDogAI> currentDogs = new List<MouthDogAI>();
        public static List<GameObject> steamSounds = new List<GameObject>();
        public static List<GameObject> lightBuzz = new List<GameObject>();

        public static int angerMax = 3;
        public static bool dogsLinePLayed = false;
        public static bool playersHidden = false;

        /// <summary>
        /// Runs before the ship's Start. Builds the effects and the HUD prompts, then adds the
        /// per-player and HUD components.
        /// </summary>
        public static void SetupGame()
        {
            Diversity.mls.LogDebug("Setting up the game...");

            // Full-screen passes from the post-processing library, each with its own copy of the
            // bundle material so the values set during a session don't stay on the asset.
            fullscreenPass = CreatePass("Sinking", true);
            fullscreenPass2 = CreatePass("Glitch", true);
            cameraFSPass = CreatePass("Camera", false);
            eyeFSPass = CreatePass("Blink", true);
            walkerFSPass = CreatePass("Stain", false);

            GameObject volumes = new GameObject("DiversityVolumes");
            haunted = volumes.AddComponent<Volume>();
            haunted.isGlobal = true;
            haunted.weight = 0f;
            haunted.sharedProfile = ContentLoader.MainAssets.LoadAsset<VolumeProfile>("Assets/custom/diversity/volumes/Haunted.asset");
            black = volumes.AddComponent<Volume>();
            black.isGlobal = true;
            black.weight = 0f;
            black.sharedProfile = ContentLoader.MainAssets.LoadAsset<VolumeProfile>("Assets/custom/diversity/volumes/Black.asset");
            Diversity.mls.LogDebug("Effects are setup!");

            // Tip text and click bars, hidden until a player looks at something to break out of.
            GameObject hud = Object.Instantiate(ContentLoader.MainAssets.LoadAsset<GameObject>("Assets/custom/diversity/hud/DiversityHUD.prefab"), HUDManager.Instance.transform);
            tipText = hud.transform.Find("TipText").GetComponent<TextMeshProUGUI>();
            holderBar = hud.transform.Find("HolderBar").GetComponent<Image>();
            clickBar = hud.transform.Find("HolderBar/ClickBar").GetComponent<Image>();
            tipText.enabled = false;
            holderBar.enabled = false;
            clickBar.enabled = false;

            if (!HUDManager.Instance.gameObject.GetComponent<HUDManagerRevamp>())
            {
                HUDManager.Instance.gameObject.AddComponent<HUDManagerRevamp>();
                Diversity.mls.LogDebug("Added HUDManagerRevamp!");
            }

            foreach (PlayerControllerB player in StartOfRound.Instance.allPlayerScripts)
            {
                if (player != null && !player.gameObject.GetComponent<PlayerRevamp>())
                {
                    player.gameObject.AddComponent<PlayerRevamp>();
                    Diversity.mls.LogDebug($"Added PlayerRevamp to: {player.gameObject.name}");
                }
            }

            // The maze sits far below the map and is built from the bundle's tiles, seeded by the map
            // seed so every client builds the same one. The walker door sends players to its start.
            if (DiversityDungeonGen.DiversityDungeonGen.Instance == null)
                new GameObject("DiversityDungeonGen").AddComponent<DiversityDungeonGen.DiversityDungeonGen>();
            DiversityDungeonGen.DiversityDungeonGen.Instance.tiles = new[] { "Corridor", "Corner", "Junction", "Exit" }.Select(x => ContentLoader.MainAssets.LoadAsset<GameObject>($"Assets/custom/diversity/maze/{x}.prefab")).ToArray();
            startTile = Object.Instantiate(ContentLoader.MainAssets.LoadAsset<GameObject>("Assets/custom/diversity/maze/Start.prefab"), new Vector3(-300f, -300f, 0f), Quaternion.identity).GetComponent<DungeonTile>();
            DiversityDungeonGen.DiversityDungeonGen.Instance.GenerateDungeon(StartOfRound.Instance.randomMapSeed, startTile, 40);
            mazeAudio = startTile.GetComponent<AudioSource>();

            // The bracken room sits far below the map; the bracken's kidnap sends players to its spawn point.
            Transform brackenRoom = Object.Instantiate(ContentLoader.MainAssets.LoadAsset<GameObject>("Assets/custom/diversity/bracken/rooms/BrackenRoom.prefab"), new Vector3(300f, -600f, 300f), Quaternion.identity).transform;
            brackenSpawn = brackenRoom.Find("SpawnPoint");
            ambience = brackenRoom.Find("Ambience").GetComponent<AudioSource>();
            steamSounds = brackenRoom.Find("Steam").Cast<Transform>().Select(x => x.gameObject).ToList();
            lightBuzz = brackenRoom.Find("LightBuzz").Cast<Transform>().Select(x => x.gameObject).ToList();

            // DiversityAIManager's Awake (StartOfRound's Awake) has dropped every level weight by now.
            if (Configuration.watcher.Value)
            {
                DiversityEnemy watcher = ContentLoader.MainAssets.LoadAsset<DiversityEnemy>("Assets/custom/diversity/Watcher/WatcherEnemy.asset");
                foreach (SelectableLevel level in StartOfRound.Instance.levels)
                    DiversityAIManager.AddEnemyToLevel(watcher, level, 20);
            }

            // The walker joins each moon's inside enemies once, with the rarity of the list's first enemy.
            if (Configuration.walker.Value)
            {
                EnemyType walker = ContentLoader.MainAssets.LoadAsset<EnemyType>("Assets/custom/diversity/walker/WalkerType.asset");
                foreach (SelectableLevel level in StartOfRound.Instance.levels)
                {
                    SpawnableEnemyWithRarity firstEnemy = level.Enemies.FirstOrDefault();
                    if (firstEnemy != null && level.Enemies.All(x => x.enemyType != walker))
                        level.Enemies.Add(new SpawnableEnemyWithRarity { enemyType = walker, rarity = firstEnemy.rarity });
                }
            }

            Diversity.mls.LogDebug("Game is setup!");
        }

        private static FullScreenCustomPass CreatePass(string name, bool enabled)
        {
            Material material = new Material(ContentLoader.MainAssets.LoadAsset<Material>($"Assets/custom/diversity/shaders/{name}.mat"));
            PostProcess postProcess = new PostProcess(name, material) { InjectionType = InjectionType.AfterPostProcess, Enabled = enabled };
            return CustomPostProcessingManager.Instance.AddPostProcess(postProcess);
        }

        /// <summary>
        /// Spawns the named disk from the bundle as a network object. A disk in the ship takes the
        /// position in the ship's space and is parented to it, as the game does for its own items.
        /// </summary>
        public static FloppyDisk SpawnDisk(string name, Vector3 position, bool isInShipRoom = false, bool isInElevator = false)
        {
            GameObject prefab = ContentLoader.MainAssets.LoadAsset<GameObject>($"Assets/custom/diversity/floppy/disks/{name}.prefab");
            if (prefab == null)
            {
                Diversity.mls.LogError($"Disk {name} was not found!");
                return null;
            }

            GameObject gameObject;
            if (isInElevator)
            {
                Transform ship = StartOfRound.Instance.elevatorTransform;
                gameObject = Object.Instantiate(prefab, ship.TransformPoint(position), Quaternion.identity, ship);
            }
            else
            {
                gameObject = Object.Instantiate(prefab, position, Quaternion.identity);
            }

            FloppyDisk disk = gameObject.GetComponent<FloppyDisk>();
            disk.isInShipRoom = isInShipRoom;
            disk.isInElevator = isInElevator;
            gameObject.GetComponent<NetworkObject>().Spawn();
            Diversity.mls.LogDebug($"Spawned disk {name} at {gameObject.transform.position}");
            return disk;
        }

        /// <summary>
        /// Closes the eyes and opens them again once they are fully shut. HUDManagerRevamp moves
        /// blinkingTime toward 1 while blinking and back to 0 after.
        /// </summary>
        public static IEnumerator Blink()
        {
            blinking = true;
            yield return new WaitUntil(() => blinkingTime == 1f);
            blinking = false;
        }

        /// <summary>
        /// Shows or hides the models of the other controlled players for the local player.
        /// </summary>
        public static void TogglePlayers(bool on)
        {
            playersHidden = !on;
            foreach (PlayerControllerB player in StartOfRound.Instance.allPlayerScripts)
            {
                if (player == null || player == StartOfRound.Instance.localPlayerController || !player.isPlayerControlled)
                    continue;

                player.transform.Find("ScavengerModel").gameObject.SetActive(on);
                player.transform.Find("PlayerPhysicsBox").gameObject.SetActive(on);
            }
        }

        /// <summary>
        /// The game's HUD, ambience and helmet, taken away in the stairs and given back on leaving.
        /// </summary>
        public static void ToggleEffects(bool on)
        {
            HUDManager.Instance.HideHUD(!on);
            SoundManager.Instance.ambienceAudio.gameObject.SetActive(on);
            SoundManager.Instance.ambienceAudioNonDiagetic.gameObject.SetActive(on);
            StartOfRound.Instance.localPlayerController.localVisor.Find("ScavengerHelmet").gameObject.SetActive(on);
        }

        /// <summary>
        /// Shows the walker door in front of the local player during a hallucination, and hides it
        /// after.
        /// </summary>
        public static void ToggleWalkerDoor(bool on)
        {
            if (walkerDoor == null)
                walkerDoor = Object.Instantiate(ContentLoader.MainAssets.LoadAsset<GameObject>("Assets/custom/diversity/walker/WalkerDoor.prefab"));

            if (on)
            {
                Transform player = StartOfRound.Instance.localPlayerController.transform;
                walkerDoor.transform.position = player.position + player.forward * 3f;
                walkerDoor.transform.LookAt(player.position);
            }
            walkerDoor.SetActive(on);
        }

        public static void DisableSpeaker(AudioSource speaker)
        {
            if (!Configuration.speaker.Value)
                return;

            speaker.PlayOneShot(DiversitySoundManager.GetRandomAudioClipByType(DiversitySoundManager.SoundType.SpeakerShutOff));
        }

        /// <summary>
        /// End of round: the lists of the level's things and the manager's enemies are cleared and
        /// every player is reset.
        /// </summary>
        public static void ResetRound()
        {
            brackenLights.Clear();
            affectedLights.Clear();
            currentBlobs.Clear();
            currentDogs.Clear();
            dogsLinePLayed = false;
            DiversityAIManager.Instance.ClearEnemies();

            foreach (PlayerControllerB player in StartOfRound.Instance.allPlayerScripts)
            {
                if (player == null)
                    continue;

                PlayerRevamp playerRevamp = player.gameObject.GetComponent<PlayerRevamp>();
                if (playerRevamp)
                    playerRevamp.ResetPlayer();
            }
            Diversity.mls.LogDebug("Round has been reset!");
        }

        /// <summary>
        /// Ship furniture reset: the readers lose the data they have loaded.
        /// </summary>
        public static void ResetUnlockables()
        {
            foreach (FloppyReader reader in Object.FindObjectsOfType<FloppyReader>())
            {
                reader.dataLoaded.Clear();
            }
            Diversity.mls.LogDebug("Unlockables have been reset!");
        }
    }
}
