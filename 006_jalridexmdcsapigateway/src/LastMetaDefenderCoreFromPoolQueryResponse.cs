/*
 * A true value blocks the delete with FailedLastMdCoreFromPool.
 */
namespace jalridex.mdcs.api.gateway;

internal sealed class LastMetaDefenderCoreFromPoolQueryResponse
{
    public bool IsLastMdCoreFromPool { get; init; }
}
