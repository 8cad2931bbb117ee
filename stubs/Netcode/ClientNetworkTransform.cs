// Stand-in for Unity Netcode samples: ClientNetworkTransform, an owner-driven transform; one process has nothing to sync.
namespace Unity.Netcode.Samples
{
    public class ClientNetworkTransform : NetworkBehaviour
    {
    }
}
