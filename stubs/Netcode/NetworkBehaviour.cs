// Stand-in for Unity Netcode: NetworkBehaviour, NetworkTransform and the RPC plumbing, which delivers to this same process.
using System;
using UnityEngine;

namespace Unity.Netcode
{
    public abstract class NetworkBehaviour : MonoBehaviour
    {
        [NonSerialized]
        internal __RpcExecStage __rpc_exec_stage = __RpcExecStage.None;

        public NetworkManager NetworkManager => NetworkManager.Singleton;

        public NetworkObject NetworkObject
        {
            get
            {
                for (Transform current = transform; current != null; current = current.parent)
                {
                    NetworkObject networkObject = current.GetComponent<NetworkObject>();
                    if (networkObject != null)
                    {
                        return networkObject;
                    }
                }
                return null;
            }
        }

        public bool IsOwner => NetworkObject != null && NetworkObject.IsOwner;

        public bool IsHost => NetworkManager != null && NetworkManager.IsHost;

        public bool IsServer => NetworkManager != null && NetworkManager.IsServer;

        internal void InitializeVariables()
        {
            __initializeVariables();
        }

        protected virtual void __initializeVariables()
        {
        }

        protected internal virtual string __getTypeName()
        {
            return nameof(NetworkBehaviour);
        }

        protected FastBufferWriter __beginSendServerRpc(uint rpcMethodId, ServerRpcParams serverRpcParams, RpcDelivery rpcDelivery)
        {
            return new FastBufferWriter();
        }

        protected void __endSendServerRpc(ref FastBufferWriter bufferWriter, uint rpcMethodId, ServerRpcParams serverRpcParams, RpcDelivery rpcDelivery)
        {
            // Netcode would serialize the call and send it through its transport; here the
            // registered handler runs at once, inside this call, in this process.
            NetworkManager.Send(rpcMethodId, this);
        }

        protected FastBufferWriter __beginSendClientRpc(uint rpcMethodId, ClientRpcParams clientRpcParams, RpcDelivery rpcDelivery)
        {
            return new FastBufferWriter();
        }

        protected void __endSendClientRpc(ref FastBufferWriter bufferWriter, uint rpcMethodId, ClientRpcParams clientRpcParams, RpcDelivery rpcDelivery)
        {
            NetworkManager.Send(rpcMethodId, this);
        }
    }

    internal enum __RpcExecStage
    {
        None,
        Server,
        Client
    }

    public struct __RpcParams
    {
        public ServerRpcParams Server;
        public ClientRpcParams Client;
    }

    public struct ServerRpcParams
    {
    }

    public struct ClientRpcParams
    {
    }

    public enum RpcDelivery
    {
        Reliable
    }

    public struct FastBufferWriter
    {
    }

    public struct FastBufferReader
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ServerRpcAttribute : Attribute
    {
        public bool RequireOwnership = true;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute
    {
    }
}

namespace Unity.Netcode.Components
{
    public class NetworkTransform : NetworkBehaviour
    {
    }
}
