/*
 * Carries the outcome of a move command: the remediation result and any exception it raised.
 */
namespace jalridex.mdss.remediations.googlecloud.service
{
    internal sealed class MoveObjectCommandResponse
    {
        public RemediationResult RemediationResult { get; init; }

        public Exception? Exception { get; init; }
    }
}
