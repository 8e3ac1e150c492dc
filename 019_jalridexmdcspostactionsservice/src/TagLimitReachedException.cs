/*
 * Parameterless exception whose fixed message says the file's tag limit was reached.
 */
namespace jalridex.mdcs.post.actions.service;

internal sealed class TagLimitReachedException : Exception
{
    public TagLimitReachedException() : base("Unable to add tags to file because tag limit was reached")
    {
    }
}
