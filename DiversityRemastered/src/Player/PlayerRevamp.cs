/*
 * Per-player component that layers the mod's status effects on top of PlayerControllerB. It covers
 * maze damage and rising insanity, the staircase movement lock, the dress girl isolation haunt,
 * walker sinking, the kidnap fade, forced looking, an interact prompt for bracken doors and
 * clinging centipedes, nearby ambient sounds and haunted flashlight dimming. Other code sets
 * public flags such as inMaze, inStairs, dressGirlHaunt, sinkingFromWalker, kidnapSequence and
 * forceLook, and Update reads them every frame. Screen effects live in static DiversityManager
 * state shared by all players, so Update writes them only inside isLocalPlayer checks. Several
 * blocks in Update write DiversityManager.black.weight in turn, so the last one to run in a frame
 * decides the darkness.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Bootstrap;
using DiversityRemastered.Misc;
using DiversityRemastered.Monsters;
using GameNetcodeStuff;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using GraphicsAPI.CustomPostProcessing;

namespace DiversityRemastered.Player;

public class PlayerRevamp : NetworkBehaviour
{
    /// <summary>
    /// Caches the controller before any other method runs and starts the wait that decides
    /// isLocalPlayer; until that wait ends, isLocalPlayer stays false and no local-only effects are
    /// applied.
    /// </summary>
    private void Awake()
    {
        player = GetComponent<PlayerControllerB>();
        StartCoroutine(WaitForLocalPlayer());
    }

    private void Start()
    {
        rb = GetComponent<Rigidbody>();
    }

    public IEnumerator WaitForLocalPlayer()
    {
        // Polls once per frame until the round has a local controller; isLocalPlayer is then
        // computed a single time and not rechecked.
        yield return new WaitUntil(() => StartOfRound.Instance.localPlayerController != null);
        isLocalPlayer = this.player == StartOfRound.Instance.localPlayerController;
    }

    public void OnDeath()
    {
        // Ignored unless isPlayerDead is already true; otherwise it clears the stairs, maze and
        // haunt flags and shows hidden players again.
        if (!player.isPlayerDead)
            return;

        if (inStairs)
            inStairs = false;

        if (inMaze)
            inMaze = false;

        if (dressGirlHaunt)
            dressGirlHaunt = false;

        DiversityManager.TogglePlayers(true);

        // Only the local client's screen carries these effects: the fullscreen intensity, black
        // volume and haunted intensity are zeroed, the walker stain pass is disabled and its stain
        // set back to 20, and maze audio and ambience are stopped before effects are switched back
        // on.
        if (isLocalPlayer)
        {
            DiversityManager.fullscreenPass2.fullscreenPassMaterial.SetFloat("_intensity", 0);
            DiversityManager.walkerFSPass.enabled = false;
            DiversityManager.walkerFSPass.fullscreenPassMaterial.SetFloat("_Stain_Intensity", 20);
            DiversityManager.black.weight = 0F;
            DiversityManager.hauntedIntensity = 0f;
            if (DiversityManager.mazeAudio != null)
                if (DiversityManager.mazeAudio.isPlaying)
                    DiversityManager.mazeAudio.Stop();
            if (DiversityManager.ambience != null)
                DiversityManager.ambience.enabled = false;

            DiversityManager.ToggleEffects(true);
        }
    }

    public bool isLocalPlayer = false;
    public bool dressGirlHaunt = false;
    /// <summary>
    /// Seconds since the isolation haunt began; the darkening, heartbeat and voice curves run over
    /// 19 seconds of it, and it drops to 0 while no haunt is active.
    /// </summary>
    public float dressGirlHauntTime = 0f;
    /// <summary>
    /// Follows the black weight as a 0..1 value in most blocks; during sinking it uses an 8-second
    /// curve while the black weight uses 9.
    /// </summary>
    public float filter = 0f;
    private static float timeElapsed;
    /// <summary>
    /// flashlightTypeID of the flashlight last seen in the player's hands; it keeps its value after
    /// the flashlight is put away.
    /// </summary>
    public int lastID = 0;
    /// <summary>
    /// Set by other code; CheckFlashlight dims the flashlights over one second while it is true and
    /// brightens them while it is false.
    /// </summary>
    public bool isHaunted = false;
    public bool wasHaunted = false;
    public bool kidnapped = false;
    public bool kidnapSequence = false;
    public float kidnapSequenceTime = 0f;
    /// <summary>
    /// Progress of the current flashlight fade, from 0 to 1; see CheckFlashlight.
    /// </summary>
    public float flashlightTimeElapsed = 0;
    public float voicesTime = 0f;
    public float voicesInterval = 1f;
    public float heartBeatInterval = 1f;
    public float heartBeatTime = 0f;
    public float heartBeatCooldown = 0f;
    private bool playersHidden = false;
    /// <summary>
    /// Positions of steam and light-buzz sources already started for this player, matched by exact
    /// Vector3 equality; ResetPlayer clears it so those sources can play again.
    /// </summary>
    public List<Vector3> nearbySounds = new List<Vector3>();
    /// <summary>
    /// Seconds since the last ambient-sound check; reset every 0.5 s.
    /// </summary>
    private float soundCheckInterval = 0f;
    /// <summary>
    /// True once a sound has started during the current check, which limits each half-second check
    /// to one new steam or buzz sound.
    /// </summary>
    private bool instanciated = false;
    public bool updated = false;
    private bool unfinished = false;
    public Light lastLight;
    public bool sinkingFromWalker = false;
    private float sinkingTime = 0f;
    public PlayerControllerB player;
    /// <summary>
    /// Grows by 0.1 for each maze damage tick and scales the insanity chance, the roll window and
    /// the stain strength; ResetPlayer sets it back to 0.
    /// </summary>
    public float insaneMultiplier = 0f;
    public bool inStairs = false;
    public bool inMaze = false;
    public bool goingInsane = false;
    /// <summary>
    /// realtimeSinceStartup of the last maze damage tick.
    /// </summary>
    public float mazeInterval = 0f;
    /// <summary>
    /// Start time and length of the current insanity roll window; a new roll happens once their sum
    /// is reached.
    /// </summary>
    public float intervalInsanityTime = 0f;
    public float intervalInsanityDuration = 5f;
    public bool forceLook = false;
    /// <summary>
    /// World point the camera is turned toward each frame while forceLook is true.
    /// </summary>
    public Vector3 forceLookPosition = Vector3.zero;
    public Rigidbody rb;

    private void Update()
    {
        // These guards skip the whole frame for missing or uncontrolled players, and until the
        // shared volumes and the post-processing manager exist, since later steps write them
        // without checks.
        if (!player)
            return;

        if (!player.isPlayerControlled)
            return;
            
        if (DiversityManager.black == null || DiversityManager.haunted == null)
            return;

        if (!CustomPostProcessingManager.Initialized)
            return;

        if (inMaze)
        {
            // One tick per 60 real seconds in the maze: 5 damage, dealt only on the owner, and
            // +0.1 insanity on every client. With mazeInterval at 0, the first tick fires as soon
            // as 60 seconds have passed since startup.
            if (Time.realtimeSinceStartup >= mazeInterval + 60f)
            {
                Diversity.mls.LogDebug("Damaging player in maze!");
                if (player.IsOwner)
                    player.DamagePlayer(5, false, true, CauseOfDeath.Abandoned);
                insaneMultiplier += 0.1f;
                mazeInterval = Time.realtimeSinceStartup;
            }
            // Inside the maze the local player sees no other players and gets a light walker stain
            // (1.25) and the maze loop; leaving the maze shows players again.
            if (isLocalPlayer)
            {
                if (!DiversityManager.playersHidden)
                    DiversityManager.TogglePlayers(false);
                DiversityManager.walkerFSPass.enabled = true;
                DiversityManager.walkerFSPass.fullscreenPassMaterial.SetFloat("_Stain_Intensity", 1.25f);

                if (!DiversityManager.mazeAudio.isPlaying)
                    DiversityManager.mazeAudio.Play();
            }
        }
        else if (isLocalPlayer)
        {
            if (DiversityManager.playersHidden)
                DiversityManager.TogglePlayers(true);
        }

        if (kidnapped)
        {
            // Keeps a kidnapped player's stamina full every frame.
            player.sprintMeter = 1f;
        }
        if (inStairs && isLocalPlayer)
        {
            // Stairs lock sprint and jump by disabling the input actions and emptying stamina;
            // each action is looked up by name and may be absent.
            if (IngamePlayerSettings.Instance.playerInput.actions.FindAction("Sprint", false) != null)
                IngamePlayerSettings.Instance.playerInput.actions.FindAction("Sprint", false).Disable();

            if (IngamePlayerSettings.Instance.playerInput.actions.FindAction("Jump", false) != null)
                IngamePlayerSettings.Instance.playerInput.actions.FindAction("Jump", false).Disable();

            player.sprintMeter = 0f;
            DiversityManager.cameraFSPass.enabled = true;
            DiversityManager.walkerFSPass.enabled = false;
        }
        else if (isLocalPlayer)
        {
            if (IngamePlayerSettings.Instance.playerInput.actions.FindAction("Sprint", false) != null)
                IngamePlayerSettings.Instance.playerInput.actions.FindAction("Sprint", false).Enable();

            if (IngamePlayerSettings.Instance.playerInput.actions.FindAction("Jump", false) != null)
                IngamePlayerSettings.Instance.playerInput.actions.FindAction("Jump", false).Enable();

            DiversityManager.cameraFSPass.enabled = false;
            // When the window ends a new one starts, lasting a random 10 to 60 − 45 ×
            // insaneMultiplier seconds, and insanity triggers with chance 0.85 × insaneMultiplier.
            // Example: at 0.2 the window is 10–51 s and the chance 17%; at 0 insanity never
            // triggers.
            if (intervalInsanityTime + intervalInsanityDuration <= Time.realtimeSinceStartup)
            {
                intervalInsanityTime = Time.realtimeSinceStartup;
                intervalInsanityDuration = UnityEngine.Random.Range(10f, 60f - (45f * insaneMultiplier));
                if (UnityEngine.Random.value < 0.85f * insaneMultiplier)
                {
                    Diversity.mls.LogDebug("You are going insane!");
                    // goingInsane blocks a second sequence while one is running.
                    if (!goingInsane)
                        StartCoroutine(InsaneSequence());
                }
                else
                {
                    Diversity.mls.LogDebug("You are not going insane... Yet...");
                }
            }
        }

        // Isolation: over 19 seconds of haunt the screen darkens to full black, other players are
        // hidden, the heartbeat quickens from every 1.5 s to every 0.5 s and voices from every 3 s
        // to every 0.75 s. Mathf.Lerp clamps t, so the values hold after 19 s.
        if (Configuration.dressGirlRevamp.Value && Configuration.dressGirlIsolation.Value)
        {
            /* Isolation Mechanic */
            if (dressGirlHaunt && isLocalPlayer && !player.isPlayerDead)
            {
                heartBeatTime += Time.deltaTime;
                heartBeatCooldown += Time.deltaTime;
                dressGirlHauntTime += Time.deltaTime;
                voicesTime += Time.deltaTime;
                DiversityManager.black.weight = Mathf.Lerp(0f, 1f, dressGirlHauntTime / 19f);
                filter = Mathf.Lerp(0f, 1f, dressGirlHauntTime / 19f);
                if (!DiversityManager.playersHidden)
                    DiversityManager.TogglePlayers(false);
                heartBeatInterval = Mathf.Lerp(1.5f, 0.5f, dressGirlHauntTime / 19f);
                voicesInterval = Mathf.Lerp(3f, 0.75f, dressGirlHauntTime / 19f);
                if (heartBeatTime >= heartBeatInterval)
                {
                    DiversitySoundManager.PlaySoundBypass(DiversitySoundManager.SoundType.HeartBeat, false, 1f, 0f);
                    heartBeatTime = 0f;
                }
                if (voicesTime >= voicesInterval)
                {
                    // Voice volume fades from 0.6 to 0 over the first 15 s, and each voice plays
                    // at a random point 6 to 11 units from the player.
                    DiversitySoundManager.PlaySoundBypass(DiversitySoundManager.SoundType.DressGirlSpeech, true, Mathf.Lerp(0.6f, 0f, dressGirlHauntTime / 15f), 0f, false, RoundManager.Instance.GetRandomPositionInRadius(player.transform.position, 6f, 11f));
                    voicesTime = 0f;
                }
            }
            else if (isLocalPlayer && !dressGirlHaunt)
            {
                // Outside the haunt every isolation value snaps back to its start and players are
                // shown again.
                dressGirlHauntTime = 0f;
                DiversityManager.black.weight = 0f;
                DiversityManager.hauntedIntensity = 0f;
                filter = 0f;
                heartBeatTime = 0f;
                heartBeatCooldown = 0f;
                heartBeatInterval = 1f;
                voicesInterval = 1f;
                voicesTime = 0f;
                if (DiversityManager.playersHidden)
                    DiversityManager.TogglePlayers(true);
            }
        }
        if (sinkingFromWalker)
        {
            // Walker sinking: sinkingTime climbs to a cap of 8 s, giving sinkingValue from 0 to
            // 0.9 at a slow sinking speed; at 4 s it is 0.45. The black weight uses 9 s, so it
            // reaches about 0.89, not 1, at the cap.
            sinkingTime += Time.deltaTime;
            if (sinkingTime > 8f)
            {
                sinkingTime = 8f;
            }
            player.sinkingSpeedMultiplier = 0.1f;
            player.sinkingValue = (sinkingTime / 8f * 0.9f);
            if (isLocalPlayer)
            {
                DiversityManager.black.weight = Mathf.Lerp(0f, 1f, sinkingTime / 9f);
                DiversityManager.sinkingIntensity = Mathf.Lerp(0f, 1f, sinkingTime / 8f);
                filter = Mathf.Lerp(0f, 1f, sinkingTime / 8f);
            }
        }
        else
        {
            // Once out of the sink and not haunted, sinkingTime is clamped to 5 and counts down,
            // so the screen fades back from at most full black over 5 s; from 8 it drops to 5, and
            // black.weight goes from 1 to 0. At 0 this still writes 0 every frame, which is why it
            // is skipped during the haunt, whose darkening it would undo.
            if (!dressGirlHaunt)
            {
                sinkingTime -= Time.deltaTime;
                if (sinkingTime > 5f)
                {
                    sinkingTime = 5f;
                }
                else if (sinkingTime < 0f)
                {
                    sinkingTime = 0f;
                }
                if (isLocalPlayer)
                {
                    DiversityManager.black.weight = Mathf.Lerp(0f, 1f, sinkingTime / 5f);
                    DiversityManager.sinkingIntensity = 0f;
                    filter = Mathf.Lerp(0f, 1f, sinkingTime / 5f);
                }
            }
        }
        if (kidnapSequence && isLocalPlayer)
        {
            // Kidnap fade: 1.3 × (1 − t/8), clamped to 0..1, keeps the screen fully black until t
            // ≈ 1.85 s, then clears it by 8 s. The timer is read before it advances and resets to
            // 0 whenever the flag is off. This runs after the sinking block, so its black weight
            // wins.
            DiversityManager.black.weight = Mathf.Clamp01(Mathf.Lerp(1.3f, 0f, kidnapSequenceTime / 8f));
            filter = Mathf.Clamp01(Mathf.Lerp(1.3f, 0f, kidnapSequenceTime / 8f));
            kidnapSequenceTime += Time.deltaTime;
        }
        else
        {
            kidnapSequenceTime = 0f;
        }

        if (forceLook)
        {
            // The target's direction in camera space gives x as the horizontal and y as the
            // vertical look component, fed to the controller's normal look handling each frame.
            Vector3 direction = forceLookPosition - player.gameplayCamera.transform.position;
            Vector3 localDirection = player.gameplayCamera.transform.InverseTransformDirection(direction);
            Vector2 horizontalDirection = new Vector2(localDirection.x, localDirection.y);

            player.CalculateNormalLookingInput(horizontalDirection);
        }
        if (isLocalPlayer)
        {
            // Interaction prompt for the local player: a ray from the camera, up to interactRange,
            // against the enemy, room, terrain and railing layers.
            Transform playerCam = player.gameplayCamera.transform;
            Ray playerCamRay = new Ray(playerCam.position, playerCam.forward);
            if (Physics.Raycast(playerCamRay, out RaycastHit hit, Configuration.interactRange.Value, LayerMask.GetMask(new string[]
            {
                "Enemies",
                "Room",
                "Terrain",
                "Railing"
            })))
            {
                // Bracken doors are recognized by GameObject name; the bar width is 8 × clicks /
                // 1.5, so 15 clicks give 80. A door without BrackenDoor returns out of Update,
                // skipping the rest of this frame.
                if (hit.transform.gameObject.name == "brackendoor")
                {
                    BrackenDoor brackenComponent = hit.transform.gameObject.GetComponent<BrackenDoor>();
                    if (!brackenComponent)
                        return;

                    DiversityManager.tipText.enabled = true;
                    DiversityManager.tipText.text = "Break out! : [E]";
                    DiversityManager.holderBar.enabled = true;
                    DiversityManager.clickBar.enabled = true;
                    DiversityManager.clickBar.rectTransform.sizeDelta = new Vector2(8f * brackenComponent.clicks / 1.5f, 20f);
                }
                else
                {
                    // Any other hit hides the prompt first, then shows it again only for a
                    // clinging centipede found on the collider's parent.
                    DiversityManager.tipText.enabled = false;
                    DiversityManager.holderBar.enabled = false;
                    DiversityManager.clickBar.enabled = false;
                    if (!hit.collider)
                        return;

                    if (hit.collider.transform.parent && hit.collider.transform.parent.gameObject.TryGetComponent<CentipedeRevamp>(out CentipedeRevamp centipedeComponent))
                    {
                        if (centipedeComponent.clinging)
                        {
                            DiversityManager.tipText.enabled = true;
                            DiversityManager.tipText.text = "Free from head : [E]";
                            DiversityManager.holderBar.enabled = true;
                            DiversityManager.clickBar.enabled = true;
                            // The bar grows by 200 / clickAmount per click, divided by 1.5; with
                            // clickAmount 10 and 3 clicks it is 20 × 3 / 1.5 = 40, and at 10
                            // clicks about 133.
                            DiversityManager.clickBar.rectTransform.sizeDelta = new Vector2((200 / Configuration.clickAmount.Value) * centipedeComponent.clicks / 1.5f, 20f);
                        }
                    }
                }
                if (player.playerActions.Movement.Interact.WasPressedThisFrame())
                {
                    // A failed lookup, such as a collider without a parent, lands in the catch and
                    // is logged instead of ending the frame.
                    try
                    {
                        if(hit.transform.gameObject.name == "brackendoor")
                        {
                            BrackenDoor brackenComponent = hit.transform.gameObject.GetComponent<BrackenDoor>();
                            if (!brackenComponent)
                                return;

                            brackenComponent.CheckClicks(player);
                        }
                        else 
                        {
                            if (Configuration.centipedeRevamp.Value)
                            {
                                if (hit.collider.transform.parent.gameObject.TryGetComponent<CentipedeRevamp>(out CentipedeRevamp centipede))
                                {
                                    if (centipede.clinging)
                                    {
                                        // Each press adds a click and, with hurtChance read as a
                                        // percentage, may deal 5 damage; a setting of 25 gives a
                                        // 25% chance per press.
                                        centipede.clicks += 1;
                                        float hurtChance = UnityEngine.Random.value;
                                        if (hurtChance < Configuration.hurtChance.Value / 100f)
                                        {
                                            player.DamagePlayer(5, true, true, CauseOfDeath.Mauling);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch(System.Exception)
                    {
                        Diversity.mls.LogDebug("Interactor found nothing...");
                    }
                }
            }
            else
            {
                // Nothing was hit, so the prompt is hidden.
                DiversityManager.tipText.enabled = false;
                DiversityManager.holderBar.enabled = false;
                DiversityManager.clickBar.enabled = false;
            }
        }

        // Ambient sound upkeep runs every 0.5 s for every PlayerRevamp, measured from the local
        // controller's position; a return inside it also skips the flashlight step at the end of
        // Update.
        soundCheckInterval += Time.deltaTime;

        if (soundCheckInterval >= 0.5f)
        {
            if (!StartOfRoundRevamp.Instance)
                return;

            if (!StartOfRound.Instance)
                return;

            if (!StartOfRound.Instance.localPlayerController)
                return;

            // A steam or light-buzz source starts its 3D sound once it is within 32 units and its
            // position is not yet in nearbySounds; instanciated is shared by both loops, so at
            // most one new source starts per check.
            foreach (GameObject steam in DiversityManager.steamSounds.ToList())
            {
                if (!steam)
                    return;

                bool contains = false;
                foreach (Vector3 sound in nearbySounds.ToList())
                {
                    if (sound == steam.transform.position)
                    {
                        contains = true;
                    }
                }

                if (!contains)
                {
                    if (!instanciated)
                    {
                        float distance = Vector3.Distance(steam.transform.position, DiversitySoundManager.CheckPosition(StartOfRound.Instance.localPlayerController));

                        if (distance < 32f)
                        {
                            DiversitySoundManager.PlaySound(DiversitySoundManager.SoundType.SteamLeak, false, 0.1f, 0f, true, steam.transform.position, 32f);
                            nearbySounds.Add(steam.transform.position);
                            instanciated = true;
                        }
                    }
                }
            }
            foreach (GameObject buzz in DiversityManager.lightBuzz.ToList())
            {
                if (!buzz)
                    return;

                bool contains = false;
                foreach (Vector3 sound in nearbySounds.ToList())
                {
                    if (sound == buzz.transform.position)
                    {
                        contains = true;
                    }
                }

                if (!contains)
                {
                    if (!instanciated)
                    {
                        float distance = Vector3.Distance(buzz.transform.position, DiversitySoundManager.CheckPosition(StartOfRound.Instance.localPlayerController));

                        if (distance < 32f)
                        {
                            DiversitySoundManager.PlaySound(DiversitySoundManager.SoundType.LightBuzz, false, 0.4f, 0f, true, buzz.transform.position, 32f);
                            nearbySounds.Add(buzz.transform.position);
                            instanciated = true;
                        }
                    }
                }
            }
            // Spawned 3D sounds more than 36 units away are destroyed and removed from the list;
            // the loop walks a copy, so removing entries inside it is allowed.
            foreach (GameObject soundObject in DiversitySoundManager.Instance.current3Daudios.ToList())
            {
                if (!soundObject)
                    return;

                float distance = Vector3.Distance(soundObject.transform.position, DiversitySoundManager.CheckPosition(StartOfRound.Instance.localPlayerController));

                if(distance > 36f)
                {
                    Destroy(soundObject);
                    DiversitySoundManager.Instance.current3Daudios.Remove(soundObject);
                }
            }
            soundCheckInterval = 0f;
            instanciated = false;
        }

        // The haunt flag sets the local haunted screen intensity each frame, fully on or off with
        // no fade.
        if (dressGirlHaunt)
        {
            if (isLocalPlayer)
            {
                DiversityManager.hauntedIntensity = 1f;
            }
        }
        else
        {
            if (isLocalPlayer)
            {
                DiversityManager.hauntedIntensity = 0f;
            }
        }

        // Remembers the type of a held flashlight, preferring currentlyHeldObject over the
        // server-side reference.
        if (player.currentlyHeldObject as FlashlightItem || player.currentlyHeldObjectServer as FlashlightItem)
        {
            if (player.currentlyHeldObject)
                lastID = (player.currentlyHeldObject as FlashlightItem).flashlightTypeID;
            else
                if (player.currentlyHeldObjectServer)
                lastID = (player.currentlyHeldObjectServer as FlashlightItem).flashlightTypeID;
        }


        if(Configuration.brakenFlashight.Value)
            CheckFlashlight();
    }

    public void CheckFlashlight()
    {
        // flashlightTimeElapsed runs from 0 to 1 through the current fade (dimming while haunted,
        // brightening otherwise). wasHaunted holds the opposite of isHaunted from the last call, so
        // the block below runs once per change.
        if (!isHaunted)
        {
            // On a change of state the elapsed value is mirrored (1 − x), so the new fade starts
            // at the brightness the old one reached: dimming at 0.3 gives t 0.7, and brightening
            // then starts at 0.7. A finished fade (exactly 1) restarts at 0. On the first call,
            // with both flags false, 0 becomes 1, so lights start at full strength.
            if (!wasHaunted)
            {
                if (flashlightTimeElapsed != 1f)
                {
                    flashlightTimeElapsed = 1f - flashlightTimeElapsed;
                } else
                {
                    flashlightTimeElapsed = 0f;
                }
                wasHaunted = true;
            }
            flashlightTimeElapsed += Time.deltaTime;

            // Clamped at 1 so t stays within 0..1.
            if (flashlightTimeElapsed >= 1f)
            {
                flashlightTimeElapsed = 1f;
            }
        } else
        {
            if (wasHaunted)
            {
                if (flashlightTimeElapsed != 1f)
                {
                    flashlightTimeElapsed = 1f - flashlightTimeElapsed;
                }
                else
                {
                    flashlightTimeElapsed = 0f;
                }
                wasHaunted = false;
            }
            flashlightTimeElapsed += Time.deltaTime;

            if (flashlightTimeElapsed >= 1f)
            {
                flashlightTimeElapsed = 1f;
            }
        }

        // Every flashlight in the slots is updated, not only the held one; the type test also
        // skips empty slots.
        foreach (var item in player.ItemSlots.Where((x) => x is FlashlightItem))
        {
            FlashlightItem flashlight = (FlashlightItem)item;
            SetFlashlightIntensity(flashlight);
        }
    }

    //Update the intensity and range of a flashlight
    private void SetFlashlightIntensity(FlashlightItem flashlight)
    {
        // t is 1 at full strength and 0 at dimmest; t = 0.5 gives type 0 about 293 intensity and
        // 32.5 range. Only type IDs 0 and 1 change. The helmet light copies the flashlight's
        // intensity, so with several flashlights the last matching one in the slots decides it.
        float t = isHaunted ? 1f - flashlightTimeElapsed : flashlightTimeElapsed;
        if (flashlight.flashlightBulb)
         {
            switch (flashlight.flashlightTypeID)
            {
                case 0:
                    flashlight.flashlightBulb.intensity = Mathf.Lerp(100f, 486.8536f, t);
                    flashlight.flashlightBulb.range = Mathf.Lerp(10f, 55f, t);
                    if (player.helmetLight)
                        player.helmetLight.intensity = Mathf.Lerp(100f, 486.8536f, t);
                    break;

                case 1:
                    flashlight.flashlightBulb.intensity = Mathf.Lerp(50f, 397.9603f, t);
                    flashlight.flashlightBulb.range = Mathf.Lerp(5f, 17f, t);
                    if (player.helmetLight)
                        player.helmetLight.intensity = Mathf.Lerp(50f, 397.9603f, t);
                    break;
            }
        }
    }

    public IEnumerator InsaneSequence()
    {
        PlayerControllerB player = gameObject.GetComponent<PlayerControllerB>();
        // Runs only on the owner inside the factory, and not on stairs, kidnapped or in the maze;
        // otherwise it ends at once with goingInsane still false, so a later roll can try again.
        if (player.IsOwner && !inStairs && !kidnapped && !inMaze && player.isInsideFactory)
        {
            goingInsane = true;
            // Waits for any running blink to finish, starts one, and applies the changes once
            // blinkingTime reaches exactly 1.
            yield return new WaitUntil(() => !DiversityManager.blinking);
            StartCoroutine(DiversityManager.Blink());
            yield return new WaitUntil(() => DiversityManager.blinkingTime == 1f);
            // Below 0.5 insanity the quieter eerie sound plays; the stain value is 3.5 − 1.5 ×
            // insaneMultiplier, so 2.75 at 0.5.
            if (insaneMultiplier < 0.5)
            {
                DiversitySoundManager.PlaySoundBypass(DiversitySoundManager.SoundType.LowEerie, true);
            }
            else
            {
                DiversitySoundManager.PlaySoundBypass(DiversitySoundManager.SoundType.Eerie, true);
            }
            DiversityManager.walkerFSPass.enabled = true;
            DiversityManager.walkerFSPass.fullscreenPassMaterial.SetFloat("_Stain_Intensity", 3.5f - 1.5f * insaneMultiplier);
            // Hides the model and physics box of every other controlled player, on this client
            // only.
            foreach (PlayerControllerB otherPlayer in StartOfRound.Instance.allPlayerScripts)
            {
                if (otherPlayer != null)
                {
                    if (otherPlayer.actualClientId != StartOfRound.Instance.localPlayerController.actualClientId && otherPlayer.isPlayerControlled)
                    {
                        otherPlayer.transform.Find("ScavengerModel").gameObject.SetActive(false);
                        otherPlayer.transform.Find("PlayerPhysicsBox").gameObject.SetActive(false);
                    }
                }
            }
            DiversitySoundManager.PlaySoundBypass(DiversitySoundManager.SoundType.HeartBeat, false, 1f, 0f);
            // From 0.65 insanity the walker door is shown during the episode and hidden again at
            // its end.
            if (insaneMultiplier >= 0.65f)
            {
                DiversityManager.ToggleWalkerDoor(true);
            }
            // After 4 s a second blink closes the episode before the effects are reverted.
            yield return new WaitForSeconds(4f);
            yield return new WaitUntil(() => !DiversityManager.blinking);
            StartCoroutine(DiversityManager.Blink());
            yield return new WaitUntil(() => DiversityManager.blinkingTime == 1f);
            DiversityManager.walkerFSPass.enabled = false;
            DiversitySoundManager.walkerEerie.volume = 0f;
            DiversitySoundManager.StopSound(DiversitySoundManager.walkerEerie);
            if (insaneMultiplier >= 0.65f)
            {
                DiversityManager.ToggleWalkerDoor(false);
            }
            // Restores every other player, including uncontrolled ones that were not hidden.
            foreach (PlayerControllerB otherPlayer in StartOfRound.Instance.allPlayerScripts)
            {
                if (otherPlayer != null)
                {
                    if (otherPlayer.actualClientId != StartOfRound.Instance.localPlayerController.actualClientId)
                    {
                        otherPlayer.transform.Find("ScavengerModel").gameObject.SetActive(true);
                        otherPlayer.transform.Find("PlayerPhysicsBox").gameObject.SetActive(true);
                    }
                }
            }
            goingInsane = false;
        }
    }

    public void ToggleRadarDot(bool on)
    {
        // Shows or hides this player's radar map dot; ResetPlayer turns it back on.
        player.mapRadarDotAnimator.gameObject.SetActive(on);
    }

    public void ResetPlayer()
    {
        // Clears per-round state; the fullscreen intensity is shared, so only the local player
        // resets it.
        updated = false;
        nearbySounds.Clear();
        kidnapped = false;
        kidnapSequence = false;
        inStairs = false;
        inMaze = false;
        insaneMultiplier = 0f;
        if (isLocalPlayer)
        {
            DiversityManager.fullscreenPass2.fullscreenPassMaterial.SetFloat("_intensity", 0f);
        }
        ToggleRadarDot(true);
    }

    public IEnumerator KidnapSequence(FlowermanAI bracken)
    {
        // After 0.7 s the flag starts the black-to-clear fade handled in Update.
        yield return new WaitForSeconds(0.7f);
        kidnapSequence = true;
        bracken.StopCoroutine(bracken.killAnimation());
    }
}
