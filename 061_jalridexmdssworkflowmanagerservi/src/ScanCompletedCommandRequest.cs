/*
 * Request reporting that a scan reached a ScanningState, with the user recorded in the Rtp audit
 * log when a stop disables it.
 */
using MediatR;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

internal sealed class ScanCompletedCommandRequest : IRequest<ScanCompletedCommandResponse>
{
    internal required string ScanId { get; init; }

    internal required ScanningState ScanningState { get; init; }

    internal required UserInfo UserInfo { get; init; }
}
