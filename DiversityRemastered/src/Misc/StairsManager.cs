/*
 * Runs a looping stairwell for one local player. Each floor change uses seeds derived from the
 * round's map seed to choose the layout, props, blood anomalies and jumpscares, and scales moss,
 * static, redness and movement slowdown with the floor number. Start fixes the per-run floor
 * thresholds and the disk floor. StairTeleporter changes floor and goingUp and then calls
 * SetFloor, while Update drives the light, the looping audio, the ambience timers and the periodic
 * random effects. Many steps reseed UnityEngine.Random, so the same seeds and floor reproduce the
 * same contents, and the shared DiversityManager effects are undone once the player dies or
 * hasLeft is set.
 */
using System.Collections;
using System.Linq;
using DiversityRemastered.Items;
using GameNetcodeStuff;
using LCCutscene;
using Unity.Netcode;
using UnityEngine;
using Random = UnityEngine.Random;

namespace DiversityRemastered.Misc
{
    public class StairsManager : MonoBehaviour
    {
        /// <summary>
        /// Current floor number, starting at 1. StairTeleporter adds its offsetFloor to it before
        /// calling SetFloor.
        /// </summary>
        public int floor = 1;

        private bool settingFloor;
        private bool doingStatic;
        private bool doingFlickering;
        public bool hasLeft;
        private bool lightSetUp;
        public bool goingUp;
        /// <summary>
        /// The player running this sequence. Update, SetFloor and DoStairsInterval return early
        /// while it is unset.
        /// </summary>
        public PlayerControllerB player = null;
        /// <summary>
        /// Set once the shared camera, HUD, audio and movement effects have been restored after
        /// death or leaving. From then on Update stops before its player logic.
        /// </summary>
        private bool playerReset;

        public Transform startPosition;
        public float stairInterval = 4f;

        /// <summary>
        /// Seconds since the last DoStairsInterval. Update compares it with stairInterval.
        /// </summary>
        private float stairCurrentInterval;

        public GameObject escapeDoor;
        public bool started;
        public GameObject light;
        public GameObject helmetContainer;
        public AudioSource mainSource;
        public AudioSource lowAmbienceSource;
        public AudioSource midAmbienceSource;
        public AudioSource highAmbienceSource;
        public AudioSource shortAmbienceSource;
        public AudioSource rumbleSource;
        public AudioSource sfxSource;
        public AudioClip mainAmbience;

        public AudioClip[] lowAmbience = new AudioClip[1];
        public AudioClip[] midAmbience = new AudioClip[3];
        public AudioClip[] highAmbience = new AudioClip[1];
        public AudioClip[] shortAmbience = new AudioClip[3];
        public AudioClip[] rumbleSounds = new AudioClip[2];
        public AudioClip[] sfxSounds = new AudioClip[2];

        public MeshRenderer[] meshes;
        public GameObject[] bloodAnomalies;
        public GameObject[] paintingAnomalies;
        public GameObject[] stairLayouts;
        public GameObject[] randomObjects;

        /// <summary>
        /// The Base gaps come from ambienceLevel in SetAmbienceIntervals, the Random ones add
        /// jitter in SetRandomAmbienceIntervals, and the Current ones count silent time in
        /// TryPlayingAmbiences.
        /// </summary>
        private float lowBaseInterval;
        private float lowRandomInterval;
        private float lowBaseCurrentInterval;

        private float midBaseInterval;
        private float midRandomInterval;
        private float midBaseCurrentInterval;

        private float highBaseInterval;
        private float highRandomInterval;
        private float highBaseCurrentInterval;

        private float shortBaseInterval;
        private float shortRandomInterval;
        private float shortBaseCurrentInterval;

        /// <summary>
        /// floorSeed is stairSeed plus the map seed plus floor, so each floor of a run always has
        /// the same seed.
        /// </summary>
        private int floorSeed;
        private int stairSeed;

        /// <summary>
        /// Thresholds chosen once in Start. Jumpscares run from startFloor up to but not including
        /// maxFloor, ambience escalates at the three ambience floors, redness and slowdown begin at
        /// rednessThreshold, and the escape door shows at maxFloor.
        /// </summary>
        private int startFloor;
        private int lowAmbienceFloor;
        private int midAmbienceFloor;
        private int highAmbienceFloor;
        private int maxFloor;
        private int rednessThreshold;
        private float rednessAmount;

        private Material cameraMaterial;

        private bool rednessEnabled = false;
        private bool isMovementHindered = false;

        /// <summary>
        /// Ranges from 0 to 3. SetFloor sets it from the ambience floors and never lowers it, and
        /// it gates which ambience layers and interval effects can play.
        /// </summary>
        private int ambienceLevel;

        private float interval = 30f;

        public StairJumpscare stairJumpscare;
        public StairJumpscare wallJumpscare;
        public StairJumpscare walkerJumpscare;

        public GameObject eyes;

        public GameObject cutsceneObject;
        public Transform cutsceneTransform;
        public Animator cutsceneAnimator;

        public Transform eyeDiskPos;
        public FloppyDisk eyeDisk;
        /// <summary>
        /// Floor on which the disk is shown. It stays 999 when no floor passes the roll in Start.
        /// </summary>
        public int diskFloor = 999;

        private void Start()
        {
            // Seeding with the round's map seed gives every client the same stairSeed. Each
            // threshold below reseeds with its own offset, so the thresholds are drawn
            // independently but reproducibly.
            Random.InitState(StartOfRound.Instance.randomMapSeed);
            stairSeed = Random.Range(1, 1000000);

            Random.InitState(stairSeed + 8000);
            // Integer Random.Range excludes its max, so this draws 3 to 9. The multiplier is
            // clamped to 0.25–2 and the product truncated: 6 × 1.5 gives 9, and 3 × 0.25 = 0.75
            // becomes 0.
            startFloor = (int)(Random.Range(3, 10) * Mathf.Clamp(Configuration.stairsLengthMultiplier.Value, 0.25f, 2f));
            Random.InitState(stairSeed + 1000);
            lowAmbienceFloor = (int)(Random.Range(2, 6) * Mathf.Clamp(Configuration.stairsLengthMultiplier.Value, 0.25f, 2f));
            Random.InitState(stairSeed + 5000);
            // Range(7, 8) can only return 7, so this is 7 with multiplier 1 and 14 with multiplier
            // 2.
            midAmbienceFloor = (int)(Random.Range(7, 8) * Mathf.Clamp(Configuration.stairsLengthMultiplier.Value, 0.25f, 2f));
            Random.InitState(stairSeed + 10000);
            highAmbienceFloor = (int)(Random.Range(8, 12) * Mathf.Clamp(Configuration.stairsLengthMultiplier.Value, 0.25f, 2f));
            Random.InitState(stairSeed + 66600);
            rednessThreshold = (int)(Random.Range(13, 15) * Mathf.Clamp(Configuration.stairsLengthMultiplier.Value, 0.25f, 2f));
            Random.InitState(stairSeed + 99900);
            maxFloor = (int)(Random.Range(15, 30) * Mathf.Clamp(Configuration.stairsLengthMultiplier.Value, 0.25f, 2f));

            // Uses the same formula as SetFloor, so the starting floor's seed matches what
            // SetFloor would compute.
            floorSeed = stairSeed + StartOfRound.Instance.randomMapSeed + floor;

            cameraMaterial = DiversityManager.cameraFSPass.fullscreenPassMaterial;

            mainSource.clip =
                ContentLoader.MainAssets.LoadAsset<AudioClip>(
                    "Assets/custom/diversity/Stairs/Audios/Main Ambience/main.ogg");

            lowAmbience[0] =
                ContentLoader.MainAssets.LoadAsset<AudioClip>(
                    "Assets/custom/diversity/Stairs/Audios/Low Ambience/low1.ogg");

            midAmbience[0] =
                ContentLoader.MainAssets.LoadAsset<AudioClip>(
                    "Assets/custom/diversity/Stairs/Audios/Mid Ambience/mid1.ogg");
            midAmbience[1] =
                ContentLoader.MainAssets.LoadAsset<AudioClip>(
                    "Assets/custom/diversity/Stairs/Audios/Mid Ambience/mid2.ogg");
            midAmbience[2] =
                ContentLoader.MainAssets.LoadAsset<AudioClip>(
                    "Assets/custom/diversity/Stairs/Audios/Mid Ambience/mid3.ogg");

            highAmbience[0] =
                ContentLoader.MainAssets.LoadAsset<AudioClip>(
                    "Assets/custom/diversity/Stairs/Audios/High Ambience/high1.ogg");

            shortAmbience[0] =
                ContentLoader.MainAssets.LoadAsset<AudioClip>(
                    "Assets/custom/diversity/Stairs/Audios/Short Ambience/short1.ogg");
            shortAmbience[1] =
                ContentLoader.MainAssets.LoadAsset<AudioClip>(
                    "Assets/custom/diversity/Stairs/Audios/Short Ambience/short2.ogg");
            shortAmbience[2] =
                ContentLoader.MainAssets.LoadAsset<AudioClip>(
                    "Assets/custom/diversity/Stairs/Audios/Short Ambience/short3.ogg");

            rumbleSounds[0] =
                ContentLoader.MainAssets.LoadAsset<AudioClip>(
                    "Assets/custom/diversity/Stairs/Audios/Rumble/Rumble1.ogg");
            rumbleSounds[1] =
                ContentLoader.MainAssets.LoadAsset<AudioClip>(
                    "Assets/custom/diversity/Stairs/Audios/Rumble/Rumble2.ogg");


            // With ambienceLevel still 0, this gives base gaps of 10, 30, 20 and 55 seconds for
            // low, mid, high and short.
            SetAmbienceIntervals();

            if (!doingStatic)
            {
                SetStaticAmount();
            }

            // Only the owner spawns the disk. Other clients search for the spawned copy instead.
            if (StartOfRound.Instance.IsOwner)
            {
                eyeDisk = DiversityManager.SpawnDisk("Sub-12", eyeDiskPos.position, false, false);
            }
            else
            {
                StartCoroutine(WaitForDisk());
            }

            // Picks the first floor index whose offset-383 roll falls under that floor's capped
            // chance. The seeding matches SetStairsLayout's roll for the same floor. At i = 5 the
            // chance is 0.10–0.15, and from i = 28 it is the full 0.33 cap.
            for (int i = 0; i < maxFloor; i++)
            {
                float roll = RollChanceWithOffsetOnSetFloor(383, i);
                if (roll <= RollChanceBasedOnFloorSeedOnSetFloor(0.33f, i) && !(i > maxFloor))
                {
                    diskFloor = i;
                    break;
                }
            }
        }

        /// <summary>
        /// Polls every frame, for up to 15 seconds of real time, for a FloppyDisk whose name
        /// contains the disk's name. If none appears, eyeDisk is left as it was.
        /// </summary>
        public IEnumerator WaitForDisk()
        {
            float timeout = Time.realtimeSinceStartup + 15;

            // Wait until the object is found or the timeout is reached
            yield return new WaitUntil(() => FindObjectsOfType<FloppyDisk>().Any(x => x.gameObject.name.Contains("Sub-12")) || Time.realtimeSinceStartup >= timeout);

            // Check if the object was found
            if (FindObjectsOfType<FloppyDisk>().Any(x => x.gameObject.name.Contains("Sub-12")))
            {
                eyeDisk = FindObjectsOfType<FloppyDisk>().First(x => x.gameObject.name.Contains("Sub-12"));
                // A disk that is already carried or lies more than 10 units away is shown and
                // released, so this manager will not hide it per floor.
                if (eyeDisk.isPocketed || eyeDisk.playerHeldBy != null || Vector3.Distance(eyeDisk.transform.position, transform.position) > 10)
                {
                    eyeDisk.gameObject.SetActive(true);
                    eyeDisk = null;
                }
            }
        }

        private void OnDestroy()
        {
            // Only the owner spawned the disk, so only the owner despawns it. eyeDisk is already
            // null if a player has picked the disk up.
            if (StartOfRound.Instance.IsOwner)
            {
                if (eyeDisk)
                {
                    NetworkObject eyeDiskNetworkObj = eyeDisk.gameObject.GetComponentInChildren<NetworkObject>(true);
                    if (eyeDiskNetworkObj.IsSpawned) eyeDiskNetworkObj.Despawn();
                }
            }
        }

        private void Update()
        {
            // Once a player holds or pockets the disk, the reference is dropped, so the disk stays
            // visible and is no longer toggled by floor.
            if (eyeDisk)
            {
                if (eyeDisk.isPocketed || eyeDisk.playerHeldBy != null) eyeDisk = null;
            }

            // Runs before the player checks, so every client shows the disk only while on
            // diskFloor.
            if (floor == diskFloor)
            {
                if (eyeDisk) eyeDisk.gameObject.SetActive(true);
            }
            else
            {
                if (eyeDisk) eyeDisk.gameObject.SetActive(false);
            }

            // Everything below runs only for the local player's own sequence, and only until the
            // reset has happened.
            if (!player || playerReset) return;
            if (player != StartOfRound.Instance.localPlayerController) return;

            // On death or leaving, stops the ambience layers and restores, once, the shared shake,
            // camera pass, HUD, game ambience, helmet and movement.
            if (player.isPlayerDead || hasLeft)
            {
                lowAmbienceSource.Stop();
                midAmbienceSource.Stop();
                highAmbienceSource.Stop();
                shortAmbienceSource.Stop();
                rumbleSource.Stop();

                if (!playerReset)
                {
                    if (player == StartOfRound.Instance.localPlayerController)
                    {
                        DiversityManager.shakeIntensity = 0f;
                        DiversityManager.cameraFSPass.enabled = false;
                        HUDManager.Instance.HideHUD(false);
                        SoundManager.Instance.ambienceAudio.gameObject.SetActive(true);
                        SoundManager.Instance.ambienceAudioNonDiagetic.gameObject.SetActive(true);
                        helmetContainer.transform.Find("ScavengerHelmet").gameObject.SetActive(true);
                        rednessEnabled = false;

                        // The bool makes sure only the single hindrance added in SetFloor is
                        // removed from the player's counter.
                        if (isMovementHindered)
                        {
                            player.isMovementHindered -= 1;
                            player.hinderedMultiplier = 1f;
                            isMovementHindered = false;
                        }
                    }

                    playerReset = true;
                }
            }

            Light lightComp = light.GetComponent<Light>();

            // While flickering, Random.Range(-0.2, 1) clamps to 0 about one frame in six (0.2 of
            // its 1.2 span), blacking the light out. On other frames it scales up to 150.
            if (doingFlickering && !CutsceneManager.Instance.cutscenePlaying)
            {
                lightComp.intensity = Mathf.Clamp01(Random.Range(-0.2f, 1f)) * 150;
            }
            else if (CutsceneManager.Instance.cutscenePlaying)
            {
                lightComp.intensity = 50;
            }
            else
            {
                lightComp.intensity = 150;
            }

            // The main loop restarts whenever it finishes, as long as the player is alive and
            // still inside.
            if (!mainSource.isPlaying && !player.isPlayerDead && !hasLeft)
            {
                mainSource.Play();
            }
            else if (player.isPlayerDead || hasLeft)
            {
                mainSource.Stop();
            }

            // Timers, redness and interval effects run only after started is set and while the
            // player lives.
            if (!started || player.isPlayerDead) return;

            stairCurrentInterval += Time.deltaTime;
            // On the first started frame, the light is moved onto the helmet container. Its
            // intensity of 200 holds only for that frame, because the intensity logic above
            // overwrites it on every later frame.
            if (started && !lightSetUp)
            {
                lightSetUp = true;
                light.transform.SetParent(helmetContainer.transform);
                light.transform.localPosition = Vector3.zero;
                light.GetComponent<Light>().intensity = 200f;
            }

            // Each frame closes 2 × deltaTime of the remaining gap to the target, 0.8 or 0. At 60
            // fps that is about 3% per frame, an eased fade.
            if (rednessEnabled)
            {
                rednessAmount = Mathf.Lerp(rednessAmount, 0.8f, Time.deltaTime * 2f);
                cameraMaterial.SetFloat("_redness", rednessAmount);
            }
            else
            {
                rednessAmount = Mathf.Lerp(rednessAmount, 0f, Time.deltaTime * 2f);
                cameraMaterial.SetFloat("_redness", rednessAmount);
            }

            TryPlayingAmbiences();

            // Every stairInterval seconds (4 by default), the random effects in DoStairsInterval
            // get a chance to fire.
            if (stairCurrentInterval >= stairInterval)
            {
                stairCurrentInterval = 0f;
                DoStairsInterval();
            }
        }

        /// <summary>
        /// Applies the current floor's state and logs it. StairTeleporter calls it after changing
        /// floor. It does nothing before started, after the reset, or while the player is dead.
        /// </summary>
        public void SetFloor()
        {
            if (!player || playerReset) return;
            if (!started || player.isPlayerDead) return;

            settingFloor = true;
            // The jumpscare flags are cleared first, and set again from goingUp below when
            // jumpscares are allowed.
            stairJumpscare.triggered = false;
            wallJumpscare.triggered = false;
            walkerJumpscare.triggered = false;

            // Recomputed here because floor changed, and every roll below reseeds from it.
            floorSeed = stairSeed + StartOfRound.Instance.randomMapSeed + floor;
            // Later checks override earlier ones, so the highest threshold reached wins. With
            // thresholds 3, 7 and 9, floor 8 gives level 2.
            if (floor >= lowAmbienceFloor)
                ambienceLevel = 1;
            if (floor >= midAmbienceFloor)
                ambienceLevel = 2;
            if (floor >= highAmbienceFloor)
                ambienceLevel = 3;
            // Adds one movement hindrance with multiplier 1.1 on entering the red floors and
            // removes it below them. The bool keeps the player's counter from being raised twice.
            if (floor >= rednessThreshold)
            {
                rednessEnabled = true;
                if (!isMovementHindered)
                {
                    player.isMovementHindered += 1;
                    player.hinderedMultiplier = 1.1f;
                    isMovementHindered = true;
                }
            }
            else
            {
                rednessEnabled = false;
                if (isMovementHindered)
                {
                    player.isMovementHindered -= 1;
                    player.hinderedMultiplier = 1f;
                    isMovementHindered = false;
                }
            }

            SetMossAmount();
            SetStaticAmount();
            SetAmbienceIntervals();

            int jumpscaresAmount = 0;

            // Outside startFloor to maxFloor, the jumpscare objects keep whatever active state the
            // previous floor gave them, and only their triggered flags are cleared above.
            bool allowJumpscares = floor >= startFloor && floor < maxFloor;
            if (allowJumpscares)
            {
                // Each jumpscare has its own offset roll, but all three compare against the same
                // threshold, because RollChanceBasedOnFloorSeed reseeds with floorSeed on every
                // call. On floor 10, each appears when its roll is at most 0.15–0.2.
                float roll = RollChanceWithOffset(32);
                float jumpscareRoll1 = RollChanceWithOffset(82);
                float jumpscareRoll2 = RollChanceWithOffset(19);

                stairJumpscare.walker.SetActive(false);
                wallJumpscare.walker.SetActive(false);
                walkerJumpscare.walker.SetActive(false);

                if (roll <= RollChanceBasedOnFloorSeed(0.33f))
                {
                    stairJumpscare.gameObject.SetActive(true);
                    jumpscaresAmount++;
                }
                else
                {
                    stairJumpscare.gameObject.SetActive(false);
                }

                if (jumpscareRoll1 <= RollChanceBasedOnFloorSeed(0.33f))
                {
                    wallJumpscare.gameObject.SetActive(true);
                    jumpscaresAmount++;
                }
                else
                {
                    wallJumpscare.gameObject.SetActive(false);
                }

                if (jumpscareRoll2 <= RollChanceBasedOnFloorSeed(0.33f))
                {
                    walkerJumpscare.gameObject.SetActive(true);
                    jumpscaresAmount++;
                }
                else
                {
                    walkerJumpscare.gameObject.SetActive(false);
                }

                // When goingUp is set, all three jumpscares are marked triggered. Otherwise they
                // stay cleared.
                if (goingUp)
                {
                    stairJumpscare.triggered = true;
                    wallJumpscare.triggered = true;
                    walkerJumpscare.triggered = true;
                }
                else
                {
                    stairJumpscare.triggered = false;
                    wallJumpscare.triggered = false;
                    walkerJumpscare.triggered = false;
                }
            }

            // The name is used only in the debug log below.
            string ambienceLevelName = "None";
            if (ambienceLevel == 0)
            {
                ambienceLevelName = "None";
            }
            else if (ambienceLevel == 1)
            {
                ambienceLevelName = "Low";
            }
            else if (ambienceLevel == 2)
            {
                ambienceLevelName = "Mid";
            }
            else if (ambienceLevel >= 3)
            {
                ambienceLevelName = "High";
            }

            SetAnomalies();
            SetStairsLayout();
            SetStairsObjects();

            // The escape door is active only on exactly maxFloor.
            escapeDoor.SetActive(floor == maxFloor);

            Diversity.mls.LogDebug($"Current floor: {floor}");
            Diversity.mls.LogDebug($"Current floor seed: {floorSeed}");
            Diversity.mls.LogDebug($"Setting ambience level to: {ambienceLevelName}");
            Diversity.mls.LogDebug($"Setting redness to: {rednessEnabled}");
            Diversity.mls.LogDebug($"Setting player hindered to: {rednessEnabled}");
            Diversity.mls.LogDebug($"ignoring jumpscares: {!allowJumpscares}");
            Diversity.mls.LogDebug($"Setting jumpscare amount to: {jumpscaresAmount}");
            settingFloor = false;
        }

        /// <summary>
        /// Each layer's timer advances only while its source is silent, so the gap counts from the
        /// end of the last clip. Low and short start at level 1, mid at level 2 and high at level
        /// 3.
        /// </summary>
        private void TryPlayingAmbiences()
        {
            if (ambienceLevel >= 1)
            {
                if (!lowAmbienceSource.isPlaying)
                {
                    lowBaseCurrentInterval += Time.deltaTime;
                    if (lowBaseCurrentInterval >= lowRandomInterval)
                    {
                        lowBaseCurrentInterval = 0f;
                        // Clips within a layer are picked uniformly from its array.
                        var clip = lowAmbience[Random.Range(0, lowAmbience.Length)];
                        lowAmbienceSource.PlayOneShot(clip);
                    }
                }

                if (!shortAmbienceSource.isPlaying)
                {
                    shortBaseCurrentInterval += Time.deltaTime;
                    if (shortBaseCurrentInterval >= shortRandomInterval)
                    {
                        shortBaseCurrentInterval = 0f;
                        var clip = shortAmbience[Random.Range(0, shortAmbience.Length)];
                        shortAmbienceSource.PlayOneShot(clip);
                    }
                }
            }

            if (ambienceLevel >= 2)
            {
                if (!midAmbienceSource.isPlaying)
                {
                    midBaseCurrentInterval += Time.deltaTime;
                    if (midBaseCurrentInterval >= midRandomInterval)
                    {
                        midBaseCurrentInterval = 0f;
                        var clip = midAmbience[Random.Range(0, midAmbience.Length)];
                        midAmbienceSource.PlayOneShot(clip);
                    }
                }
            }

            if (ambienceLevel >= 3)
            {
                if (!highAmbienceSource.isPlaying)
                {
                    highBaseCurrentInterval += Time.deltaTime;
                    if (highBaseCurrentInterval >= highRandomInterval)
                    {
                        highBaseCurrentInterval = 0f;
                        var clip = highAmbience[Random.Range(0, highAmbience.Length)];
                        highAmbienceSource.PlayOneShot(clip);
                    }
                }
            }
        }

        /// <summary>
        /// Re-jitters the ambience gaps, then gives rumble, static and flicker each an independent
        /// 5% chance once ambience has started. A rumble also waits for the previous rumble to end.
        /// </summary>
        private void DoStairsInterval()
        {
            if (!player || playerReset) return;
            if (player != StartOfRound.Instance.localPlayerController) return;

            if (!started || player.isPlayerDead) return;

            Diversity.mls.LogMessage("DOING STAIRS INTERVAL!");

            SetRandomAmbienceIntervals();
            if (Random.value <= 0.05f && ambienceLevel >= 1 && !rumbleSource.isPlaying)
            {
                DoRumble();
            }

            if (Random.value <= 0.05f && ambienceLevel >= 1)
            {
                CreateStatic();
            }

            if (Random.value <= 0.05f && ambienceLevel >= 1)
            {
                Flicker();
            }
        }

        /// <summary>
        /// Each blood anomaly shows with chance floor / maxFloor: 25% on floor 5 of 20, and all of
        /// them from maxFloor on. Reseeding with floorSeed makes a revisited floor look the same.
        /// </summary>
        private void SetAnomalies()
        {
            Random.InitState(floorSeed);
            foreach (var anomaly in bloodAnomalies)
            {
                float chance = (float)floor / maxFloor;
                if (Random.value <= chance)
                {
                    anomaly.SetActive(true);
                }
                else
                {
                    anomaly.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Exactly one layout, chosen by floorSeed, stays active. On the layout named "cracked",
        /// the eyes use the same offset-383 roll and threshold that Start used to pick diskFloor,
        /// so they show on diskFloor whenever that floor draws the cracked layout.
        /// </summary>
        private void SetStairsLayout()
        {
            Random.InitState(floorSeed);
            int index = Random.Range(0, stairLayouts.Length);
            GameObject stair = stairLayouts[index];
            foreach (var layout in stairLayouts)
            {
                if (layout != stair)
                {
                    layout.SetActive(false);
                }
            }

            stair.SetActive(true);
            if (stair.name == "cracked")
            {
                var calibrationRoll = RollChanceWithOffset(383);
                if (calibrationRoll <= RollChanceBasedOnFloorSeed(0.33f))
                {
                    eyes.SetActive(true);
                }
                else
                {
                    eyes.SetActive(false);
                }
            }
            else
            {
                eyes.SetActive(false);
            }
        }

        /// <summary>
        /// Each random prop shows independently with a 20% chance, reproducibly per floor.
        /// </summary>
        private void SetStairsObjects()
        {
            Random.InitState(floorSeed);
            foreach (var randomObject in randomObjects)
            {
                if (Random.value <= 0.2f)
                {
                    randomObject.SetActive(true);
                }
                else
                {
                    randomObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Level 1 gives 15, 25, 15 and 40 seconds for low, mid, high and short. Level 3 gives 25,
        /// 15, 5 and 10, so mid, high and short quicken while low slows.
        /// </summary>
        private void SetAmbienceIntervals()
        {
            lowBaseInterval = 15f + ((ambienceLevel - 1) * 5f);
            midBaseInterval = 25f - ((ambienceLevel - 1) * 5f);
            highBaseInterval = 15f - ((ambienceLevel - 1) * 5f);
            shortBaseInterval = 40f - (ambienceLevel - 1) * 15f;
        }

        /// <summary>
        /// Adds fresh jitter to each base gap. A mid base of 25 becomes 27–40 seconds.
        /// </summary>
        private void SetRandomAmbienceIntervals()
        {
            lowRandomInterval = lowBaseInterval + Random.Range(2f, 5f);
            midRandomInterval = midBaseInterval + Random.Range(2f, 15f);
            highRandomInterval = highBaseInterval + Random.Range(2f, 15f);
            shortRandomInterval = shortBaseInterval + Random.Range(1f, 10f);
        }

        /// <summary>
        /// Reseeding with floorSeed fixes the threshold per floor at 0.05–0.1 plus 0.01 per floor,
        /// capped. Floor 20 gives 0.25–0.3, and floor 30 hits a 0.33 cap.
        /// </summary>
        private float RollChanceBasedOnFloorSeed(float maxCap)
        {
            Random.InitState(floorSeed);
            return Mathf.Clamp(Random.Range(0.05f, 0.1f) + 0.01f * floor, 0f, maxCap);
        }

        /// <summary>
        /// Computes the same threshold for any floor index, so Start can evaluate floors before the
        /// player reaches them.
        /// </summary>
        private float RollChanceBasedOnFloorSeedOnSetFloor(float maxCap, int _floor)
        {
            Random.InitState(stairSeed + StartOfRound.Instance.randomMapSeed + _floor);
            return Mathf.Clamp(Random.Range(0.05f, 0.1f) + 0.01f * _floor, 0f, maxCap);
        }

        /// <summary>
        /// Offsetting the seed gives each named roll on the same floor its own value.
        /// </summary>
        private float RollChanceWithOffset(int offset)
        {
            Random.InitState(floorSeed + offset);
            return Random.value;
        }

        /// <summary>
        /// Matches RollChanceWithOffset for a given floor index without changing floorSeed.
        /// </summary>
        private float RollChanceWithOffsetOnSetFloor(int offset, int _floor)
        {
            Random.InitState(stairSeed + StartOfRound.Instance.randomMapSeed + _floor + offset);
            return Random.value;
        }

        /// <summary>
        /// Pushes the floor-based amount to the shared static setting. StaticNoise calls it again
        /// to end a burst.
        /// </summary>
        public void SetStaticAmount()
        {
            DiversityManager.staticIntensity = GetStaticAmount();
        }

        public float GetStaticAmount()
        {
            // Always between 0 and 0.075. With maxFloor 20 and floor 5: 5 / 20 + 0.05 = 0.3, and
            // 0.3 × 0.075 = 0.0225.
            return Mathf.Clamp01((floor / (float)maxFloor) + 0.05f) * 0.075f;
        }

        private void SetMossAmount()
        {
            foreach (var mesh in meshes)
            {
                foreach (var material in mesh.materials)
                {
                    // Between 0 and 0.9. With maxFloor 20 and floor 5: 0.25 × 0.9 = 0.225.
                    material.SetFloat("_moss", Mathf.Clamp01(floor / (float)maxFloor) * 0.9f);
                }
            }
        }

        /// <summary>
        /// Plays a random rumble clip and starts a matching camera shake.
        /// </summary>
        private void DoRumble()
        {
            rumbleSource.PlayOneShot(rumbleSounds[Random.Range(0, rumbleSounds.Length)]);
            StartCoroutine(LongShake());
        }

        private void CreateStatic()
        {
            StartCoroutine(StaticNoise());
        }

        private void Flicker()
        {
            StartCoroutine(FlickeringCamera());
        }

        /// <summary>
        /// After a 0.25 second delay, shakes the camera at 0.1 for 3 seconds, then sets the shake
        /// back to 0.
        /// </summary>
        private IEnumerator LongShake()
        {
            yield return new WaitForSeconds(0.25f);
            DiversityManager.shakeIntensity = 0.1f;
            yield return new WaitForSeconds(3f);
            DiversityManager.shakeIntensity = 0f;
        }

        /// <summary>
        /// Raises static to 0.4 for one second, then restores the floor-based amount. doingStatic
        /// lets Start skip setting static during a burst.
        /// </summary>
        private IEnumerator StaticNoise()
        {
            doingStatic = true;
            DiversityManager.staticIntensity = 0.4f;
            yield return new WaitForSeconds(1f);
            doingStatic = false;
            SetStaticAmount();
        }

        /// <summary>
        /// Opens a one-second window in which Update randomizes the light intensity every frame.
        /// </summary>
        private IEnumerator FlickeringCamera()
        {
            doingFlickering = true;
            yield return new WaitForSeconds(1f);
            doingFlickering = false;
        }
    }
}
