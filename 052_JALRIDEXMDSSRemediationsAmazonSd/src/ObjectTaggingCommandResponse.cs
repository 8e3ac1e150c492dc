/*
 * ShouldNotRetry is true only when the object's tag limit was reached.
 */
namespace jalridex.mdss.remediations.amazonsdk.service;

internal sealed class ObjectTaggingCommandResponse
{
    public Exception Exception { get; init; }
    public RemediationResult RemediationResult { get; init; }
    public bool ShouldNotRetry { get; init; }
}
