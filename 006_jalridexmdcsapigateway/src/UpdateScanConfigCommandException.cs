/*
 * Exceptions for failed scan-config updates, arranged in a small hierarchy. The base type carries
 * an optional overall result. One branch adds a file-tagging result; another adds a
 * move/delete-remediation result and has two parameterless sealed cases beneath it. Catching the
 * base type catches all of them, and every result is set through init properties.
 */
namespace jalridex.mdcs.api.gateway
{
    internal sealed class CircularDependencyOnMovePostActionConfigurationException : UpdateMoveDeleteRemediationException
    {
        public CircularDependencyOnMovePostActionConfigurationException() { }
    }

    internal sealed class FailedToUpdateMoveDestinationStorageException : UpdateMoveDeleteRemediationException
    {
        public FailedToUpdateMoveDestinationStorageException() { }
    }

    internal sealed class UpdateFileTaggingException: UpdateScanConfigCommandException
    {
        public UpdateScanConfigDto.FileTaggingResultType FileTaggingResult { get; init; }

        public UpdateFileTaggingException() { }
    }

    internal class UpdateMoveDeleteRemediationException : UpdateScanConfigCommandException
    {
        public UpdateScanConfigDto.MoveDeleteRemediationResultType MoveDeleteRemediationResult { get; init; }

        public UpdateMoveDeleteRemediationException() { }
    }

    internal class UpdateScanConfigCommandException : ApiGatewayException
    {
        public UpdateScanConfigDto.UpdateScanConfigResultType? UpdateScanConfigDtoResultType { get; init; }

        public UpdateScanConfigCommandException() { }
    }
}
