/*
 * Sits on the same object as a FlowermanAI. Every frame while that enemy is alive, it flickers lit
 * lights within Configuration.brakenRange, disables radar boosters in range and sets isHaunted on
 * nearby players. CheckAnger compares angerLevel with DiversityManager.angerMax: between zero and
 * the maximum it flickers all lights, and at the maximum it triggers the scream, permanent power
 * loss and anger mode. A separate 200-second timer rolls Configuration.breakerChance to trip the
 * breakers. Each ServerRpc only relays to its ClientRpc, so any client can start an effect that
 * then runs on every client.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;
using Random = UnityEngine.Random;

namespace DiversityRemastered.Monsters
{
    public class BrakenRevamp : NetworkBehaviour
    {
        /// <summary>
        /// Compared with DiversityManager.angerMax in CheckAnger and DelayVoice; walkie
        /// transmissions play only while the two are equal.
        /// </summary>
        public int angerLevel = 0;
        public bool kidnapped = false;
        public FlowermanAI braken;
        /// <summary>
        /// Set by MaxAngerClientRpc and cleared when MaxAnger finishes, so CheckAnger cannot
        /// re-enter the max-anger branch for that 0.5–2 s window.
        /// </summary>
        bool isAngered = false;
        /// <summary>
        /// Seconds accumulated in Update; reset to 0 each time it reaches 200.
        /// </summary>
        public float interval = 0;
        
        void Start()
        {
            // If there is no FlowermanAI, braken is null: Update then skips the per-frame checks
            // but still runs the breaker timer.
            braken = gameObject.GetComponent<FlowermanAI>();
        }

        public void CheckLights()
        {
            // Iterates a copied list, so adding to DiversityManager's collections during the loop
            // does not disturb enumeration.
            foreach (Animator lightAnimator in DiversityManager.brackenLights.ToList())
            {
                if (lightAnimator == null) continue;
                float dist = Vector3.Distance(lightAnimator.transform.position, transform.position);

                // A light already in affectedLights has a FlickerLight coroutine pending or
                // running, so it is not started twice.
                bool flickering = false;
                foreach (Animator affectedLight in DiversityManager.affectedLights.ToList())
                {
                    if (affectedLight == null) continue;
                    if (affectedLight == lightAnimator)
                    {
                        flickering = true;
                    }
                }

                if (dist <= Configuration.brakenRange.Value)
                {
                    if (!flickering)
                    {
                        // Only lights whose "on" bool is true are flickered; a light switched off
                        // stays untouched.
                        if (lightAnimator.GetBool("on"))
                        {
                            DiversityManager.affectedLights.Add(lightAnimator);
                            StartCoroutine(FlickerLight(lightAnimator));
                        }
                    }
                }   
            }
        }
        
        public void CheckRadars()
        {
            foreach (RadarBoosterItem radar in DiversityManager.radarBoosters.ToList())
            {
                float dist = Vector3.Distance(radar.transform.position, transform.position);
                
                if (dist <= Configuration.brakenRange.Value)
                {
                    // Boosters are only switched off here; nothing in this class switches them
                    // back on.
                    if (radar.radarEnabled)
                    {
                        radar.EnableRadarBooster(false);
                    }
                }
                
            }
        }
        
        
        public void CheckPlayers()
        {
            foreach (PlayerControllerB player in StartOfRound.Instance.allPlayerScripts.ToList())
            {
                if (player == null) continue;
                
                if (player.isPlayerDead || !player.isPlayerControlled) continue;
                float dist = Vector3.Distance(player.transform.position, transform.position);
                
                // isHaunted is recomputed each frame: true inside brakenRange and false outside
                // it. Dead or uncontrolled players are skipped, so their flag keeps its last
                // value, and players without a PlayerRevamp are ignored.
                Player.PlayerRevamp playerRevamp = player.gameObject.GetComponent<Player.PlayerRevamp>();
                if (dist <= Configuration.brakenRange.Value)
                {
                    if (playerRevamp != null)
                    {
                        playerRevamp.isHaunted = true;
                    }
                }
                else
                {
                    if (playerRevamp != null)
                    {
                        playerRevamp.isHaunted = false;
                    }
                }
            }
        }

        /// <summary>
        /// RequireOwnership = false lets any client ask the server, which relays to every client;
        /// each one finishes the kill animation 2 s later.
        /// </summary>
        [ServerRpc(RequireOwnership = false)]
        public void ResetAnimationServerRpc()
        {
            ResetAnimationClientRpc();
        }

        [ClientRpc]
        public void ResetAnimationClientRpc()
        {
            ResetAnimation();
        }
        
        public void ResetAnimation()
        {
            StartCoroutine(ResetAnimationCoroutine());
        }

        public IEnumerator ResetAnimationCoroutine()
        {
            yield return new WaitForSeconds(2f);
            gameObject.GetComponent<FlowermanAI>().FinishKillAnimation(false);
        }

        public void CheckInterval()
        {
            // breakerChance is a percentage: a value of 25 gives a 0.25 chance on each 200-second
            // check.
            if (Random.value < Configuration.breakerChance.Value / 100f)
            {
                RoundManager.Instance.TurnBreakerSwitchesOff();
                // Clients that are not the server also fire the power-switch event and turn all
                // lights off locally.
                if (!RoundManager.Instance.IsServer)
                {
                    RoundManager.Instance.onPowerSwitch.Invoke(false);
                    RoundManager.Instance.TurnOnAllLights(false);
                }
            }
        }

        public void CheckAnger(PlayerControllerB player)
        {
            // Levels 1 to angerMax−1 flicker the lights; level 0, or any level above angerMax,
            // does nothing.
            if (angerLevel < DiversityManager.angerMax && angerLevel > 0)
            {
                FlickerLightsServerRpc();
            }
            else if (angerLevel == DiversityManager.angerMax && !isAngered)
            {
                MaxAngerServerRpc();
                // When braken is null this returns after the scream RPC, so targeting and anger
                // mode are skipped.
                if (braken == null) return;
                if (Configuration.chaseTriggerer.Value && player != null)
                {
                    braken.SetMovingTowardsTargetPlayer(player);
                    // Ownership goes to the triggering player's client unless a kill animation is
                    // playing or the enemy already targets the local player.
                    if (!braken.inKillAnimation && braken.targetPlayer != GameNetworkManager.Instance.localPlayerController)
                    {
                        braken.ChangeOwnershipOfEnemy(player.actualClientId);
                    }
                }
                
                braken.EnterAngerModeClientRpc(Configuration.brakenAngerTime.Value);
                braken.EnterAngerModeServerRpc(Configuration.brakenAngerTime.Value);
            }
        }

        public void TransmitWalkie(AudioClip clip)
        {
            WalkieTalkie[] walkies = FindObjectsOfType<WalkieTalkie>();
            StartCoroutine(DelayVoice(walkies, clip));
        }

        /// <summary>
        /// The 2 s waits run one after another: three walkies in use play at about 2, 4 and 6 s.
        /// Anger is rechecked per walkie, so a drop below angerMax skips the rest.
        /// </summary>
        public IEnumerator DelayVoice(WalkieTalkie[] walkies, AudioClip clip)
        {
            foreach (WalkieTalkie walkie in walkies)
            {
                if (angerLevel == DiversityManager.angerMax)
                {
                    if (walkie.isBeingUsed)
                    {
                        yield return new WaitForSeconds(2f);
                        walkie.target.PlayOneShot(clip);
                        Diversity.mls.LogDebug("Bracken Transmiting audio.");
                    }
                }
            }
        }
        
        /// <summary>
        /// The source is enabled for 7 s in total. After 0.5 s every CaveDwellerAI starts crying,
        /// through the ServerRpc if this peer owns it and through the ClientRpc otherwise.
        /// </summary>
        public IEnumerator PlayScream(AudioSource audio)
        {
            audio.enabled = true;
            yield return new WaitForSeconds(0.5f);
            CaveDwellerAI[] ais = FindObjectsOfType<CaveDwellerAI>();
            
            foreach (CaveDwellerAI ai in ais)
            {
                if (ai.IsOwner)
                    ai.SetBabyCryingServerRpc(true);
                else 
                    ai.SetBabyCryingClientRpc(true);
            }
            yield return new WaitForSeconds(6.5f);
            audio.enabled = false;
        }

        [ServerRpc(RequireOwnership = false)]
        public void MaxAngerServerRpc()
        {
            MaxAngerClientRpc();
        }

        [ClientRpc]
        public void MaxAngerClientRpc()
        {
            isAngered = true;
            StartCoroutine(MaxAnger());
        }

        public IEnumerator MaxAnger()
        {
            yield return new WaitForSeconds(Random.Range(0.5f, 2f));
            DiversitySoundManager.PlaySound(DiversitySoundManager.SoundType.BrackenScream, true);
            // This is set before SwitchPower, and FlickerLight checks it, so lights are not
            // flickered after the scream.
            RoundManager.Instance.powerOffPermanently = true;
            RoundManager.Instance.SwitchPower(false);
            HUDManager.Instance.ShakeCamera(ScreenShakeType.Long);
            isAngered = false;
            yield break;
        }

        [ServerRpc(RequireOwnership = false)]
        public void FlickerLightsServerRpc()
        {
            FlickerLightsClientRpc();
        }

        [ClientRpc]
        public void FlickerLightsClientRpc()
        {
            StartCoroutine(FlickerAllLights());
        }
        
        public IEnumerator FlickerAllLights()
        {
            // Each client picks its own delay, so the flicker can start at slightly different
            // moments on different machines.
            yield return new WaitForSeconds(Random.Range(0.5f, 2f));
            RoundManager.Instance.FlickerLights();
        }
        
        public IEnumerator FlickerLight(Animator animator)
        {
            // The power check happens only here, at the start. If power is already off
            // permanently, the light is never removed from affectedLights and is not flickered
            // again.
            yield return new WaitForSeconds(Random.Range(0.01f, 0.2f));
            if (!RoundManager.Instance.powerOffPermanently)
            {
                animator.SetBool("on", false);
                yield return new WaitForSeconds(Random.Range(0.01f, 0.2f));
                animator.SetBool("on", true);
                yield return new WaitForSeconds(Random.Range(0.01f, 0.2f));
                animator.SetBool("on", false);
                yield return new WaitForSeconds(Random.Range(0.01f, 0.2f));
                animator.SetBool("on", true);
                yield return new WaitForSeconds(Random.Range(0.01f, 0.2f));
                animator.SetBool("on", false);
                yield return new WaitForSeconds(Random.Range(0.01f, 0.2f));
                animator.SetBool("on", true);
                yield return new WaitForSeconds(Random.Range(0.01f, 0.2f));
                animator.SetBool("on", false);
                // After seven toggles ending "off", the light stays dark for 60–120 s.
                yield return new WaitForSeconds(Random.Range(60f, 120f));
                // It is removed before being switched on, so CheckLights can pick it up again on a
                // later frame if it is still in range.
                DiversityManager.affectedLights.Remove(animator);
                animator.SetBool("on", true);
                yield break;
            }
        }

        void Update()
        {
            interval += Time.deltaTime;

            if (interval >= 200)
            {
                interval = 0;
                CheckInterval();
            }
            // The breaker timer above keeps running even with no FlowermanAI or a dead one.
            if (braken == null) return;
            if (!braken.isEnemyDead)
            {
                CheckLights();
                CheckPlayers();
                CheckRadars();
            }
        }
    }
}
