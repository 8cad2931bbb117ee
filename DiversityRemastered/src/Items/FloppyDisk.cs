/*
 * Gives a grabbable disk item a type, an audio clip and two flags, and makes non-host instances
 * take the owner's position when they spawn. A non-host's Start asks the server, and the server
 * relays the request to every client. Only the owner answers, sending its transform position back
 * through the server, which broadcasts it for every non-owner to copy.
 */
using DiversityRemastered.Monsters;
using Unity.Netcode;
using UnityEngine;

namespace DiversityRemastered.Items
{
    public enum DiskType
    {
        Speaker,
        Girl,
        Scientist,
        Bracken,
        Walker,
        Watcher,
        Eyes,
        Soundtrack,
    }
    public class FloppyDisk : GrabbableObject
    {
        public DiskType type;
        public bool requiresData=false;
        public AudioClip clip;

        public bool displayError;

        public override void Start()
        {
            base.Start();
            // The host skips the request; every other instance asks for the owner's current
            // position as soon as it starts.
            if (!NetworkManager.Singleton.IsHost)
                RequestSyncPositionServerRpc();
        }

        public override void EquipItem()
        {
            base.EquipItem();
            if (IsOwner)
            {
                HUDManager.Instance.DisplayTip("Floppy Disks:", "Can be inserted in the Floppy Reader", false, true, "DiversityTip_FloppyDisk");
            }
        }
        [ServerRpc(RequireOwnership = false)]
        public void RequestSyncPositionServerRpc()
        {
            if (NetworkManager == null || !NetworkManager.IsListening)
                return;
            RequestSyncPositionClientRpc();
        }
        [ClientRpc]
        public void RequestSyncPositionClientRpc()
        {
            if (NetworkManager == null || !NetworkManager.IsListening)
                return;
            if (IsOwner)
                SyncPositionServerRpc();
        }
        /// <summary>
        /// Netcode's default RequireOwnership means the server only accepts this call from the
        /// owner, which makes it from the client RPC above.
        /// </summary>
        [ServerRpc]
        public void SyncPositionServerRpc()
        {
            if (NetworkManager == null || !NetworkManager.IsListening)
                return;
            SyncPositionClientRpc(transform.position);
        }
        [ClientRpc]
        public void SyncPositionClientRpc(Vector3 position)
        {
            if (NetworkManager == null || !NetworkManager.IsListening)
                return;
            // The owner keeps its own position, since that is the value being sent.
            if (!IsOwner)
            {
                transform.position = position;
            }
        }
    }
}
