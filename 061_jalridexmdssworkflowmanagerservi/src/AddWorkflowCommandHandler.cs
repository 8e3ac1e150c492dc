/*
 * Creates a workflow from an add request and records the outcome in the workflow log. Handle first
 * rejects a workflow whose failover pool equals its main pool. Execute then converts the DTO and
 * inserts it through a cached provider. Onboarding requests skip the validator that portal
 * requests must pass first. After a successful insert, workflows that are not MetadataCustomsScan
 * get their supported technologies refreshed. Default remediations are then added, and a failed
 * remediation is only logged, so it never changes the response.
 */
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using Serilog;
using static jalridex.mdcs.common.HandlerResponse;

namespace jalridex.mdss.workflowmanager.service
{
    /// <summary>
    /// The handler takes its dependencies through a primary constructor. Only the refresh pipeline
    /// is checked for null here, and it throws ArgumentNullException.
    /// </summary>
    internal class AddWorkflowCommandHandler(
        IMediator mediator,
        IWorkflowLogService workflowLogService,
        ICachedProviderFactory cachedProviderFactory,
        IRefreshWorkflowSupportedTechnologiesPipeline refreshWorkflowSupportedTechnologiesPipeline)
        : IRequestHandler<AddWorkflowCommandRequest, AddWorkflowCommandResponse>
    {
        private IMediator _mediator = mediator;
        private IWorkflowLogService _workflowLogService = workflowLogService;
        /// <summary>
        /// The workflow cached provider is built from the factory once per handler instance. Both
        /// the onboarding insert and the portal insert use it.
        /// </summary>
        private readonly IExtendedCachedProvider<WorkflowCacheDto, Workflow> _workflowCachedProvider = cachedProviderFactory.CreateWorkflowCachedProvider();
        private readonly IRefreshWorkflowSupportedTechnologiesPipeline _refreshWorkflowSupportedTechnologiesPipeline = refreshWorkflowSupportedTechnologiesPipeline ?? throw new ArgumentNullException(nameof(refreshWorkflowSupportedTechnologiesPipeline));

        /// <summary>
        /// Handle returns the response from Execute unchanged, after that response has been passed
        /// to the workflow log.
        /// </summary>
        public async Task<AddWorkflowCommandResponse> Handle(AddWorkflowCommandRequest request, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The check runs only when a failover pool is set, and it compares ordinally, so
            // "PoolA" and "poola" count as different and pass. This early failure returns before
            // the log call, so it is never written to the workflow log.
            if (request.Workflow.FailOverScanPoolId != null &&
                string.Equals(request.Workflow.ScanPoolId, request.Workflow.FailOverScanPoolId, StringComparison.Ordinal))
            {
                return new AddWorkflowCommandResponse
                {
                    Result = ResultType.Fail,
                    ResponseKey = "REST_API_MSG_WORKFLOW_SAME_MAIN_FAILOVER_POOL",
                    ResponseMessage = "The primary and failover pools must be distinct. Please select a different failover pool",
                };
            }

            var executeResponse = await Execute(request, cancellationToken);
            // Logging comes after Execute and receives the response whether it succeeded or
            // failed. If Execute throws, nothing is logged.
            await _workflowLogService.LogAction(WorkflowConverter.ConvertToLogDto(request.Workflow), WorkflowLogAction.Add, executeResponse, request.UserInfo, cancellationToken);
            return executeResponse;
        }

        private async Task<AddWorkflowCommandResponse> Execute(AddWorkflowCommandRequest request, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var addWorkflowDto = request.Workflow;
            // The workflow is converted once, before the branch, so both paths insert and
            // reference the same workflow object and its Id.
            var workflow = WorkflowConverter.Convert(addWorkflowDto);

            // Onboarding requests skip WorkflowValidatorRequest and go straight to the insert.
            if (request.IsRequestFromOnboarding)
            {
                var isSuccessfullyInserted = await _workflowCachedProvider.ExecuteAddCommand(workflow, cancellationToken);

                // A false result from the insert becomes a Fail response with no WorkflowId. A
                // true result returns the workflow's Id with a Success key.
                var addWorkflowCommandResponse = !isSuccessfullyInserted
                    ? new AddWorkflowCommandResponse
                    {
                        Result = ResultType.Fail,
                        ResponseMessage = "We were unable to create the workflow.",
                        ResponseKey = "REST_API_MSG_ADD_SCAN_CONFIGURATION_FAILED",
                    }
                    : new AddWorkflowCommandResponse
                    {
                        WorkflowId = workflow.Id,
                        Result = ResultType.Success,
                        ResponseMessage = "Successful request",
                        ResponseKey = "REST_API_MSG_SUCCESS"
                    };

                var addWorkflowCommandResponseOnboarding = addWorkflowCommandResponse;

                // The refresh and the default remediations both run only after a successful insert
                // of a workflow that is not MetadataCustomsScan. As a result, an onboarded
                // MetadataCustomsScan workflow gets neither of them.
                if (addWorkflowCommandResponseOnboarding.Result == ResultType.Success &&
                    workflow.ScanProcessFlow != ScanProcessFlow.MetadataCustomsScan)
                {
                    await _refreshWorkflowSupportedTechnologiesPipeline.Handle(
                        new RefreshWorkflowSupportedTechnologiesPipelineRequest { WorkflowId = workflow.Id }, cancellationToken);

                    await AddDefaultRemediations(request, workflow, cancellationToken);
                }

                return addWorkflowCommandResponseOnboarding;
            }

            // Validation goes through the mediator before anything is stored. When it fails, its
            // result, message and key are copied into the response, and no insert happens.
            var workflowValidation = await _mediator.Send(new WorkflowValidatorRequest { Workflow = workflow }, cancellationToken);
            if (workflowValidation.Result != ResultType.Success)
            {
                return new AddWorkflowCommandResponse
                {
                    Result = workflowValidation.Result,
                    ResponseMessage = workflowValidation.ResponseMessage,
                    ResponseKey = workflowValidation.ResponseKey
                };
            }

            var isSuccessfullyInsertedFromPortal = await _workflowCachedProvider.ExecuteAddCommand(workflow, cancellationToken);

            var addWorkflowFromPortalResponse = !isSuccessfullyInsertedFromPortal
                ? new AddWorkflowCommandResponse
                {
                    Result = ResultType.Fail,
                    ResponseMessage = "We were unable to create the workflow.",
                    ResponseKey = "REST_API_MSG_ADD_SCAN_CONFIGURATION_FAILED",
                }
                : new AddWorkflowCommandResponse
                {
                    WorkflowId = workflow.Id,
                    Result = ResultType.Success,
                    ResponseMessage = "Successful request",
                    ResponseKey = "REST_API_MSG_SUCCESS"
                };

            var addWorkflowPortalResponse = addWorkflowFromPortalResponse;

            // Returning here on a failed insert means no refresh and no remediations are attempted
            // for a workflow that was never stored.
            if (addWorkflowPortalResponse.Result != ResultType.Success)
            {
                return addWorkflowPortalResponse;
            }

            // Unlike the onboarding path, a MetadataCustomsScan workflow only skips the refresh
            // here. It still reaches AddDefaultRemediations below.
            if (workflow.ScanProcessFlow != ScanProcessFlow.MetadataCustomsScan)
            {
                await _refreshWorkflowSupportedTechnologiesPipeline.Handle(
                    new RefreshWorkflowSupportedTechnologiesPipelineRequest { WorkflowId = workflow.Id }, cancellationToken);
            }

            await AddDefaultRemediations(request, workflow, cancellationToken);

            return addWorkflowPortalResponse;
        }

        /// <summary>
        /// Each default remediation is sent as its own AddRemediationCommandRequest through the
        /// mediator, under the requesting user's info. A null or non-Success reply is logged and
        /// the next remediation is still attempted. Exceptions from the mediator are not caught, so
        /// they propagate out of Execute.
        /// </summary>
        private async Task AddDefaultRemediations(AddWorkflowCommandRequest request, Workflow workflow, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Only the portal path reaches this branch, because the onboarding path never calls
            // this method for MetadataCustomsScan workflows.
            if (workflow.ScanProcessFlow == ScanProcessFlow.MetadataCustomsScan)
            {
                // A MetadataCustomsScan workflow gets a single enabled Keep_Multi remediation,
                // configured with a default KeepRemediationConfigDto.
                var keepAllowedRemediationResponse = await _mediator.Send(new AddRemediationCommandRequest
                {
                    AddRemediationDto = new AddRemediationDto
                    {
                        HandlingType = RemediationHandlingType.BestEffort,
                        Configuration = JsonParser<KeepRemediationConfigDto>.Serialize(new KeepRemediationConfigDto(), null),
                        IsEnabled = true,
                        Type = RemediationType.Keep_Multi,
                        WorkflowId = workflow.Id
                    },
                    UserInfo = request.UserInfo
                }, cancellationToken);

                if (keepAllowedRemediationResponse == null || keepAllowedRemediationResponse.Result != ResultType.Success)
                {
                    Log.Error("Failed to add Keep AllowedFileRemediation for workflow {WorkflowId}: {ResponseMessage}", workflow.Id, keepAllowedRemediationResponse?.ResponseMessage);
                }

                // The return stops MetadataCustomsScan workflows from also receiving the
                // Keep_Allowed, Keep_Blocked and FileTagging remediations.
                return;
            }

            // Any other workflow gets an enabled Keep_Allowed remediation with the default keep
            // configuration.
            var keepAllowedRemediationWorkflowResponse = await _mediator.Send(new AddRemediationCommandRequest
            {
                AddRemediationDto = new AddRemediationDto
                {
                    HandlingType = RemediationHandlingType.BestEffort,
                    Configuration = JsonParser<KeepRemediationConfigDto>.Serialize(new KeepRemediationConfigDto(), null),
                    IsEnabled = true,
                    Type = RemediationType.Keep_Allowed,
                    WorkflowId = workflow.Id
                },
                UserInfo = request.UserInfo
            }, cancellationToken);

            if (keepAllowedRemediationWorkflowResponse == null || keepAllowedRemediationWorkflowResponse.Result != ResultType.Success)
            {
                Log.Error("Failed to add Keep AllowedFileRemediation for workflow {WorkflowId}: {ResponseMessage}", workflow.Id, keepAllowedRemediationWorkflowResponse?.ResponseMessage);
            }

            // Next comes an enabled Keep_Blocked remediation, configured the same way.
            var keepBlockedRemediationWorkflowResponse = await _mediator.Send(new AddRemediationCommandRequest
            {
                AddRemediationDto = new AddRemediationDto
                {
                    HandlingType = RemediationHandlingType.BestEffort,
                    Configuration = JsonParser<KeepRemediationConfigDto>.Serialize(new KeepRemediationConfigDto(), null),
                    IsEnabled = true,
                    Type = RemediationType.Keep_Blocked,
                    WorkflowId = workflow.Id
                },
                UserInfo = request.UserInfo
            }, cancellationToken);

            if (keepBlockedRemediationWorkflowResponse == null || keepBlockedRemediationWorkflowResponse.Result != ResultType.Success)
            {
                Log.Error("Failed to add Keep BlockedFileRemediation for workflow {WorkflowId}: {ResponseMessage}", workflow.Id, keepBlockedRemediationWorkflowResponse?.ResponseMessage);
            }

            // File tagging is created with the configuration from
            // DefaultFileTaggingConfigDto.Create() but with IsEnabled false, so it exists on the
            // workflow without being active.
            var fileTaggingResponse = await _mediator.Send(new AddRemediationCommandRequest
            {
                AddRemediationDto = new AddRemediationDto
                {
                    HandlingType = RemediationHandlingType.BestEffort,
                    Configuration = JsonParser<TaggingRemediationConfigDto>.Serialize(
                        DefaultFileTaggingConfigDto.Create(), null),
                    IsEnabled = false,
                    Type = RemediationType.FileTagging,
                    WorkflowId = workflow.Id
                },
                UserInfo = request.UserInfo
            }, cancellationToken);
            if (fileTaggingResponse == null || fileTaggingResponse.Result != ResultType.Success)
            {
                Log.Error("Failed to add FileTagging remediation for workflow {WorkflowId}: {ResponseMessage}", workflow.Id, fileTaggingResponse?.ResponseMessage);
            }
        }
    }
}
