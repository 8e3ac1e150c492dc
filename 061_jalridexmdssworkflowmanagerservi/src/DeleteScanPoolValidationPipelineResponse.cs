/*
 * Response for a scan pool delete request, adding an optional scan pool payload string to the
 * shared HandlerResponse result fields.
 */
using jalridex.mdcs.common;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace jalridex.mdss.workflowmanager.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
internal sealed class DeleteScanPoolValidationPipelineResponse : HandlerResponse
{
    public string? ScanPoolResponse { get; init; }
}
