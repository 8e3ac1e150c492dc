/*
 * Import command carrying the scan pool DTO to import plus caller info.
 */
using MediatR;

namespace jalridex.mdcs.scanning.service
{
    internal sealed class ImportScanPoolCommandRequest : LogRequest, IRequest<ImportScanPoolCommandResponse>
    {
        internal required ImportScanPoolDto ScanPool { get; init; }
    }
}
