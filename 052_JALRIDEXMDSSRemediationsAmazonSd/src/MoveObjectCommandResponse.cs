/*
 * Outcome of a move; Exception comes from whichever step failed first.
 */
namespace jalridex.mdss.remediations.amazonsdk.service;

internal sealed class MoveObjectCommandResponse
{
    public RemediationResult RemediationResult { get; init; }
    public Exception Exception { get; init; }
}
