/*
 * Update command naming the pool by id, with the new values and caller info.
 */
using MediatR;

namespace jalridex.mdcs.scanning.service;

internal sealed class UpdateScanPoolCommandRequest : LogRequest, IRequest<UpdateScanPoolCommandResponse>
{
    internal required string Id { get; init; }

    internal required UpdateScanPoolDto ScanPool { get; init; }
}
