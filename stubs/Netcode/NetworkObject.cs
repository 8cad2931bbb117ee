// Stand-in for Unity Netcode: NetworkObject (spawn, despawn, ids, owner) and NetworkObjectReference.
using System;
using UnityEngine;

namespace Unity.Netcode
{
    public class NetworkObject : MonoBehaviour
    {
        [field: NonSerialized]
        public ulong NetworkObjectId { get; private set; }

        [field: NonSerialized]
        public ulong OwnerClientId { get; private set; }

        public NetworkManager NetworkManager => NetworkManager.Singleton;

        public bool IsSpawned => NetworkManager != null && NetworkManager.spawnedObjects.TryGetValue(NetworkObjectId, out NetworkObject spawned) && spawned == this;

        public bool IsOwner => NetworkManager != null && OwnerClientId == NetworkManager.LocalClientId;

        public void Spawn(bool destroyWithScene = false)
        {
            NetworkManager manager = NetworkManager;
            if (manager == null || !manager.IsListening || !manager.IsServer)
            {
                throw new InvalidOperationException("Only a listening server can spawn " + name);
            }
            if (IsSpawned)
            {
                throw new InvalidOperationException(name + " is already spawned");
            }
            NetworkObjectId = manager.nextNetworkObjectId++;
            manager.spawnedObjects.Add(NetworkObjectId, this);
            // Only variable initialization runs here; the stub has no OnNetworkSpawn, which
            // Netcode calls on each behaviour at spawn.
            foreach (NetworkBehaviour behaviour in OwnBehaviours())
            {
                behaviour.InitializeVariables();
            }
        }

        public void Despawn(bool destroy = true)
        {
            NetworkManager manager = NetworkManager;
            if (manager == null || !manager.IsServer || !IsSpawned)
            {
                throw new InvalidOperationException(name + " is not spawned by this server");
            }
            manager.spawnedObjects.Remove(NetworkObjectId);
            if (destroy)
            {
                Destroy(gameObject);
            }
        }

        public void ChangeOwnership(ulong newOwnerClientId)
        {
            // Netcode lets only a server change the owner of a spawned object and throws
            // otherwise; this stub sets the owner without any check.
            OwnerClientId = newOwnerClientId;
        }

        private void OnDestroy()
        {
            if (IsSpawned)
            {
                NetworkManager.spawnedObjects.Remove(NetworkObjectId);
            }
        }

        private System.Collections.Generic.IEnumerable<NetworkBehaviour> OwnBehaviours()
        {
            foreach (NetworkBehaviour behaviour in GetComponentsInChildren<NetworkBehaviour>())
            {
                if (behaviour.NetworkObject == this)
                {
                    yield return behaviour;
                }
            }
        }
    }

    public struct NetworkObjectReference
    {
        public ulong NetworkObjectId;

        public NetworkObjectReference(NetworkObject networkObject)
        {
            if (networkObject == null)
            {
                throw new ArgumentNullException(nameof(networkObject));
            }
            if (!networkObject.IsSpawned)
            {
                throw new ArgumentException(networkObject.name + " is not spawned", nameof(networkObject));
            }
            NetworkObjectId = networkObject.NetworkObjectId;
        }

        public bool TryGet(out NetworkObject networkObject, NetworkManager networkManager = null)
        {
            networkManager = networkManager ?? NetworkManager.Singleton;
            networkObject = null;
            return networkManager != null && networkManager.spawnedObjects.TryGetValue(NetworkObjectId, out networkObject);
        }

        public static implicit operator NetworkObjectReference(NetworkObject networkObject) => new NetworkObjectReference(networkObject);
    }
}
