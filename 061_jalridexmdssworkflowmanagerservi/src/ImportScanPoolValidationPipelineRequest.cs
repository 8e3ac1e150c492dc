/*
 * MediatR request carrying the scan pool data to import and the acting user's info, answered with
 * an ImportScanPoolValidationPipelineResponse.
 */
using MediatR;
using jalridex.mdss.eventbus.common;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace jalridex.mdss.workflowmanager.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class ImportScanPoolValidationPipelineRequest
    : IRequest<ImportScanPoolValidationPipelineResponse>
{
    public required ImportScanPoolDto ScanPool { get; init; }
    public required UserInfo UserInfo { get; set; } // has to be set
}
