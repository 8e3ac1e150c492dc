/*
 * Deletes one remediation by id in response to a MediatR request. It loads the remediation and
 * checks that its workflow exists and passes the scan-in-progress validator. For a DeepCDR
 * remediation it first deletes the workflow's ExtractOriginalFile and ExtractedFiles remediations,
 * the companions the add handler creates. Only after the main delete succeeds does it invalidate
 * the cached workflow and write the audit entry.
 */
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdcs.logging.client;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus;
using jalridex.mdss.eventbus.common;


namespace jalridex.mdss.workflowmanager.service;

internal class DeleteRemediationCommandHandler(ICachedProviderFactory cachedProviderFactory, IRemediationLogService remediationLogService, IRemediationsRepository remediationsRepository, IMediator mediator) : IRequestHandler<DeleteRemediationCommandRequest, DeleteRemediationCommandResponse>
{
    private IRemediationsRepository _remediationsRepository = remediationsRepository;
    private readonly IExtendedCachedProvider<WorkflowCacheDto, Workflow> _workflowCachedProvider = cachedProviderFactory.CreateWorkflowCachedProvider();
    private readonly IRemediationLogService _remediationLogService = remediationLogService ?? throw new ArgumentNullException(nameof(remediationLogService));
    private IMediator _mediator = mediator;

    public async Task<DeleteRemediationCommandResponse> Handle(
        DeleteRemediationCommandRequest request,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var remediation = await _remediationsRepository.GetById(request.RemediationId, cancellationToken);
        // An unknown id is answered with INVALID before any workflow lookup.
        if (remediation is null)
        {
            return new DeleteRemediationCommandResponse
            {
                Result = HandlerResponse.ResultType.INVALID,
                ResponseKey = "REST_API_MSG_UNABLE_TO_GET_REMEDIATION_NOT_FOUND",
                ResponseMessage = "We were unable to retrieve the Remediation. It could not be found."
            };
        }

        // The workflow id comes from the stored remediation, not from the request.
        var (isValid, workflow, errorResponse) = await GetAndValidateWorkflow(remediation.WorkflowId, cancellationToken);
        if (!isValid)
        {
            return errorResponse!;
        }

        if (remediation.Type == RemediationType.DeepCDR)
        {
            // Companion deletes run before the main delete, and their results are not checked, so
            // if the main delete then fails the companions are already gone.
            var remediations = await _remediationsRepository.GetByWorkflowId(remediation.WorkflowId, cancellationToken);
            var extractRemediations = remediations.Where(o => o.Type == RemediationType.ExtractOriginalFile || o.Type == RemediationType.ExtractedFiles);
            foreach (var extract in extractRemediations)
            {
                await _remediationsRepository.Delete(extract.Id, cancellationToken);
            }
        }

        var wasSuccessful = await _remediationsRepository.Delete(request.RemediationId, cancellationToken);
        if (!wasSuccessful)
        {
            return new DeleteRemediationCommandResponse
            {
                Result = HandlerResponse.ResultType.INVALID,
                ResponseKey = "REST_API_MSG_FAILED_TO_DELETE_REMEDIATION",
                ResponseMessage = "Failed to delete remediation"
            };
        }

        // Reached only on success, so a failed delete leaves the cache entry and the audit log
        // untouched.
        await _workflowCachedProvider.InvalidateEntry(remediation.WorkflowId, cancellationToken);

        // workflow is non-null here because GetAndValidateWorkflow returns it whenever isValid is
        // true.
        await _remediationLogService.LogAction(remediation.ConvertToDto(), workflow!.ConvertToLogDto(), request.UserInfo, RemediationLog.RemediationLogAction.Delete, AuditLogLevel.Info, cancellationToken);

        return new DeleteRemediationCommandResponse
        {
            Result = HandlerResponse.ResultType.SUCCESS,
        };
    }

    /// <summary>
    /// Runs the same checks as the add handler's version, but a missing workflow is reported with
    /// the invalid-remediation-configuration key and message.
    /// </summary>
    private async Task<(bool isValid, WorkflowCacheDto? workflow, DeleteRemediationCommandResponse? errorResponse)> GetAndValidateWorkflow(string workflowId, CancellationToken cancellationToken)
    {
        var workflow = await _workflowCachedProvider.GetById(workflowId, cancellationToken);
        if (workflow is null)
        {
            return (false, null, new DeleteRemediationCommandResponse
            {
                Result = HandlerResponse.ResultType.INVALID,
                ResponseKey = "REST_API_MSG_INVALID_REMEDIATION_CONFIGURATION",
                ResponseMessage = "Remediation configuration is invalid",
            });
        }

        var workflowValidator = await _mediator.Send(new WorkflowScanInProgressValidatorRequest { WorkflowId = workflow.Id }, cancellationToken);
        if (workflowValidator.Result != HandlerResponse.ResultType.SUCCESS)
        {
            return (false, null, new DeleteRemediationCommandResponse
            {
                Result = workflowValidator.Result,
                ResponseMessage = workflowValidator.ResponseMessage,
                ResponseKey = workflowValidator.ResponseKey,
                ResponseMessageParams = workflowValidator.ResponseMessageParams,
            });
        }

        return (true, workflow, null);
    }
}
