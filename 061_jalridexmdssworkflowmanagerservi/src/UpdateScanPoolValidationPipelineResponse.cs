/*
 * Response for a scan pool update, extending HandlerResponse with the update RPC reply serialized
 * as JSON in ScanPoolResponse.
 */
using jalridex.mdcs.common;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace jalridex.mdss.workflowmanager.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
internal sealed class UpdateScanPoolValidationPipelineResponse : HandlerResponse
{
    public string? ScanPoolResponse { get; init; }
}
