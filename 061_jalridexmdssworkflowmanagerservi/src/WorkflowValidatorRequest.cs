/*
 * MediatR request carrying the required workflow for WorkflowValidatorHandler to validate.
 */
using MediatR;
using Microsoft.Extensions.DependencyInjection;

namespace jalridex.mdss.workflowmanager.service;

internal sealed class WorkflowValidatorRequest : IRequest<WorkflowValidatorResponse>
{
    internal required Workflow Workflow { get; init; }
}
