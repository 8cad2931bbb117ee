/*
 * Drives a monster that hides unseen, takes over a free vent and lunges out of it at players. Each
 * state change goes through a ServerRpc that forwards to a ClientRpc, so every client runs the
 * same logic. Most of that logic only touches sounds, effects and local flags. Only the owner
 * picks vents, sets the slam count, moves the transform and toggles colliders and meshes. The main
 * cycle is LurkForVent, then FoundVent, then AngerWatcher and GracePeriod, then grab or slam, then
 * FinishAnimation, then ResetCurrentVent. The isHidden and inAnimation flags decide through IsBusy
 * whether new triggers are ignored.
 */
using UnityEngine;
using System.Linq;
using System.Collections;
using DiversityRemastered.Misc;
using GameNetcodeStuff;
using Unity.Netcode;
using System.Collections.Generic;

namespace DiversityRemastered.Monsters
{
	public class WatcherAI : DiversityAI
	{
		/// <summary>
		/// Planned number of slams in one attack; Slam goes back to idle once currentSlam reaches
		/// slamAmount - 1. SetSlamAmount overwrites it.
		/// </summary>
		int slamAmount = 2;
		/// <summary>
		/// Animator speed that SetSpeed applies during slams. It grows by 0.35 for each slam above
		/// two.
		/// </summary>
		float slamSpeed = 1f;
		int currentSlam = 0;
		bool finishedSlamming = false;
		/// <summary>
		/// True from the end of GracePeriod until a grab starts or SetSpeed runs. While it is set,
		/// a hand touch grabs the player instead of damaging them.
		/// </summary>
		bool tryingToGrab = false;
		bool grabbingPlayer = false;
		/// <summary>
		/// Seconds since the last anger or hit sound. After 60 seconds the owner asks for the vent
		/// to be given up.
		/// </summary>
		float inactiveTime = 0f;

		[Header("Watcher AI")]
		public Transform hand = null!;
		public RuntimeAnimatorController newAnimator = null!;
		public Material tunnelMat = null!;
		public Transform grabPoint = null!;
		public Transform ikTarget = null!;
		public AudioSource breathing = null!;
		public UnityEngine.VFX.VisualEffect blood = null!;
		public UnityEngine.VFX.VisualEffect bloodSlam = null!;
		public UnityEngine.VFX.VisualEffect smoke = null!;
		/// <summary>
		/// Bone of the targeted player. Update copies its position into ikTarget every frame so the
		/// hand's IK follows them.
		/// </summary>
		[HideInInspector] public Transform targetPoint = null!;

		DeadBodyInfo deadBody = null!;
		EnemyVent currentVent = null!;
		EnemyVent lastVent = null!;
		/// <summary>
		/// The occupied vent's own spawnTime, kept while it is replaced with float.MaxValue and put
		/// back by ResetCurrentVent.
		/// </summary>
		float oldTimer;
		bool isHidden = false;
		bool inAnimation = false;

		public override void Awake()
		{
			base.Awake();

			// Keeps the looping breath audible only within 8 units.
			breathing.maxDistance = 8f;
			breathing.spread = 25f;
			blood.playRate = 1.5f;
			bloodSlam.playRate = 1.5f;
		}

		public override void Start()
		{
			base.Start();

			// Starts hidden with colliders and meshes off until a vent is found.
			isHidden = true;
			if (IsOwner)
			{
				ChangeCollidersStateServerRpc(false);
				ChangeMeshesStateServerRpc(false);
			}
			if (isHidden && IsOwner) LurkForVentServerRpc();
		}

		public override void Update()
		{
			base.Update();

			inactiveTime += Time.deltaTime;
			if (targetPoint != null) { ikTarget.position = targetPoint.position; }
			// ResetCurrentVent ignores the request while busy or already hidden, so this only
			// gives up an idle, occupied vent.
			if (inactiveTime >= 60f)
			{
				inactiveTime = 0;
				if (IsOwner) ResetCurrentVentServerRpc();
			}

			// Breathing only plays while the monster sits in a vent without animating.
			if (IsBusy() && breathing.isPlaying) breathing.Pause();
			else if (!IsBusy() && !breathing.isPlaying) breathing.Play();
		}

		public override void OnHit(PlayerControllerB player, int damage, AICollisionDetection source)
		{
			base.OnHit(player, damage, source);
			if (IsBusy()) return;

			// Hitting the vent: 10% of hits anger it in faster mode, and the rest scream and drive
			// it out. Separately, each hit has a 25% chance to drop a disk.
			if (source.sourceName == "Vent")
			{
				if (UnityEngine.Random.value <= 0.1f) { AngerWatcherServerRpc(player.playerClientId, true); }
				else
				{
					HitSoundServerRpc();
					ResetCurrentVentServerRpc();
				}
				if (UnityEngine.Random.value <= 0.25f)
				{
					SpawnWatcherDiskServerRpc();
				}
			}
		}

		[ServerRpc(RequireOwnership = false)]
		public void SpawnWatcherDiskServerRpc()
		{
			SpawnWatcherDiskClientRpc();
		}

		[ClientRpc]
		public void SpawnWatcherDiskClientRpc()
		{
			SpawnWatcherDisk();
		}

		public void SpawnWatcherDisk()
		{
			// Every client gets the RPC, but only the owner spawns the disk, a quarter unit behind
			// the monster.
			if (IsOwner) DiversityManager.SpawnDisk("Sub-30", transform.position - transform.forward * 0.25f, false, false);
		}

		public override void OnPlayerCollide(PlayerControllerB player, AICollisionDetection source)
		{
			base.OnPlayerCollide(player, source);

			// The detector angers the monster, with a 50% chance of the faster variant. The owner
			// alone sends the request, so there is one request per touch.
			if (source.sourceName == "PlayerDetector")
			{
				if (IsBusy()) return;

				if (IsOwner)
				{
					AngerWatcherServerRpc(player.playerClientId, UnityEngine.Random.value > 0.5f);
				}
			}
			else if (source.sourceName == "Hand")
			{
				if (IsOwner && tryingToGrab)
				{
					GrabPlayerServerRpc(player.playerClientId);
				}

				// Outside a grab attempt the hand only hurts the player. Only the touched player's
				// own client applies the 50 damage, so it is applied once.
				if (!tryingToGrab && player.IsOwner)
				{
					player.DamagePlayer(50, true, true, CauseOfDeath.Bludgeoning, 0, false, Vector3.down * 10);
				}
			}
		}

		[ServerRpc(RequireOwnership = false)]
		public void HitSoundServerRpc()
		{
			HitSoundClientRpc();
		}

		[ClientRpc]
		public void HitSoundClientRpc()
		{
			HitSound();
		}

		public void HitSound()
		{
			inactiveTime = 0f;

			AudioSource source = DiversitySoundManager.PlaySound(
				type: DiversitySoundManager.SoundType.WatcherScreamHit,
				loop: true,
				volume: 1f,
				mix: 0.5f,
				fade: false,
				pos: currentVent.transform.position,
				followObject: null,
				range: 64f,
				delay: 0f,
				distFromPlayer: 7f);

			// Adds a reverb filter to the returned screaming source. It uses a fully wet mix and a
			// 5 second decay.
			AudioReverbFilter reverb = source.gameObject.AddComponent<AudioReverbFilter>();
			reverb.reverbPreset = AudioReverbPreset.User;
			reverb.dryLevel = 0f;
			reverb.room = 0f;
			reverb.roomHF = 0f;
			reverb.roomLF = 0f;
			reverb.decayTime = 5f;
			reverb.decayHFRatio = 0.5f;
			reverb.reflectionsLevel = -1000f;
			reverb.reflectionsDelay = 0f;
			reverb.reverbLevel = 0f;
			reverb.reverbDelay = 0.04f;
			reverb.hfReference = 5000f;
			reverb.lfReference = 250f;
			reverb.diffusion = 100f;
			reverb.density = 100f;
		}

		[ServerRpc(RequireOwnership = false)]
		public void AngerWatcherServerRpc(ulong id, bool faster = false)
		{
			AngerWatcherClientRpc(id, faster);
		}

		[ClientRpc]
		public void AngerWatcherClientRpc(ulong id, bool faster = false)
		{
			AngerWatcher(StartOfRound.Instance.allPlayerScripts[id], faster);
		}

		public void AngerWatcher(PlayerControllerB player, bool faster = false)
		{
			if (IsBusy()) return;
			// Set before anything else, so IsBusy rejects any further anger until FinishAnimation
			// clears it.
			inAnimation = true;

			float offset = 0f;
			if (faster)
			{
				// The faster variant delays the scream by 0.3 to 0.65 s and shortens the grace
				// period by the same amount.
				offset = UnityEngine.Random.Range(0.3f, 0.65f);
			}

			inactiveTime = 0f;
			DiversitySoundManager.PlaySound(
				type: DiversitySoundManager.SoundType.WatcherScream,
				loop: true,
				volume: 1f,
				mix: 0.5f,
				fade: false,
				pos: currentVent.transform.position,
				range: 32f,
				delay: offset);

			// Random.Range(2, 4) on ints gives 2 or 3, which is scaled by the multiplier clamped
			// to 1 to 2. For example, 3 × 1.4 = 4.2 rounds to 4 slams.
			if (IsOwner) SetSlamAmountServerRpc(Mathf.RoundToInt(UnityEngine.Random.Range(2, 4) * Mathf.Clamp(Configuration.watcherSlamMultiplier.Value, 1f, 2f)));

			StartCoroutine(GracePeriod(player, offset));
			Diversity.mls.LogDebug($"{enemyName} has been angered by {player.playerUsername}! Faster: {faster} | {offset}");
		}

		public IEnumerator GracePeriod(PlayerControllerB player, float offset = 0f)
		{
			// Waits 0.65 s minus the offset. With the largest offset of 0.65 the wait is zero.
			yield return new WaitForSeconds(Mathf.Clamp01(0.65f - offset));
			targetPoint = player.transform.Find("ScavengerModel/metarig/spine/spine.001/spine.002");
			enemyAnimator!.SetTrigger("Open");

			DiversitySoundManager.PlaySound(
				type: DiversitySoundManager.SoundType.VentHit,
				loop: true,
				volume: 1f,
				mix: 0.5f,
				fade: false,
				pos: currentVent.transform.position,
				range: 32f).pitch = UnityEngine.Random.Range(0.9f, 1.1f);

			// Only local players within 32 units of the vent feel the shake.
			if (UnityEngine.Vector3.Distance(currentVent.transform.position, StartOfRound.Instance.localPlayerController.transform.position) < 32f)
			{
				HUDManager.Instance.ShakeCamera(ScreenShakeType.Small);
			}

			enemyAnimator.SetTrigger("Grab");
			tryingToGrab = true;
		}

		[ServerRpc]
		public void GrabPlayerServerRpc(ulong id)
		{
			GrabPlayerClientRpc(id);
		}

		[ClientRpc]
		public void GrabPlayerClientRpc(ulong id)
		{
			GrabPlayer(StartOfRound.Instance.allPlayerScripts[id]);
		}

		public void GrabPlayer(PlayerControllerB player)
		{
			// Grab contacts can repeat, so this guard makes the kill and body attachment happen
			// once per attack.
			if (grabbingPlayer || deadBody != null) return;

			grabbingPlayer = true;
			tryingToGrab = false;

			Diversity.mls.LogDebug($"{enemyName} is grabbing {player.playerUsername}!");
			// Only the victim's own client kills them. Every client then waits for the synced
			// body.
			if (player.IsOwner) player.KillPlayer(Vector3.zero, true, causeOfDeath: CauseOfDeath.Mauling);
			StartCoroutine(WaitForBody(player));
		}

		public IEnumerator WaitForBody(PlayerControllerB player)
		{
			// Polls every frame until the player's corpse exists.
			yield return new WaitUntil(() => player.deadBody != null);
			Diversity.mls.LogDebug("Dead body found!!");
			deadBody = player.deadBody;
			deadBody.attachedTo = grabPoint.transform;
			// Pins the corpse by the sixth body part to the grab point and stops players or
			// enemies from taking it.
			deadBody.attachedLimb = deadBody.bodyParts[5];
			deadBody.matchPositionExactly = true;
			deadBody.canBeGrabbedBackByPlayers = false;
			deadBody.grabBodyObject.grabbable = false;
			deadBody.grabBodyObject.grabbableToEnemies = false;

			blood.SendEvent("OnPlay");
			
			foreach (Rigidbody rb in deadBody.bodyParts)
			{
				// An exclude mask of -1 removes every layer from each body part's collisions, so
				// the corpse cannot catch on geometry while carried.
				rb.GetComponent<Collider>().excludeLayers = -1;
			}

			PlayHumanScream();
		}

		public override void DoAiInterval()
		{
			base.DoAiInterval();
			// Retries every AI interval while hidden. If a search finds no usable vent, the next
			// interval tries again.
			if (isHidden && IsOwner) LurkForVentServerRpc();
		}

		[ServerRpc]
		public void LurkForVentServerRpc()
		{
			LurkForVentClientRpc();
		}

		[ClientRpc]
		public void LurkForVentClientRpc()
		{
			LurkForVent();
		}

		public void LurkForVent()
		{
			Diversity.mls.LogDebug("Watcher is lurking for a vent!");

			if (IsOwner)
			{
				// Candidates are closed, unoccupied vents other than the one used last, so the
				// monster never reuses the same vent twice in a row.
				EnemyVent[] vents = RoundManager.Instance.allEnemyVents.Where(x => !x.occupied && !x.ventIsOpen && x != lastVent).ToArray();
				Diversity.mls.LogDebug(vents.Length);
				if (vents.Length != 0)
				{
					EnemyVent selectedVent = null!;
					// There is a 65% chance to take the candidate nearest one random player inside
					// the factory. Otherwise, or when nobody is inside, a random candidate is
					// taken.
					if (UnityEngine.Random.value <= 0.65)
					{
						Diversity.mls.LogDebug("Watcher is lurking for a vent close to a player!");

						PlayerControllerB[] activePlayers = StartOfRound.Instance.allPlayerScripts.Where(x => x.isInsideFactory).ToArray();
						if (activePlayers.Length == 0)
						{				
							Diversity.mls.LogDebug("No players inside! Lurking for a random vent instead...");
							selectedVent = vents[UnityEngine.Random.Range(0, vents.Length)];
						}
						else
						{
							PlayerControllerB selectedPlayer = activePlayers[UnityEngine.Random.Range(0, activePlayers.Length)];

							float closestDistance = float.MaxValue;
							foreach (EnemyVent vent in vents)
							{
								float distance = UnityEngine.Vector3.Distance(vent.gameObject.transform.position, selectedPlayer.gameObject.transform.position);

								if (distance < closestDistance)
								{
									closestDistance = distance;
									selectedVent = vent;
								}
							}
						}
					}
					else selectedVent = vents[UnityEngine.Random.Range(0, vents.Length)];

					// Covers a nearest-vent search that left no selection.
					if (selectedVent == null) selectedVent = vents[UnityEngine.Random.Range(0, vents.Length)];
					// Vents without the expected child objects are skipped. The monster stays
					// hidden and tries again next interval.
					if (!IsVanillaVent(selectedVent)) return;

					FoundVentServerRpc(selectedVent.GetComponent<NetworkObject>());
				}
			}
		}

		[ServerRpc]
		public void FoundVentServerRpc(NetworkObjectReference netRef)
		{
			FoundVentClientRpc(netRef);
		}

		[ClientRpc]
		public void FoundVentClientRpc(NetworkObjectReference netRef)
		{
			if (netRef.TryGet(out NetworkObject networkObject, null))
			{
				if (networkObject.TryGetComponent(out EnemyVent vent))
				{
					FoundVent(vent);
				}
				else
				{
					Diversity.mls.LogError("Referenced vent not found!");
				}
			}
			else
			{
				Diversity.mls.LogError("Referenced vent not found!");
			}
		}

		public bool IsVanillaVent(EnemyVent vent)
		{
			// Accepts a vent only if it has a VentCover under Hinge, a ventTunnel and a
			// VentCoverRim, and its name contains VentEntrance.
			if (vent.transform.Find("Hinge/VentCover") == null || !vent.gameObject.name.Contains("VentEntrance") || vent.transform.Find("ventTunnel") == null || vent.transform.Find("VentCoverRim") == null) return false;
			return true;
		}

		public void FoundVent(EnemyVent vent)
		{
			currentVent = vent;
			lastVent = vent;
			// Claims the vent: it is marked occupied and disabled, its spawnTime is pushed to
			// float.MaxValue, and the vent object itself is hidden.
			oldTimer = currentVent.spawnTime;
			currentVent.occupied = true;
			currentVent.enabled = false;
			currentVent.spawnTime = float.MaxValue;
			isHidden = false;
			currentVent.gameObject.SetActive(false);

			if (IsOwner)
			{
				// Parenting to the vent with a zero local position puts the monster at the vent's
				// pivot with a fixed rotation relative to it. Unparenting with worldPositionStays
				// keeps that world pose before it is synced.
				transform.SetParent(currentVent.transform, true);
				transform.localPosition = Vector3.zero;
				transform.localRotation = Quaternion.Euler(0f, 90f, -90f);
				transform.SetParent(null, true);

				SyncTransformServerRpc(transform.position, transform.rotation);

				ChangeCollidersStateServerRpc(true);
				ChangeMeshesStateServerRpc(true);
			}

			Diversity.mls.LogDebug("Watcher found a vent!");
		}

		public void SetSpeed()
		{
			enemyAnimator!.speed = slamSpeed;
			// Once slamming starts, a hand touch deals damage instead of grabbing.
			tryingToGrab = false;
		}

		public void ResetSpeed()
		{
			enemyAnimator!.speed = 1f;
		}

		public void Slam()
		{
			DiversitySoundManager.PlaySound(
				type: DiversitySoundManager.SoundType.GroundSlam,
				loop: true,
				volume: 1f,
				mix: 0.5f,
				fade: false,
				pos: hand.position,
				range: 32f);
			smoke.SendEvent("OnPlay");

			if (deadBody != null)
			{
				DiversitySoundManager.PlaySound(
					type: DiversitySoundManager.SoundType.BloodSplat,
					loop: true,
					volume: 1f,
					mix: 0.5f,
					fade: false,
					pos: hand.position,
					range: 32f);
				bloodSlam.SendEvent("OnPlay");
			}

			float distance = Vector3.Distance(hand.position, StartOfRound.Instance.localPlayerController.transform.position);
			if (distance < 32f)
			{
				HUDManager.Instance.ShakeCamera(ScreenShakeType.Small);
			}

			// Within 4 units the local player takes round(8 - 2 × distance), so 1 unit gives 6
			// damage and 3.9 units gives 0. The push points from the player toward the hand.
			if (distance < 4f)
			{
				Vector3 velocity = (hand.position - StartOfRound.Instance.localPlayerController.transform.position).normalized;
				StartOfRound.Instance.localPlayerController.DamagePlayer(Mathf.RoundToInt(8f - (distance * 2f)), true, true, CauseOfDeath.Bludgeoning, 0, false, velocity * 10);
			}

			// Counting stops after the idle trigger until FinishAnimation clears finishedSlamming.
			// With slamAmount 3, the second call reaches 2 and triggers Idle.
			if (!finishedSlamming) currentSlam++;
			if (currentSlam >= slamAmount-1)
			{
				finishedSlamming = true;
				currentSlam = 0;
				enemyAnimator!.SetTrigger("Idle");
			}
		}

		[ServerRpc]
		public void SetSlamAmountServerRpc(int slams)
		{
			SetSlamAmountClientRpc(slams);
		}

		[ClientRpc]
		public void SetSlamAmountClientRpc(int slams)
		{
			SetSlamAmount(slams);
		}

		public void SetSlamAmount(int slams)
		{
			slamAmount = slams;
			// For example, 4 slams gives 1 + 0.35 × 2 = 1.7 animator speed, and 2 slams leaves it
			// at 1.
			slamSpeed = 1f + (0.35f * (slams - 2));
		}

		[ServerRpc(RequireOwnership = false)]
		public void ResetCurrentVentServerRpc()
		{
			ResetCurrentVentClientRpc();
		}

		[ClientRpc]
		public void ResetCurrentVentClientRpc()
		{
			ResetCurrentVent();
		}

		public void ResetCurrentVent()
		{
			// Does nothing while animating, while already hidden or with no vent, so repeated or
			// late requests are harmless.
			if (IsBusy() || isHidden || currentVent == null) return;

			isHidden = true;
			currentVent.occupied = false;
			currentVent.ventIsOpen = false;
			// Returns the vent to normal use with its original spawn timer, then hides the monster
			// for the next LurkForVent.
			currentVent.spawnTime = oldTimer;
			currentVent.enabled = true;

			currentVent.gameObject.SetActive(true);
			currentVent = null!;

			if (IsOwner)
			{
				ChangeCollidersStateServerRpc(false);
				ChangeMeshesStateServerRpc(false);
			}
		}

		public void CloseVent()
		{
			enemyAnimator!.SetTrigger("Close");
		}

		public void PlayHumanScream()
		{
			DiversitySoundManager.PlaySound(
				type: DiversitySoundManager.SoundType.Stab,
				loop: true,
				volume: 1f,
				mix: 0.5f,
				fade: false,
				pos: hand.position,
				followObject: hand,
				range: 32f,
				delay: 0f,
				distFromPlayer: 0f);
		}

		public void RandomDelayScream()
		{
			StartCoroutine(DelayedScream());
		}

		[ServerRpc(RequireOwnership = false)]
		public void FinishAnimationServerRpc()
		{
			FinishAnimationClientRpc();
		}

		[ClientRpc]
		public void FinishAnimationClientRpc()
		{
			FinishAnimation();
		}

		public void FinishAnimation()
		{
			Diversity.mls.LogDebug($"{enemyName} is finishing its animation!");

			inAnimation = false;
			grabbingPlayer = false;
			finishedSlamming = false;

			// A held corpse keeps the monster busy. It goes through the delayed scream, which
			// later clears inAnimation and leaves the vent.
			if (deadBody)
			{
				inAnimation = true;
				RandomDelayScream();
				deadBody.DeactivateBody(false);
				deadBody = null!;
			}

			Diversity.mls.LogDebug(inAnimation);
		}

		public bool IsBusy()
		{
			if (isHidden || inAnimation) return true;
			return false;
		}

		public void PlayScreamInAllVents()
		{
			float pitch = UnityEngine.Random.Range(0.9f, 1.1f);
			foreach (EnemyVent vent in RoundManager.Instance.allEnemyVents)
			{
				float range = 0.8f;
				// Volume falls by 0.8 per 200 units between the current vent and each vent. At 100
				// units it is 0.4 with a 9200 Hz low-pass, and at 200 units or more nothing plays.
				// Every sound is placed at the current vent.
				float volume = range - Mathf.Clamp(Vector3.Distance(currentVent.transform.position, vent.transform.position) / 250f, 0, range);

				if (volume > 0)
				{
					AudioSource source = DiversitySoundManager.PlaySound(
						type: DiversitySoundManager.SoundType.WatcherScreech,
						loop: true,
						volume: volume,
						mix: 0.5f,
						fade: false,
						pos: currentVent.transform.position,
						range: 64f);
					source.pitch = pitch;

					AudioLowPassFilter lowPass = source.gameObject.AddComponent<AudioLowPassFilter>();
					lowPass.cutoffFrequency = volume * 23000f;

					source.gameObject.AddComponent<AudioReverbFilter>();
				}
			}

			// Ends the busy state and gives up the vent after the screech.
			inAnimation = false;
			if (IsOwner) ResetCurrentVentServerRpc();
		}

		IEnumerator DelayedScream()
		{
			yield return new WaitForSeconds(0.2f);

			DiversitySoundManager.PlaySound(DiversitySoundManager.SoundType.VentBanging, true, 1f, 0.5f, false, currentVent.transform.position, range: 32f);
			// Waits a random 4 to 5 seconds after the banging before the vent-wide screech.
			yield return new WaitForSeconds(3f + UnityEngine.Random.Range(1f, 2f));

			PlayScreamInAllVents();
			if (IsOwner)
			{
				ResetCurrentVentServerRpc();
			}
		}
	}
}
