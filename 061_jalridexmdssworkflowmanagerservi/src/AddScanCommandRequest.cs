/*
 * Mediator request to add one scan; the UserInfo written to the scan log comes from LogRequest.
 */
using MediatR;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service;

internal sealed class AddScanCommandRequest : LogRequest, IRequest<AddScanCommandResponse>
{
    internal required AddScanDto Scan { get; init; }
}
