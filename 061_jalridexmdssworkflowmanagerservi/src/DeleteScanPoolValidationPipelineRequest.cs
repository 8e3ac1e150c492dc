/*
 * MediatR request carrying the id of the scan pool to delete and the acting user's info, answered
 * with a DeleteScanPoolValidationPipelineResponse.
 */
using MediatR;
using jalridex.mdss.eventbus.common;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace jalridex.mdss.workflowmanager.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class DeleteScanPoolValidationPipelineRequest
    : IRequest<DeleteScanPoolValidationPipelineResponse>
{
    public required string ScanPoolId { get; init; }
    public required UserInfo UserInfo { get; set; }
}
