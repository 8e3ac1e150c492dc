/*
 * MediatR request naming the scan pool to update by id, with the new pool data and the acting
 * user's info, answered with an UpdateScanPoolValidationPipelineResponse.
 */
using MediatR;
using jalridex.mdss.eventbus.common;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace jalridex.mdss.workflowmanager.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class UpdateScanPoolValidationPipelineRequest
    : IRequest<UpdateScanPoolValidationPipelineResponse>
{
    public required string ScanPoolId { get; init; }
    public required UpdateScanPoolDto ScanPool { get; init; }
    public required UserInfo UserInfo { get; set; } // has to be set
}
