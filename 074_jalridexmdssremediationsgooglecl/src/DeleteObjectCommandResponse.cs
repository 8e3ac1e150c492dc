/*
 * Carries the result of a delete, with the exception set only on failure.
 */
namespace jalridex.mdss.remediations.googlecloud.service
{
    internal sealed class DeleteObjectCommandResponse
    {
        public RemediationResult RemediationResult { get; init; }
        public Exception? Exception { get; init; }
    }
}
