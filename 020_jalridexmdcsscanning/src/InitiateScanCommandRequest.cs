/*
 * MediatR request that carries the scan settings and the scan request to
 * InitiateScanCommandHandler.
 */
using MediatR;

namespace jalridex.mdcs.scanning;

public sealed class InitiateScanCommandRequest : IRequest<InitiateScanCommandResponse>
{
    public required ScanSettings ScanSettings { get; init; }
    public required ScanRequest ScanRequest { get; init; }
}
