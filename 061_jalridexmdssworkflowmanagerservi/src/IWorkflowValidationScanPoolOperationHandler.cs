/*
 * Same shape for scan pools: each handler names its operation type and answers one scan-pool
 * validation event within a scope supplied by its caller.
 */
using Microsoft.Extensions.DependencyInjection;

namespace jalridex.mdss.workflowmanager.service
{
    internal interface IWorkflowValidationScanPoolOperationHandler
    {
        ValidatedEventOperationType OperationType { get; }

        Task<WorkflowValidationScanPoolRpcResponse> HandleAsync(
            WorkflowValidationScanPoolEvent message,
            IServiceScope scope,
            CancellationToken cancellationToken);
    }
}
