// Stand-in for Unity Netcode: the network manager of one process that is the host (server and client at once).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

[assembly: InternalsVisibleTo("DiversityRemastered")]

namespace Unity.Netcode
{
    public class NetworkManager : MonoBehaviour
    {
        public const ulong ServerClientId = 0;

        internal delegate void RpcReceiveHandler(NetworkBehaviour behaviour, FastBufferReader reader, __RpcParams parameters);

        internal static readonly Dictionary<uint, RpcReceiveHandler> __rpc_func_table = new Dictionary<uint, RpcReceiveHandler>();

        public static NetworkManager Singleton { get; private set; }

        public NetworkConfig NetworkConfig = new NetworkConfig();

        internal readonly Dictionary<ulong, NetworkObject> spawnedObjects = new Dictionary<ulong, NetworkObject>();

        internal ulong nextNetworkObjectId = 1;

        public bool IsHost { get; private set; }

        public bool IsServer { get; private set; }

        public bool IsClient { get; private set; }

        public bool IsListening { get; private set; }

        public ulong LocalClientId => ServerClientId;

        static NetworkManager()
        {
            Engine.OnReset += () => Singleton = null;
        }

        private void Awake()
        {
            Singleton = this;
        }

        public void AddNetworkPrefab(GameObject prefab)
        {
            if (!NetworkConfig.Prefabs.m_Prefabs.Exists(p => p.Prefab == prefab))
            {
                NetworkConfig.Prefabs.m_Prefabs.Add(new NetworkPrefab { Prefab = prefab });
            }
        }

        // Stand-in entry: starts this process as the host and spawns the network objects already in the scene.
        public bool StartHost()
        {
            if (IsListening)
            {
                return false;
            }
            // Unlike Netcode's StartHost, no transport is started; the four flags are simply set,
            // and no remote client can ever connect.
            IsHost = IsServer = IsClient = IsListening = true;
            foreach (NetworkObject networkObject in FindObjectsOfType<NetworkObject>())
            {
                if (!networkObject.IsSpawned)
                {
                    networkObject.Spawn();
                }
            }
            return true;
        }

        internal static void Send(uint rpcMethodId, NetworkBehaviour target)
        {
            if (__rpc_func_table.TryGetValue(rpcMethodId, out RpcReceiveHandler handler))
            {
                // The handler gets a default reader and default params, so none of the RPC's
                // arguments or sender details arrive, unlike in Netcode.
                handler(target, default(FastBufferReader), default(__RpcParams));
            }
            else
            {
                Debug.LogError("No RPC handler registered for id " + rpcMethodId);
            }
        }
    }

    public class NetworkConfig
    {
        public NetworkPrefabs Prefabs = new NetworkPrefabs();
    }

    public class NetworkPrefabs
    {
        public List<NetworkPrefab> m_Prefabs = new List<NetworkPrefab>();
    }

    public class NetworkPrefab
    {
        public GameObject Prefab;
    }
}
