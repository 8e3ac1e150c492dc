/*
 * Holds a salt and hash pair, both byte arrays set only at initialization.
 */
namespace jalridex.mdcs.api.gateway
{
    public sealed class Password
    {
        internal byte[]? Salt { get; init; }
        internal byte[]? Hash { get; init; }
    }
}
