/*
 * Rename outcome; the handler sets RenameObjectResult only on success and Exception only on
 * failure.
 */
namespace jalridex.mdss.remediations.box.service
{
    internal sealed class RenameObjectCommandResponse
    {
        public RenameObjectResult? RenameObjectResult { get; init; }

        public Exception? Exception { get; init; }

        public RemediationResult RemediationResult { get; init; }
    }
}
