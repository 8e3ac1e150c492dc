/*
 * RPC reply that holds the user entries and a separate 64-bit TotalCount value.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

[Serializable]
internal sealed class GetUsersRpcResponse : RpcResponse
{
    public IEnumerable<UserDto> UserEntries { get; set; }

    public long TotalCount { get; set; }
}
