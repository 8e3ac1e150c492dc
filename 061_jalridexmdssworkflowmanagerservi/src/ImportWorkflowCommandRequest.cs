/*
 * Carries the import DTO for one workflow, the storage list forwarded unchanged to each
 * remediation import, and the inherited logging fields.
 */
using System.Diagnostics.CodeAnalysis;
using MediatR;
using jalridex.mdss.core.infrastructure;


namespace jalridex.mdss.workflowmanager.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class ImportWorkflowCommandRequest : LogRequest, IRequest<ImportWorkflowCommandResponse>
{
    internal required ImportWorkflowDto Workflow { get; init; }
    public required List<NewStorage> Storages { get; set; }
}
