/*
 * MediatR request naming the workflow and storage unit to check before a scan starts; both ids are
 * required and visible only inside the assembly.
 */
using System.Diagnostics.CodeAnalysis;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using jalridex.mdcs.common;

namespace jalridex.mdss.workflowmanager.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
[Serializable]
internal sealed class WorkflowScanStartValidatorRequest : IRequest<WorkflowScanStartValidatorResponse>
{
    internal required string WorkflowId { get; init; }
    internal required string StorageId { get; init; }
}
