/*
 * Request to configure RTP; a null ScanId makes the handler take the storage's first real-time
 * scan.
 */
using MediatR;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service;

internal sealed class ConfigureRtpScanCommandRequest : LogRequest,
    IRequest<ConfigureRtpScanCommandResponse>
{
    public string? ScanId { get; init; }
    public required NewStorage Storage { get; init; }
    internal required ConfigureRtpScanDto ConfigureRtpScanDto { get; init; }
    internal required string MdssBaseUrl { get; init; }
    public required AccountDto Account { get; set; }
}
