/*
 * RPC response holding an object identity's id, hash and type. The parameterless constructor
 * leaves id and hash null and Type at its default value; the init-only properties can still be set
 * in an object initializer.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.remediations.service
{
    [Serializable]
    public sealed class ObjectIdentityDbEventRpcResponse : RpcResponse
    {
        public ObjectIdentityDbEventRpcResponse()
        {
        }

        public ObjectIdentityDbEventRpcResponse(string objectIdentityId, string objectIdentityHash,
            ObjectIdentityType type)
        {
            ObjectIdentityId = objectIdentityId;
            ObjectIdentityHash = objectIdentityHash;
            Type = type;
        }

        public string? ObjectIdentityId { get; init; }
        public string? ObjectIdentityHash { get; init; }
        public ObjectIdentityType Type { get; init; }
    }
}
