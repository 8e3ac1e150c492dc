/*
 * Query result holding one internal, init-only IsEmpty flag.
 */
namespace jalridex.mdcs.api.gateway
{
    public sealed class CorePoolEmptyQueryResponse
    {
        internal bool IsEmpty { get; init; }
    }
}
