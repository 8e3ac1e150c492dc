/*
 * Handles a workflow validation event for import operations. It resolves the import validation
 * pipeline from the caller's service scope and deserializes the message payload into an import
 * event. It then runs the scan instance and the message's user info through the pipeline. A
 * payload that deserializes to null returns a deserialization-failure response without running the
 * pipeline; otherwise the pipeline result and its scan instance response become the RPC response.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.DependencyInjection;
using jalridex.mdcs.common;
using jalridex.mdss.workflowmanager.service;

namespace jalridex.mdss.workflowmanager.service
{
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for event handlers")]
    internal sealed class ImportScanInstanceValidationOperationHandler
        : IWorkflowValidationOperationHandler
    {
        /// <summary>
        /// Marks this handler as the one for Import operations.
        /// </summary>
        public ValidatedEventOperationType OperationType =>
            ValidatedEventOperationType.Import;

        public async Task<WorkflowValidationScanInstanceRpcResponse> HandleAsync(
            WorkflowValidationScanInstanceEvent message,
            IServiceScope scope,
            CancellationToken cancellationToken)
        {
            // Resolved from the supplied scope so the pipeline's scoped dependencies share the
            // caller's lifetime; GetRequiredService throws if no pipeline is registered.
            var pipeline = scope.ServiceProvider.GetRequiredService<IImportScanInstanceValidationPipeline>();

            // Deserialize the import event payload
            var evt = JsonParser<ImportScanInstanceEvent>.Deserialize(
                message.ScanInstanceEvent);

            if (evt == null)
            {
                return WorkflowValidationScanInstanceResponseHelper
                    .DeserializationFailed<ImportScanInstanceEvent>();
            }

            // Build MediatR-style request
            var request = new ImportScanInstanceValidationPipelineRequest
            {
                ScanInstance = evt.ScanInstance,
                UserInfo = message.UserInfo,
            };

            // Execute shared validation pipeline
            var pipelineResult = await pipeline.Handle(request, cancellationToken);

            // Convert MediatR-style pipeline result → rpc response
            return WorkflowValidationScanInstanceResponseHelper.ToRpcResponse(
                pipelineResult,
                pipelineResult.ScanInstanceResponse);
        }
    }
}
