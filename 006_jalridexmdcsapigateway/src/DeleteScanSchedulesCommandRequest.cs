/*
 * Carries a storage id and the schedule ids to delete to the handler returning
 * DeleteScanSchedulesCommandResponse.
 */
using System.Collections.Generic;
using MediatR;

namespace jalridex.mdcs.api.gateway;

public sealed class DeleteScanSchedulesCommandRequest : IRequest<DeleteScanSchedulesCommandResponse>
{
    internal string StorageId { get; init; }
    internal IEnumerable<string> ScanScheduleIds { get; init; }
}
