/*
 * Adds two behaviours to the DressGirlAI on the same object. While the haunted player is using a
 * walkie-talkie, it plays random clips through it at random intervals. When a chase (behaviour
 * state 1) ends with the chased player alive, it asks the host once to spawn a "Sub-100" disk
 * where the ghost stands. Update drives both each frame by advancing the walkie timer and tracking
 * the chased PlayerRevamp's dressGirlHaunt flag. The disk request goes from the owner to
 * SpawnDiskServerRpc, then to SpawnDiskClientRpc on each client, then to SpawnDisk, which acts
 * only on the host.
 */
using DiversityRemastered;
using GameNetcodeStuff;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace DiversityRemastered.Monsters
{
    public class DressGirlRevamp : NetworkBehaviour
    {
        public List<AudioClip> audios =  new List<AudioClip>();
        public DressGirlAI mainScript = null;
        public float timeElapsed = 0;
        private float walkieWait;
        private void Start()
        {
            // The first wait is drawn here, and the clip pool is copied from entry 3 of the shared
            // random-sound array; Update relies on mainScript being set here first.
            walkieWait = Random.Range(45f, 180f);
            foreach (AudioClip audioClip in DiversityAssets.Instance.randomSoundAudioClipArray[3].audioClips)
            {
                audios.Add(audioClip);
            }

            mainScript = GetComponent<DressGirlAI>();
        }
        /// <summary>
        /// Non-null means dressGirlHaunt was set on this player and still has to be cleared when
        /// the chase state ends.
        /// </summary>
        private Player.PlayerRevamp chasedPlayer = null;
        /// <summary>
        /// Set only on the owner and never reset, so one instance requests at most one disk.
        /// </summary>
        private bool diskLeft = false;
        void Update()
        {
            timeElapsed += Time.deltaTime;
            TryWalkieTalkie(mainScript.hauntingPlayer);

            // State 1 is the chase. The disk is left once, for the first chase the player survives.
            if (mainScript.currentBehaviourStateIndex == 1 && mainScript.hauntingPlayer != null && chasedPlayer == null)
            {
                chasedPlayer = mainScript.hauntingPlayer.GetComponent<Player.PlayerRevamp>();
                if (chasedPlayer != null) chasedPlayer.dressGirlHaunt = true;
            }
            else if (mainScript.currentBehaviourStateIndex != 1 && chasedPlayer != null)
            {
                chasedPlayer.dressGirlHaunt = false;
                // Only the owner sends the request, so clients running the same check do not each
                // spawn a disk; a dead player's chase still clears the flag but leaves no disk.
                if (IsOwner && !diskLeft && !chasedPlayer.player.isPlayerDead)
                {
                    diskLeft = true;
                    SpawnDiskServerRpc();
                }
                // Clearing lets a later chase be tracked again, though diskLeft blocks a second
                // disk.
                chasedPlayer = null;
            }
        }

        public void TryWalkieTalkie(PlayerControllerB player)
        {

            // Each wait is one random pick of 45–180 s (times the config multiplier), drawn at
            // the start and again after each transmission.
            if (timeElapsed >= walkieWait * Configuration.walkieTalkieFrequency.Value)
            {
                timeElapsed = 0;
                walkieWait = Random.Range(45f, 180f);
                if (player == null)
                {
                    return;
                }
                // Every walkie in use in the player's slots gets its own randomly picked clip, so
                // two active walkies play two clips.
                foreach (GrabbableObject item in player.ItemSlots)
                {
                    if (item == null)
                    {
                        continue;
                    }
                    WalkieTalkie walkie = item.gameObject.GetComponent<WalkieTalkie>();
                    if (walkie != null && walkie.isBeingUsed)
                    {
                        AudioClip audioClip = audios[Random.Range(0, audios.Count)];
                        if (audioClip == null)
                        {
                            // A null clip ends the whole pass, so later slots get nothing this
                            // interval.
                            return;
                        }
                        walkie.target.PlayOneShot(audioClip);
                        Diversity.mls.LogDebug("DressGirl Transmiting audio.");
                    }
                }
            }
        }
        [ServerRpc(RequireOwnership = false)]
        public void SpawnDiskServerRpc()
        {
            NetworkManager networkManager = base.NetworkManager;
            if (networkManager is null || !networkManager.IsListening)
            {
                return;
            }
            // A direct call from a client or host only sends the message; the body below runs when
            // the handler calls back with the stage set to Server.
            if (__rpc_exec_stage != __RpcExecStage.Server && (networkManager.IsClient || networkManager.IsHost))
            {
                ServerRpcParams serverRpcParams = default(ServerRpcParams);
                FastBufferWriter bufferWriter = __beginSendServerRpc(1312020120u, serverRpcParams, RpcDelivery.Reliable);
                __endSendServerRpc(ref bufferWriter, 1312020120u, serverRpcParams, RpcDelivery.Reliable);
            }
            if (__rpc_exec_stage == __RpcExecStage.Server && (networkManager.IsServer || networkManager.IsHost))
            {
                SpawnDiskClientRpc();
            }
        }
        [ClientRpc]
        public void SpawnDiskClientRpc()
        {
            NetworkManager networkManager = base.NetworkManager;
            if (networkManager is null || !networkManager.IsListening)
            {
                return;
            }
            // As with the server call, a direct call on the server only broadcasts, and each
            // client runs SpawnDisk when its handler sets the Client stage.
            if (__rpc_exec_stage != __RpcExecStage.Client && (networkManager.IsServer || networkManager.IsHost))
            {
                ClientRpcParams clientRpcParams = default(ClientRpcParams);
                FastBufferWriter bufferWriter = __beginSendClientRpc(1205070267u, clientRpcParams, RpcDelivery.Reliable);
                __endSendClientRpc(ref bufferWriter, 1205070267u, clientRpcParams, RpcDelivery.Reliable);
            }
            if (__rpc_exec_stage == __RpcExecStage.Client && (networkManager.IsClient || networkManager.IsHost))
            {
                SpawnDisk();
            }
        }

        public void SpawnDisk()
        {
            // SpawnDisk runs on every client, but only the host spawns, so one disk results.
            if (NetworkManager.Singleton.IsHost)
            {
                DiversityManager.SpawnDisk("Sub-100", transform.position, false, false);
            }
        }
        protected override void __initializeVariables()
        {
            base.__initializeVariables();
        }
        [RuntimeInitializeOnLoadMethod]
        internal static void InitializeRPCS_DressGirlRevamp()
        {
            // These ids must match the ones used when sending, or incoming messages find no
            // handler.
            NetworkManager.__rpc_func_table.Add(1312020120u, __rpc_handler_1312020120);
            NetworkManager.__rpc_func_table.Add(1205070267u, __rpc_handler_1205070267);
        }

        private static void __rpc_handler_1312020120(NetworkBehaviour target, FastBufferReader reader, __RpcParams rpcParams)
        {
            NetworkManager networkManager = target.NetworkManager;
            if (networkManager is null || !networkManager.IsListening)
            {
                return;
            }
            // The stage is set so the RPC method runs its body instead of sending again, then
            // reset to None afterwards.
            target.__rpc_exec_stage = __RpcExecStage.Server;
            ((DressGirlRevamp)target).SpawnDiskServerRpc();
            target.__rpc_exec_stage = __RpcExecStage.None;
        }

        private static void __rpc_handler_1205070267(NetworkBehaviour target, FastBufferReader reader, __RpcParams rpcParams)
        {
            NetworkManager networkManager = target.NetworkManager;
            if (networkManager is null || !networkManager.IsListening)
            {
                return;
            }
            target.__rpc_exec_stage = __RpcExecStage.Client;
            ((DressGirlRevamp)target).SpawnDiskClientRpc();
            target.__rpc_exec_stage = __RpcExecStage.None;
        }
        protected internal override string __getTypeName()
        {
            return "DressGirlRevamp";
        }
    }
}
