/*
 * Does the same job as the import handler, but for update operations. It deserializes the payload
 * into an update event and runs the update validation pipeline with the scan instance, its id and
 * the message's user info. A null deserialization result returns a failure response before the
 * pipeline runs; otherwise the pipeline result is mapped to the RPC response.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.DependencyInjection;
using jalridex.mdcs.common;
using jalridex.mdss.workflowmanager.service;

namespace jalridex.mdss.workflowmanager.service
{
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for event handlers")]
    internal sealed class UpdateScanInstanceValidationOperationHandler
        : IWorkflowValidationOperationHandler
    {
        public ValidatedEventOperationType OperationType =>
            ValidatedEventOperationType.Update;

        public async Task<WorkflowValidationScanInstanceRpcResponse> HandleAsync(
            WorkflowValidationScanInstanceEvent message,
            IServiceScope scope,
            CancellationToken cancellationToken)
        {
            var pipeline= scope.ServiceProvider.GetRequiredService<IUpdateScanInstanceValidationPipeline>();
            var evt = JsonParser<UpdateScanInstanceEvent>.Deserialize(
                message.ScanInstanceEvent);

            if (evt == null)
            {
                return WorkflowValidationScanInstanceResponseHelper.DeserializationFailed<UpdateScanInstanceEvent>();
            }

            // Unlike the import request, this one carries the id of the scan instance being
            // updated alongside the new scan instance data.
            var request = new UpdateScanInstanceValidationPipelineRequest
            {
                ScanInstanceId = evt.ScanInstanceId,
                ScanInstance = evt.ScanInstance,
                UserInfo = message.UserInfo
            };

            var result = await pipeline.Handle(request, cancellationToken);
            return WorkflowValidationScanInstanceResponseHelper.ToRpcResponse(result, result.ScanInstanceResponse);
        }
    }
}
