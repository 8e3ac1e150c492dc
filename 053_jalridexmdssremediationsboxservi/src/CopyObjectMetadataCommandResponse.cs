/*
 * Result of a metadata copy; the handler sets Exception only when the copy fails.
 */
namespace jalridex.mdss.remediations.box.service
{
    internal sealed class CopyObjectMetadataCommandResponse
    {
        public RemediationResult RemediationResult { get; init; }

        public Exception? Exception { get; init; }
    }
}
