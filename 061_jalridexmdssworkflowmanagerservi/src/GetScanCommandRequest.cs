/*
 * Query request: a scan event filter plus which of the two lookup paths should use it.
 */
using MediatR;

namespace jalridex.mdss.workflowmanager.service;

internal sealed class GetScanCommandRequest : IRequest<GetScanCommandResponse>
{
    internal required GetScanEventFilter GetScanEvent { get; init; }
    internal required GetScanQueryToCall QueryToCall { get; init; }
}
