/*
 * Selects the query mode and, optionally, the filter holding criteria and IDs; the filter may be
 * null.
 */
using MediatR;

namespace jalridex.mdss.workflowmanager.service;

internal sealed class GetScheduledScanQueryDbCommandRequest : IRequest<GetScheduledScanQueryDbCommandResponse>
{
    internal GetScheduledScanEventFilter GetScheduledScanEvent { get; init; }
    internal required GetScheduledScanQueryToCall QueryToCall { get; init; }
}
