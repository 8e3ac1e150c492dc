/*
 * Outcome of a schedule deletion: a result code, plus whether the storage provider reported every
 * id deleted.
 */
namespace jalridex.mdcs.api.gateway;

public sealed class DeleteScanSchedulesCommandResponse : RestResponse
{
    internal ResultType Result { get; init; }
    internal bool AreAllDeleted { get; init; }

    internal enum ResultType
    {
        Success,
        FailedInvalidListOfIds,
    }
}
