using DiversityRemastered.Player;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

namespace DiversityRemastered.Misc
{
    /// <summary>
    /// Added to StartOfRound. Holds the position a kidnapped player goes back to and sends players
    /// into the stairs on every client.
    /// </summary>
    public class StartOfRoundRevamp : NetworkBehaviour
    {
        public static StartOfRoundRevamp Instance { get; private set; }

        public Vector3 lastPosition;

        private StairsManager stairs;

        private void Awake()
        {
            Instance = this;
        }

        [ServerRpc(RequireOwnership = false)]
        public void TeleportToStairsServerRpc(ulong id)
        {
            TeleportToStairsClientRpc(id);
        }

        /// <summary>
        /// A new visit gets new stairs, far below the map, seeded by the current map seed. The
        /// previous stairs are removed, so only one StairsManager exists.
        /// </summary>
        [ClientRpc]
        public void TeleportToStairsClientRpc(ulong id)
        {
            PlayerControllerB player = StartOfRound.Instance.allPlayerScripts[id];
            if (stairs)
                Destroy(stairs.gameObject);
            stairs = Instantiate(ContentLoader.MainAssets.LoadAsset<GameObject>("Assets/custom/diversity/stairs/Stairs.prefab"), new Vector3(300f, -300f, 0f), Quaternion.identity).GetComponent<StairsManager>();
            stairs.player = player;
            stairs.helmetContainer = player.localVisor.gameObject;
            stairs.started = true;
            player.TeleportPlayer(stairs.startPosition.position);
            player.GetComponent<PlayerRevamp>().inStairs = true;
            Diversity.mls.LogDebug($"Teleported {player.playerUsername} to the stairs!");

            if (player == StartOfRound.Instance.localPlayerController)
                DiversityManager.ToggleEffects(false);
        }
    }
}
