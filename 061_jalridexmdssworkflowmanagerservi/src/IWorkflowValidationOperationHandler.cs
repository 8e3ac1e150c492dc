/*
 * Declares a handler tied to one operation type that answers a scan-instance validation event,
 * working within a service scope supplied by its caller.
 */
using Microsoft.Extensions.DependencyInjection;

namespace jalridex.mdss.workflowmanager.service
{
    internal interface IWorkflowValidationOperationHandler
    {
        ValidatedEventOperationType OperationType { get; }

        Task<WorkflowValidationScanInstanceRpcResponse> HandleAsync(
            WorkflowValidationScanInstanceEvent message,
            IServiceScope scope,
            CancellationToken cancellationToken);
    }
}
