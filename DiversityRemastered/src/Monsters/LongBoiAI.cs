/*
 * Drives a networked enemy that chooses one player inside the facility, stays hidden while
 * lurking, then reappears where no nearby player can see it and walks toward that player. The
 * owner runs the decisions. Update calls TargetPlayer whenever the 30-second switch flag is clear.
 * DoAIInterval adds up lurking time and warps to an unseen node, and DelayTeleport then starts a
 * chase in state 2, or in state 3 once enough contacts have been counted. Every target or state
 * change goes from a ServerRpc that checks the player id to a ClientRpc that sets the same fields
 * on each client. Touching in state 2 blinks, adds insanity and counts a contact, while state 3
 * runs StartSequence, which sinks and teleports the player and then disables the enemy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Rendering.HighDefinition;
using DiversityRemastered;
using DiversityRemastered.Patches;
using GameNetcodeStuff;
using DiversityRemastered.Player;
using DiversityRemastered.Misc;
using BepInEx.Configuration;
using UnityEngine.Audio;

namespace DiversityRemastered.Monsters
{
    public class LongBoiAI : EnemyAI
    {
        /// <summary>
        /// Set on every client by SetTargetPlayerClientRpc. It is null until the first target is
        /// chosen, and DoAIInterval returns early while it is null.
        /// </summary>
        public PlayerControllerB hauntingPlayer;

        public AISearchRoutine searchForPlayers;

        /// <summary>
        /// True only on the client whose local player is hauntingPlayer. Update uses it to pick the
        /// fade-based effects, and PlayFootStep uses it to pick the sight-gated footsteps.
        /// </summary>
        public bool hauntingLocalPlayer = false;

        /// <summary>
        /// Grows by frame time while movingTowardsTargetPlayer is set and drops back to zero
        /// otherwise.
        /// </summary>
        private float chaseTimer;

        /// <summary>
        /// Cleared along with switchedHauntingPlayer when the 30-second switch coroutine ends.
        /// </summary>
        public bool reachedApparatus = false;
        /// <summary>
        /// Seconds spent in state 1 with the target inside. DoAIInterval adds one AIIntervalTime
        /// per interval and resets it after each teleport attempt, whether or not a position was
        /// found.
        /// </summary>
        private float lurkingTime = 0f;
        public NavMeshPath path = new NavMeshPath();
        /// <summary>
        /// Seconds the agent has moved slower than 0.15 while in state 2 or 3. Above 8, the owner
        /// ends the chase.
        /// </summary>
        private float stuckTimer;
        public GameObject[] outsideNodes;

        /// <summary>
        /// Reused as the hit argument when snapping the chosen AI node onto the NavMesh.
        /// </summary>
        public NavMeshHit navHit;

        public MeshRenderer[] enemyMeshes;

        public AudioClip stepSFX;

        /// <summary>
        /// While true, Update skips TargetPlayer. TargetPlayer sets it, and
        /// setSwitchingHauntingPlayer clears it 30 seconds later, so retargeting outside states 2
        /// and 3 happens about every 30 seconds.
        /// </summary>
        private bool switchedHauntingPlayer;

        /// <summary>
        /// Handle to the pending 30-second reset. TargetPlayer stops it before starting another, so
        /// two resets never run at once.
        /// </summary>
        private Coroutine switchHauntedPlayerCoroutine;

        /// <summary>
        /// Whether the skinned meshes and collider are currently off, so Update only toggles them
        /// when the state calls for a change.
        /// </summary>
        bool meshesHidden = false;
        public Collider collider;

        public Material enemyMaterial;

        public Transform enemyHead;

        public Transform lookposition;

        public AudioSource glitch;

        /// <summary>
        /// Scratch list for FindPositionOutOfLOS: one Linecast result per player camera near the
        /// node being tested. It is cleared after each node.
        /// </summary>
        List<bool> checkIfNotInLOS = new List<bool>();
        /// <summary>
        /// The random number generators are initialised here if the round has not done it yet, so
        /// later random draws have a seeded source.
        /// </summary>
        public override void Start()
        {
            base.Start();
            Init();
            if(!RoundManager.Instance.hasInitializedLevelRandomSeed)
            {
                RoundManager.Instance.InitializeRandomNumberGenerators();
            }

            outsideNodes = GameObject.FindGameObjectsWithTag("OutsideAINode");
            navHit = new NavMeshHit();
        }

        /// <summary>
        /// High angular speed and acceleration let the agent turn and reach its state speed almost
        /// at once. The glitch source loops and plays through the first group matching SFX in the
        /// diegetic mixer, so that lookup must return at least one group.
        /// </summary>
        private void Init()
        {
            agent.angularSpeed = 900f;
            agent.acceleration = 800f;
            AudioMixerGroup sfxGroup = SoundManager.Instance.diageticMixer.FindMatchingGroups("SFX")[0];
            glitch.loop = true;
            glitch.outputAudioMixerGroup = sfxGroup;
        }

        /// <summary>
        /// Owner only. Despite the variable name, it keeps the player with the lowest insanityLevel
        /// among players who are controlled, alive and inside the facility. The start value of 1000
        /// means a player counts only when below it. The list is shuffled first and the comparison
        /// is strict, so ties go to whichever comes first after shuffling. Example: insanity 12, 5
        /// and 5 picks one of the two 5s at random.
        /// </summary>
        private void TargetPlayer()
        {
            if (isDisabled) return;
            Diversity.mls.LogDebug("LOOKING FOR PLAYER!!!");
            float currentHighestInsanity = 1000f;
            PlayerControllerB foundPlayer = null;

            List<PlayerControllerB> players = StartOfRound.Instance.allPlayerScripts.OrderBy(x => UnityEngine.Random.value).ToList();
            
            foreach (var player in players)
            {
                if (player.insanityLevel < currentHighestInsanity && player.isPlayerControlled && !player.isPlayerDead && player.isInsideFactory)
                {
                    currentHighestInsanity = player.insanityLevel;
                    foundPlayer = player;
                }
            }

            // Both branches start the 30-second reset and set switchedHauntingPlayer, so even a
            // failed search is only retried after 30 seconds.
            if(foundPlayer != null)
            {
                Diversity.mls.LogDebug("PLAYER FOUND!!!");
                SetTargetPlayerServerRpc(foundPlayer.playerClientId);
                if (switchHauntedPlayerCoroutine != null)
                {
                    StopCoroutine(this.switchHauntedPlayerCoroutine);
                }
                this.switchHauntedPlayerCoroutine = StartCoroutine(this.setSwitchingHauntingPlayer());
                // A running chase (states 2 and 3) or a special animation is left alone. Otherwise
                // the enemy drops to state 1 to lurk on the new target.
                if (!this.inSpecialAnimation && this.currentBehaviourStateIndex != 3 && this.currentBehaviourStateIndex != 2)
                {
                    this.StopChasingPlayerServerRpc(foundPlayer.playerClientId, 1);
                }
                this.switchedHauntingPlayer = true;
            }
            else
            {
                Diversity.mls.LogDebug("PLAYER NOT FOUND!!!");
                if (switchHauntedPlayerCoroutine != null)
                {
                    StopCoroutine(this.switchHauntedPlayerCoroutine);
                }
                this.switchHauntedPlayerCoroutine = StartCoroutine(this.setSwitchingHauntingPlayer());
                if (!this.inSpecialAnimation && this.currentBehaviourStateIndex != 3 && this.currentBehaviourStateIndex != 2)
                {
                    // With no player there is no id to pass, so only the state changes and
                    // hauntingPlayer keeps its old value.
                    SwitchToBehaviourServerRpc(1);
                }
                this.switchedHauntingPlayer = true;
            }
        }

        /// <summary>
        /// Any client may call it. The server drops ids that fail IsValidPlayerId before relaying
        /// the id to all clients.
        /// </summary>
        [ServerRpc(RequireOwnership = false)] 
        private void SetTargetPlayerServerRpc(ulong id)
        {
            if (!IsValidPlayerId(id)) return;
            SetTargetPlayerClientRpc(id);
        }

        /// <summary>
        /// Shared by every ServerRpc that takes a player id. The id must index a non-null entry of
        /// allPlayerScripts, and the matching ClientRpcs index that array directly.
        /// </summary>
        private bool IsValidPlayerId(ulong id)
        {
            PlayerControllerB[] players = StartOfRound.Instance.allPlayerScripts;
            return players != null && id < (ulong)players.Length && players[id] != null;
        }

        [ClientRpc]
        private void SetTargetPlayerClientRpc(ulong id)
        {
            PlayerControllerB player = StartOfRound.Instance.allPlayerScripts[id];
            this.hauntingPlayer = player;
            Diversity.mls.LogDebug($"Walker: Haunting player with playerClientId: {this.hauntingPlayer.playerClientId}; actualClientId: {this.hauntingPlayer.actualClientId} with name: {hauntingPlayer.playerUsername}");
            // Each client compares against its own local player, so only the haunted client gets
            // true.
            this.hauntingLocalPlayer = GameNetworkManager.Instance.localPlayerController == this.hauntingPlayer;
        }

        /// <summary>
        /// Started by TargetPlayer. After 30 seconds it lets Update pick a target again.
        /// </summary>
        private IEnumerator setSwitchingHauntingPlayer()
        {
            yield return new WaitForSeconds(30f);
            this.switchedHauntingPlayer = false;
            this.reachedApparatus = false;
        }

        /// <summary>
        /// Only the owner counts lurking time, and only in state 1 while the target is inside. The
        /// threshold is redrawn every interval: a random 60 to 180 seconds, times the lurk
        /// multiplier clamped to 0.1 to 5. With a multiplier of 1 and lurkingTime at 90, the warp
        /// fires on any interval whose draw is 90 or less.
        /// </summary>
        public override void DoAIInterval()
        {
            if (isEnemyDead || StartOfRound.Instance.allPlayersDead || isDisabled)
            {
                return;
            }
            base.DoAIInterval();
            if (IsOwner)
            {
                if(hauntingPlayer == null) return;
                if (currentBehaviourStateIndex == 1 && hauntingPlayer.isInsideFactory)
                {
                    if (lurkingTime >= UnityEngine.Random.Range(60f, 180f) * Mathf.Clamp(Configuration.walkerLurkTimeMultiplier.Value, 0.1f, 5f))
                    {
                        // Vector3.zero is the not-found result. lurkingTime is still reset below,
                        // so the search waits for another full lurk period before trying again.
                        Vector3 pos = FindPositionOutOfLOS();
                        if(pos != Vector3.zero) {
                            Diversity.mls.LogDebug("Found position! Teleporting!");
                            // Warp places the agent directly without a path. The chase itself
                            // starts half a second later in DelayTeleport.
                            this.agent.Warp(pos);
                            StartCoroutine(DelayTeleport(pos));
                        }
                        else
                        {
                            Diversity.mls.LogError("WALKER COULDN'T FIND A POSITION!");
                        }
                        this.lurkingTime = 0f;
                    }
                    else
                    {
                        lurkingTime += AIIntervalTime;
                    }
                }
            }
        }

        /// <summary>
        /// The clamped contact setting (0 to 5) picks the chase state. At or above it, the count
        /// resets and state 3 starts; otherwise state 2 starts. With a setting of 3, three state-2
        /// touches make the next warp start state 3. A setting of 0 makes every chase state 3.
        /// </summary>
        IEnumerator DelayTeleport(Vector3 pos)
        {
            yield return new WaitForSeconds(0.5f);
            if (contactAmount >= Mathf.Clamp(Configuration.walkerContactAmount.Value, 0, 5))
            {
                ResetContactAmountServerRpc();
                ChasePlayerServerRpc(hauntingPlayer.playerClientId, 3);
            }
            else
            {
                ChasePlayerServerRpc(hauntingPlayer.playerClientId, 2);
            }
            yield break;
        }

        /// <summary>
        /// Number of touches in state 2. It stays in step on all clients through the increase and
        /// reset ClientRpcs.
        /// </summary>
        private int contactAmount = 0;

        /// <summary>
        /// Set at the end of StartSequence. While it is true, Update hides the enemy and silences
        /// the glitch, and DoAIInterval and TargetPlayer do nothing.
        /// </summary>
        private bool isDisabled = false;

        /// <summary>
        /// Runs on every client. The owner retargets, checks for being stuck and keeps the
        /// NavMeshAgent on, while other clients keep it off. Every client then toggles visibility,
        /// derives fade from the local player's distance, drives the screen effect, insanity and
        /// glitch sound, and sets speed and animation for the current state.
        /// </summary>
        public override void Update()
        {
            base.Update();
            // Once dead or disabled, the glitch stops and the meshes and collider go off once.
            // Nothing after the return runs.
            if (isEnemyDead || StartOfRound.Instance.allPlayersDead || isDisabled)
            {
                if (glitch.isPlaying) glitch.Stop();
                glitch.volume = 0f;
                if (!this.meshesHidden)
                {
                    for (int i = 0; i < this.skinnedMeshRenderers.Length; i++)
                    {
                        this.skinnedMeshRenderers[i].enabled = false;
                    }
                    collider.enabled = false;
                    this.meshesHidden = true;
                }
                return;
            }
            if (IsOwner)
            {
                if (!this.switchedHauntingPlayer && this.currentBehaviourStateIndex != 3 && this.currentBehaviourStateIndex != 2)
                {
                    TargetPlayer();
                }
                // stuckTimer only grows in states 2 and 3, so this fires only during a chase. The
                // first branch needs the target more than 8 units away. Otherwise the second
                // branch still applies whenever moveTowardsDestination is set, which
                // ChasePlayerClientRpc always does. Both branches return to state 1.
                if(agent.velocity.magnitude < 0.15f && stuckTimer > 8f)
                {
                    if (IsOwner)
                    {
                        if (this.movingTowardsTargetPlayer && Vector3.Distance(transform.position, hauntingPlayer.transform.position) > 8f)
                        {
                            Diversity.mls.LogDebug("Walker got stucked or can't reached his destination while chasing player!");
                            this.StopChasingPlayerServerRpc(hauntingPlayer.playerClientId, 1);
                        }
                        else if(moveTowardsDestination)
                        {
                            Diversity.mls.LogDebug("Walker got stucked or can't reached his destination!");
                            this.StopChasingPlayerServerRpc(hauntingPlayer.playerClientId, 1);
                        }
                    }
                }
                // The agent is switched on only for the owner and off everywhere else, so only one
                // client steers it.
                if(!agent.enabled)
                {
                    Diversity.mls.LogDebug("Enabling walker agent!");
                    agent.enabled = true;
                }
            }
            else
            {
                if(agent.enabled)
                {
                    Diversity.mls.LogDebug("Disabling walker agent!");
                    agent.enabled = false;
                }
            }
            // && binds before ||, so this reads as (state 1 and not yet hidden) or disabled.
            // Leaving state 1 brings the meshes and collider back in the branch below.
            if (this.currentBehaviourStateIndex == 1 && !this.meshesHidden || isDisabled)
            {
                for (int i = 0; i < this.skinnedMeshRenderers.Length; i++)
                {
                    this.skinnedMeshRenderers[i].enabled = false;
                }
                collider.enabled = false;
                this.meshesHidden = true;
                Diversity.mls.LogDebug("Hiding mesh!");
            }
            else if (this.currentBehaviourStateIndex != 1 && this.meshesHidden)
            {
                for (int i = 0; i < this.skinnedMeshRenderers.Length; i++)
                {
                    this.skinnedMeshRenderers[i].enabled = true;
                }
                collider.enabled = true;
                this.meshesHidden = false;
                Diversity.mls.LogDebug("Revealing mesh!");
            }
            // Distance to this client's own player. It only changes fade on the haunted client.
            float distance = Vector3.Distance(transform.position, StartOfRound.Instance.localPlayerController.transform.position);
            float fade = 1f;
            if (this.hauntingLocalPlayer)
            {
                // Fade factor for the haunted player: full strength at 4 units or closer, zero at
                // 7 or beyond. At 5.5 units, (7 - 5.5) / 3 = 0.5. Everyone else keeps fade = 1.
                fade = Mathf.Clamp01((-1f * distance + 7f) / 3f);
            }
            if (this.movingTowardsTargetPlayer)
            {
                this.chaseTimer += Time.deltaTime;
            }
            else
            {
                this.chaseTimer = 0f;
            }
            // Counts only while slow in a chase state. Any faster movement, or any other state,
            // resets it.
            if(this.agent.velocity.magnitude < 0.15f && (currentBehaviourStateIndex == 2 || currentBehaviourStateIndex == 3))
            {
                this.stuckTimer += Time.deltaTime;
            }
            else
            {
                stuckTimer = 0f;
            }
            // The haunted player only gets the effect once fade exceeds 0.1, i.e. closer than about
            // 6.7 units. Screen intensity then reaches up to 2 and insanity grows 0.02 per second.
            // Other players who see it get a fixed 0.1 intensity and half the insanity rate.
            if (this.hauntingLocalPlayer && fade > 0.1f && (this.currentBehaviourStateIndex == 2 || this.currentBehaviourStateIndex == 3) && this.IsSeenByLocalPlayer() && !this.hauntingPlayer.isPlayerDead)
            {
                this.hauntingPlayer.JumpToFearLevel(fade, true);
                DiversityManager.fullscreenPass2.fullscreenPassMaterial.SetFloat("_intensity", fade * 2);
                StartOfRound.Instance.localPlayerController.GetComponent<PlayerRevamp>().insaneMultiplier += 0.02f * Time.deltaTime;
            }
            else if (!this.hauntingLocalPlayer && (this.currentBehaviourStateIndex == 2 || this.currentBehaviourStateIndex == 3) && this.IsSeenByLocalPlayer() && !StartOfRound.Instance.localPlayerController.isPlayerDead)
            {
                DiversityManager.fullscreenPass2.fullscreenPassMaterial.SetFloat("_intensity", 0.1f);
                StartOfRound.Instance.localPlayerController.GetComponent<PlayerRevamp>().insaneMultiplier += 0.01f * Time.deltaTime;
            }
            else
            {
                DiversityManager.fullscreenPass2.fullscreenPassMaterial.SetFloat("_intensity", 0f);
            }
            // A dead local player always ends with intensity 0, overriding whatever the branches
            // above set this frame.
            if(StartOfRound.Instance.localPlayerController.isPlayerDead)
            {
                DiversityManager.fullscreenPass2.fullscreenPassMaterial.SetFloat("_intensity", 0f);
            }
            // This uses fade > 0 rather than > 0.1. The glitch sound can start just inside 7 units,
            // slightly before the screen effect at about 6.7.
            if (this.hauntingLocalPlayer && fade > 0f && (this.currentBehaviourStateIndex == 2 || this.currentBehaviourStateIndex == 3) && this.IsSeenByLocalPlayer() && !this.hauntingPlayer.isPlayerDead)
            {
                if (!glitch.isPlaying)
                {
                    // Starting at a random point in the clip keeps each return of the sound from
                    // beginning at the same spot.
                    glitch.time = UnityEngine.Random.Range(0f, glitch.clip.length);
                    glitch.Play();
                }
                // Volume peaks at 0.5 at 4 units or closer and falls to 0 at 7.
                glitch.volume = fade * 0.5f;
            }
            else if (!this.hauntingLocalPlayer && (this.currentBehaviourStateIndex == 2 || this.currentBehaviourStateIndex == 3) && this.IsSeenByLocalPlayer() && !StartOfRound.Instance.localPlayerController.isPlayerDead)
            {
                if (!glitch.isPlaying)
                {
                    glitch.time = UnityEngine.Random.Range(0f, glitch.clip.length);
                    glitch.Play();
                }
                glitch.volume = 0.05f;
            }
            else
            {
                // Stopping also clears volume, so the next start always sets the volume again.
                if (glitch.isPlaying) glitch.Stop();
                glitch.volume = 0f;
            }
            // States 0 and 1 stand still with the walk animation off. State 2 walks at 3.75 with
            // the animator at 1.25x, and state 3 at 5.25 with 1.75x.
            switch (this.currentBehaviourStateIndex)
            {
                case 0:
                    this.agent.speed = 0f;

                    this.creatureAnimator.speed = 1.0f;
                    this.creatureAnimator.SetBool("walk", false);
                    break;
                case 1:
                    this.agent.speed = 0f;

                    this.creatureAnimator.speed = 1.0f;
                    this.creatureAnimator.SetBool("walk", false);
                    break;
                case 2:
                    this.agent.speed = 3.75f;

                    this.creatureAnimator.speed = 1.25f;
                    this.creatureAnimator.SetBool("walk", true);
                    break;
                case 3:
                    this.agent.speed = 5.25f;

                    this.creatureAnimator.speed = 1.75f;
                    this.creatureAnimator.SetBool("walk", true);
                    break;
            }
            // Both materials of the first renderer get the same fade. On every client except the
            // haunted one this is 1.
            this.skinnedMeshRenderers[0].materials[0].SetFloat("_Distance", fade);
            this.skinnedMeshRenderers[0].materials[1].SetFloat("_Distance", fade);
        }

        /// <summary>
        /// The door's NetworkObject is expected three parents above the trigger. If that object has
        /// no NetworkObject, the method logs and stops. Only the owner sends the bash request, and
        /// the server relays it to every client.
        /// </summary>
        public void OnCollideWithDoor(InteractTrigger trigger)
        {
            Diversity.mls.LogDebug("Door found!");
            NetworkObject networkObject = trigger.transform.parent.parent.parent.GetComponent<NetworkObject>();
            if (!networkObject)
            {
                Diversity.mls.LogDebug("Door not found!!!");
                return;
            }
            if (IsOwner)
            {
                this.BashDoorServerRpc(networkObject);
            }
        }

        /// <summary>
        /// Ownership is required here, unlike the other ServerRpcs, so only the owner's request
        /// goes through.
        /// </summary>
        [ServerRpc(RequireOwnership = true)]
        public void BashDoorServerRpc(NetworkObjectReference netObjRef)
        {
            BashDoorClientRpc(netObjRef);
        }

        /// <summary>
        /// Each client breaks its own copy of the door. Any exception from BashDoor is treated as
        /// an unexpected door layout: doorSpeedMultiplier becomes 1, against 0 after a successful
        /// bash.
        /// </summary>
        [ClientRpc]
        public void BashDoorClientRpc(NetworkObjectReference netObjRef)
        {
            try
            {
                BashDoor(netObjRef);
                enemyType.doorSpeedMultiplier = 0f;
            }
            catch (Exception ex)
            {
                Diversity.mls.LogDebug("Door structure not vanilla! Opening it normally instead!\n\n Reason: " + ex);
                enemyType.doorSpeedMultiplier = 1f;
            }
        }

        /// <summary>
        /// Looks for a child whose name contains SteelDoor (if several match, the last one wins),
        /// then its DoorMesh and that mesh's Cube. A missing DoorMesh or Cube returns quietly,
        /// while other missing parts throw into the caller's catch. A Rigidbody already on DoorMesh
        /// marks a door that was already bashed, and an open door is left alone.
        /// </summary>
        public void BashDoor(NetworkObjectReference netObjRef)
        {
            Diversity.mls.LogDebug("Entering door!");
            if(netObjRef.TryGet(out NetworkObject networkObject))
            {
                Diversity.mls.LogDebug("NetworkObject found!");
                Transform realDoor = null;
                foreach(Transform child in networkObject.transform)
                {
                    if(child.gameObject.name.Contains("SteelDoor"))
                    {
                        realDoor = child.Find("DoorMesh");
                    }
                }
                if(!realDoor) return;
                Diversity.mls.LogDebug("doorMesh found!");
                Transform doorCube = realDoor.Find("Cube");
                if(!doorCube) return;
                Diversity.mls.LogDebug("cube found!");
                Collider doorCollider = doorCube.gameObject.GetComponent<BoxCollider>();
                InteractTrigger trigger = doorCube.gameObject.GetComponent<InteractTrigger>();
                Animator doorAnimator = realDoor.gameObject.GetComponent<Animator>();
                GameObject doorFrame = doorCollider.transform.parent.parent.Find("DoorFrame").gameObject;

                if (!doorCollider.transform.parent.gameObject.GetComponent<Rigidbody>())
                {
                    if (!doorAnimator.GetBool("Open"))
                    {
                        Diversity.mls.LogDebug("Bashing door!!");
                        trigger.interactable = false;
                        // The animator is turned off so it no longer drives the door transform
                        // that the Rigidbody will move.
                        doorAnimator.enabled = false;

                        BoxCollider[] boxColliders = doorCollider.gameObject.GetComponents<BoxCollider>();

                        // Removing the lock and the NavMeshObstacle leaves the doorway free. A
                        // locked door no longer blocks the enemy once it is down.
                        DoorLock doorLockScript = doorCollider.gameObject.GetComponent<DoorLock>();
                        if (doorLockScript)
                        {
                            Diversity.mls.LogDebug("Destroying door lock!");
                            UnityEngine.Object.Destroy(doorLockScript);
                        }
                        NavMeshObstacle navMeshObstacle = doorCollider.gameObject.GetComponent<NavMeshObstacle>();
                        if(navMeshObstacle)
                        {
                            Diversity.mls.LogDebug("Destroying obstacle!");
                            UnityEngine.Object.Destroy(navMeshObstacle);
                        }

                        // Only solid colliders are resized before the fall. Trigger colliders keep
                        // their size here and in RemoveCollider.
                        foreach (BoxCollider boxCollider in boxColliders)
                        {
                            if(!boxCollider.isTrigger)
                            {
                                boxCollider.size = new Vector3(0.45f, 0.9f, 0.97f);
                            }
                        }

                        doorCollider.gameObject.layer = 20;

                        DiversitySoundManager.PlaySound(DiversitySoundManager.SoundType.DoorSlam, true, 1f, 1f, false, doorCollider.transform.position, 32f, 0f, 0f);
                        
                        // Added on DoorMesh, the Cube's parent. Its presence is what the Rigidbody
                        // check above sees on any later bash. The door is pushed with 1000 along
                        // the enemy's forward direction.
                        Rigidbody rb = doorCollider.transform.parent.gameObject.AddComponent<Rigidbody>();
                        rb.AddForce(transform.forward * 1000);
                        // After 3 seconds the fallen door is frozen and its solid colliders are
                        // removed.
                        StartCoroutine(RemoveCollider(boxColliders, rb));

                        // Every living, controlled player within 3 units of the door cube is
                        // killed on each client running this, thrown along the enemy's forward
                        // direction.
                        foreach (PlayerControllerB playerControllerB in StartOfRound.Instance.allPlayerScripts)
                        {
                            if(!playerControllerB.isPlayerDead && playerControllerB.isPlayerControlled)
                            {
                                float distance = Vector3.Distance(doorCollider.transform.position, playerControllerB.transform.position);
                                Diversity.mls.LogDebug("Distance: " + distance.ToString());
                                if(distance <= 3f)
                                {
                                    playerControllerB.KillPlayer(transform.forward * 50, true, CauseOfDeath.Bludgeoning);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Relays a chase order to all clients after checking the id. It is used by DelayTeleport
        /// with state 2 or 3.
        /// </summary>
        [ServerRpc(RequireOwnership = false)]
        public void ChasePlayerServerRpc(ulong id, int state)
        {
            if (!IsValidPlayerId(id)) return;
            ChasePlayerClientRpc(id, state);
        }

        [ClientRpc]
        public void ChasePlayerClientRpc(ulong id, int state)
        {
            PlayerControllerB player = StartOfRound.Instance.allPlayerScripts[id];
            SwitchToBehaviourState(state);
            SetMovingTowardsTargetPlayer(player);
            moveTowardsDestination = true;
            movingTowardsTargetPlayer = true;
            Diversity.mls.LogDebug($"Walker is chasing {player.playerUsername} with state {state}");
        }

        [ServerRpc(RequireOwnership = false)]
        public void StopChasingPlayerServerRpc(ulong id, int state)
        {
            if (!IsValidPlayerId(id)) return;
            StopChasingPlayerClientRpc(id, state);
        }

        [ClientRpc]
        public void StopChasingPlayerClientRpc(ulong id, int state)
        {
            PlayerControllerB player = StartOfRound.Instance.allPlayerScripts[id];

            moveTowardsDestination = false;
            movingTowardsTargetPlayer = false;

            SwitchToBehaviourState(state);

            Diversity.mls.LogDebug($"Walker stopped {player.playerUsername} with state {state}");
        }

        /// <summary>
        /// Only the owner reacts, and only to a living, controlled player with a PlayerRevamp.
        /// States 0 and 1 only log. In state 2, the heartbeat plays only if the owner is the
        /// haunted player, a blink is sent, the enemy returns to state 1, a contact is counted and
        /// the haunted player gains 0.1 insanity. In state 3, the touched player starts the sinking
        /// sequence and the haunted player gains 0.4.
        /// </summary>
        public override void OnCollideWithPlayer(Collider other)
        {
            base.OnCollideWithPlayer(other);
            PlayerControllerB player = other.gameObject.GetComponent<PlayerControllerB>();
            if (player != null && IsOwner)
            {
                if (player.isPlayerDead || !player.isPlayerControlled) return;
                PlayerRevamp revamp = player.gameObject.GetComponent<PlayerRevamp>();
                if (!revamp) return;
                if (currentBehaviourStateIndex == 0)
                {
                    Diversity.mls.LogDebug($"Touched a player in idle mode!");
                }
                else if (this.currentBehaviourStateIndex == 1)
                {
                    Diversity.mls.LogDebug($"Touched a player in lurking mode!");
                }
                else if (this.currentBehaviourStateIndex == 2)
                {
                    Diversity.mls.LogDebug($"Touched a player in haunting mode!");
                    if(this.hauntingLocalPlayer && !revamp.dressGirlHaunt)
                    {
                        DiversitySoundManager.PlaySoundBypass(DiversitySoundManager.SoundType.HeartBeat, false, 1f, 0f);
                    }
                    // The owner's hauntingLocalPlayer goes out as ignore. When the owner is the
                    // haunted player, every client blinks whether or not it sees the enemy.
                    this.BlinkServerRpc(hauntingLocalPlayer);
                    this.StopChasingPlayerServerRpc(hauntingPlayer.playerClientId, 1);
                    this.IncreaseContactAmountServerRpc();
                    this.AddInsanityToPlayerServerRpc(hauntingPlayer.playerClientId, 0.1f);
                }
                else if (this.currentBehaviourStateIndex == 3)
                {
                    Diversity.mls.LogDebug($"Touched a player in aggressive mode!");
                    Diversity.mls.LogDebug($"STARTING SEQUENCE!");
                    // State 0 keeps the enemy still and visible during the sequence, since only
                    // state 1 hides the meshes.
                    this.StopChasingPlayerServerRpc(hauntingPlayer.playerClientId, 0);
                    this.StartSequenceServerRpc(player.playerClientId);
                    this.AddInsanityToPlayerServerRpc(hauntingPlayer.playerClientId, 0.4f);
                    SetInAnimationServerRpc(player.playerClientId);
                }
            }
        }

        [ServerRpc(RequireOwnership = false)]
        public void SetInAnimationServerRpc(ulong id)
        {
            if (!IsValidPlayerId(id)) return;
            SetInAnimationClientRpc(id);
        }

        /// <summary>
        /// A null entry clears the special animation instead of setting it. Ids are already
        /// bounds-checked by the ServerRpc.
        /// </summary>
        [ClientRpc]
        public void SetInAnimationClientRpc(ulong id)
        {
            PlayerControllerB player = StartOfRound.Instance.allPlayerScripts[id];
            if (player != null)
            {
                this.inSpecialAnimationWithPlayer = player;
                this.inSpecialAnimation = true;
                Diversity.mls.LogDebug("Set in animation!");
            }
            else
            {
                this.inSpecialAnimationWithPlayer = null;
                this.inSpecialAnimation = false;
            }
        }

        /// <summary>
        /// Any client may raise the count. The value is kept per client and changed only through
        /// these ClientRpcs.
        /// </summary>
        [ServerRpc(RequireOwnership = false)]
        public void IncreaseContactAmountServerRpc()
        {
            IncreaseContactAmountClientRpc();
        }

        [ClientRpc]
        public void IncreaseContactAmountClientRpc()
        {
            IncreaseContactAmount();
        }

        private void IncreaseContactAmount()
        {
            contactAmount++;
            Diversity.mls.LogDebug("Increasing contact amount!");
        }

        [ServerRpc(RequireOwnership = false)]
        public void ResetContactAmountServerRpc()
        {
            ResetContactAmountClientRpc();
        }

        [ClientRpc]
        public void ResetContactAmountClientRpc()
        {
            contactAmount = 0;
            Diversity.mls.LogDebug("Reseting contact amount!");
        }

        [ServerRpc(RequireOwnership = false)]
        public void StartSequenceServerRpc(ulong id)
        {
            if (!IsValidPlayerId(id)) return;
            StartSequenceClientRpc(id);
        }

        [ClientRpc]
        public void StartSequenceClientRpc(ulong id)
        {
            StartCoroutine(StartSequence(id));
        }

        [ServerRpc(RequireOwnership = false)]
        public void BlinkServerRpc(bool ignore = false)
        {
            BlinkClientRpc(ignore);
        }

        /// <summary>
        /// Without ignore, only clients that currently see the enemy blink. With ignore, every
        /// client blinks.
        /// </summary>
        [ClientRpc]
        public void BlinkClientRpc(bool ignore = false)
        {
            if (IsSeenByLocalPlayer() && !ignore)
            {
                StartCoroutine(DiversityManager.Blink());
                Diversity.mls.LogDebug("Blinking on local client!");
            }
            else if(ignore)
            {
                StartCoroutine(DiversityManager.Blink());
                Diversity.mls.LogDebug("Blinking on local client!");
            }
        }

        /// <summary>
        /// Runs on every client for the touched player. It spawns a hole decal at the player's
        /// feet, starts a slow sinking, hinders movement heavily and locks the view onto the enemy
        /// head's position at that moment. After 9 seconds, the owner asks for a teleport to the
        /// stairs, each client undoes every change, and the owner sends a sight-gated blink and
        /// puts the enemy in state 1.
        /// </summary>
        public IEnumerator StartSequence(ulong id)
        {
            PlayerControllerB player = StartOfRound.Instance.allPlayerScripts[id];
            PlayerRevamp rev = player.gameObject.GetComponent<PlayerRevamp>();
            GameObject decal = ContentLoader.MainAssets.LoadAsset<GameObject>("Assets/custom/diversity/walker/Decal/HoleDecal.prefab");
            GameObject decalInstance = UnityEngine.Object.Instantiate(decal, player.transform.position, UnityEngine.Quaternion.Euler(90, 0, 0));
            player.sourcesCausingSinking++;
            player.sinkingSpeedMultiplier = 0.1f;
            player.inAnimationWithEnemy = this;
            rev.sinkingFromWalker = true;
            rev.forceLook = true;
            rev.forceLookPosition = this.enemyHead.position;
            player.isMovementHindered = 1;
            player.hinderedMultiplier = 100f;
            yield return new WaitForSeconds(9f);
            if(this.IsOwner)
            {
                StartOfRoundRevamp.Instance.TeleportToStairsServerRpc(player.playerClientId);
                Diversity.mls.LogDebug("Teleporting to stairs!");
            }
            // sourcesCausingSinking is a counter, so it is decremented rather than zeroed. Other
            // sinking sources stay counted.
            player.sourcesCausingSinking--;
            player.sinkingSpeedMultiplier = 0f;
            player.inAnimationWithEnemy = null;
            rev.forceLook = false;
            rev.forceLookPosition = Vector3.zero;
            this.inSpecialAnimationWithPlayer = null;
            this.inSpecialAnimation = false;
            rev.sinkingFromWalker = false;
            player.isMovementHindered = 0;
            player.hinderedMultiplier = 0f;
            if(this.IsOwner)
            {
                this.BlinkServerRpc();
                this.StopChasingPlayerServerRpc(player.playerClientId, 1);
            }
            // From here on, Update hides the enemy on this client and the AI methods return early.
            isDisabled = true;
            yield break;
        }

        /// <summary>
        /// Returns whether the agent's CalculatePath found a path to pos, and fills the given path
        /// object for the caller.
        /// </summary>
        public bool CanReachDestination(Vector3 pos, NavMeshPath path)
        {
            if(this.agent.CalculatePath(pos, path))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Any one of three points is enough: the body, the head, or lookposition. A partly covered
        /// enemy still counts as seen.
        /// </summary>
        private bool IsSeenByLocalPlayer()
        {
            return StartOfRound.Instance.localPlayerController.HasLineOfSightToPosition(transform.position, 45f, 60, -1f) || StartOfRound.Instance.localPlayerController.HasLineOfSightToPosition(this.enemyHead.position, 45f, 60, -1f) || StartOfRound.Instance.localPlayerController.HasLineOfSightToPosition(this.lookposition.position, 45f, 60, -1f);
        }

        /// <summary>
        /// Silent outside states 2 and 3. The haunted client hears steps only while it sees the
        /// enemy, with 7 as the distance argument. Every other client always gets them, with 32.
        /// </summary>
        public void PlayFootStep()
        {
            if (this.currentBehaviourStateIndex != 2 && this.currentBehaviourStateIndex != 3) return;
            if (hauntingLocalPlayer)
            {
                if(IsSeenByLocalPlayer())
                {
                    DiversitySoundManager.PlaySound(DiversitySoundManager.SoundType.WalkerFootStep, true, 1f, 0f, false, transform.position, 7f, 0f, 0f);
                }
            }
            else
            {
                DiversitySoundManager.PlaySound(DiversitySoundManager.SoundType.WalkerFootStep, true, 1f, 0f, false, transform.position, 32f, 0f, 0f);
            }
        }

        [ServerRpc(RequireOwnership = false)]
        public void AddInsanityToPlayerServerRpc(ulong id, float insanity)
        {
            if (!IsValidPlayerId(id)) return;
            AddInsanityToPlayerClientRpc(id, insanity);
        }

        /// <summary>
        /// Adds to insaneMultiplier on the player's PlayerRevamp, on every client. Dead or
        /// uncontrolled players are skipped.
        /// </summary>
        [ClientRpc]
        public void AddInsanityToPlayerClientRpc(ulong id, float insanity)
        {
            PlayerControllerB player = StartOfRound.Instance.allPlayerScripts[id];
            if (!player.isPlayerDead && player.isPlayerControlled)
            {
                PlayerRevamp revamp = player.gameObject.GetComponent<PlayerRevamp>();
                if(!revamp) return;
                revamp.insaneMultiplier += insanity;
                Diversity.mls.LogDebug($"Adding {insanity} insanity to {player.playerUsername}!");
            }
        }

        /// <summary>
        /// Shuffles the enemy's AI nodes and returns the first one, snapped to the NavMesh, that
        /// has at least one player camera within maxDistance and whose Linecast from every such
        /// camera hits something. Nodes with no camera in range are rejected, so a result is always
        /// near some player. Example: cameras at 20 and 40 units, both blocked, gives a pick; one
        /// clear line moves on to the next node. If no node passes, it returns Vector3.zero.
        /// </summary>
        private Vector3 FindPositionOutOfLOS(float maxDistance = 50.0f)
        {
            List<GameObject> allAINodes = this.allAINodes.OrderBy(x => UnityEngine.Random.value).ToList();

            for (int i = 0; i < allAINodes.Count; i++)
            {
                for(int j = 0; j < StartOfRound.Instance.allPlayerScripts.Length; j++)
                {
                    if(Vector3.Distance(StartOfRound.Instance.allPlayerScripts[j].gameplayCamera.transform.position, allAINodes[i].transform.position) <= maxDistance)
                    {
			            Diversity.mls.LogDebug(Physics.Linecast(StartOfRound.Instance.allPlayerScripts[j].gameplayCamera.transform.position, allAINodes[i].transform.position, StartOfRound.Instance.collidersAndRoomMaskAndDefault));
				        this.checkIfNotInLOS.Add(Physics.Linecast(StartOfRound.Instance.allPlayerScripts[j].gameplayCamera.transform.position, allAINodes[i].transform.position, StartOfRound.Instance.collidersAndRoomMaskAndDefault));
                    }
                }
                // Count > 0 rejects nodes with no camera within range. A single clear line (false)
                // rejects the node.
                if(!this.checkIfNotInLOS.ToList().Contains(false) && this.checkIfNotInLOS.ToList().Count > 0)
                {
                    Diversity.mls.LogDebug($"Found position with AI nodes within {maxDistance} units.");
                    this.checkIfNotInLOS.Clear();
                    return RoundManager.Instance.GetNavMeshPosition(allAINodes[i].transform.position, navHit);
                }
                else
                {
                    this.checkIfNotInLOS.Clear();
                }
            }
            return Vector3.zero;
        }

        /// <summary>
        /// Freezes the door with isKinematic, then shrinks, zero-sizes and disables its solid
        /// colliders. Trigger colliders are left as they are.
        /// </summary>
        public IEnumerator RemoveCollider(BoxCollider[] colliders, Rigidbody rb)
        {
            yield return new WaitForSeconds(3f);
            rb.isKinematic = true;
            foreach (BoxCollider collider in colliders)
            {
                if (!collider.isTrigger)
                {
                    collider.gameObject.transform.localScale = Vector3.zero;
                    collider.size = Vector3.zero;
                    collider.enabled = false;
                }
            }
            yield break;
        }
    }
}
