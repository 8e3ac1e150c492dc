/*
 * Outcome of deleting scans: a result code and the deleted scans. The same object travels as audit
 * data in DeleteScansNotification.
 */
using System.Collections.Generic;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;

public sealed class DeleteScansCommandResponse : RestResponse
{
    internal ResultType Result { get; init; }
    internal IEnumerable<Scan> DeletedScans { get; init; }

    internal enum ResultType
    {
        Success,
        Failed,
        FailedToFilterInstantScheduledAndRtpScans,
        FailedToDeleteFiles,
        FailedInvalidListOfIds
    }
}
