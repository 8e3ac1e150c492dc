/*
 * Outcome of a command: a required Status, an optional ExtraInfo and ExecutedAt as a long.
 */
namespace jalridex.mdss.ocm;

public sealed class Cm10CommandResult
{
    public required string Status { get; init; }

    public string? ExtraInfo { get; init; }

    public long ExecutedAt { get; init; }
}
