/*
 * Holds a delete's acknowledgement and deleted count; both can be set only inside this assembly.
 */
namespace jalridex.mdcs.data.layer;

public sealed class DbDeleteResult
{
    public bool IsAcknowledged { get; internal init; }

    public long DeletedCount { get; internal init; }
}
