/*
 * Replaces a workflow's supported technologies with one set-property update through the cached
 * workflow provider. When the provider reports failure, a generic error is returned and nothing is
 * logged. On success, the workflow id and the technologies, converted to their DTO form, are
 * logged before the success response is returned.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using jalridex.mdss.database.common;
using jalridex.mdcs.common;

namespace jalridex.mdss.workflowmanager.service;

internal sealed class UpdateWorkflowSupportedTechnologiesCommandHandler : IRequestHandler<UpdateWorkflowSupportedTechnologiesCommandRequest,
    UpdateWorkflowSupportedTechnologiesCommandResponse>
{
    private readonly IExtendedCachedProvider<WorkflowCacheDto, Workflow> _workflowCachedProvider;
    private readonly IWorkflowTechnologiesLogService _logService;

    public UpdateWorkflowSupportedTechnologiesCommandHandler(
        ICachedProviderFactory cachedProviderFactory,
        IWorkflowTechnologiesLogService logService)
    {
        _workflowCachedProvider = cachedProviderFactory.CreateWorkflowCachedProvider();
        _logService = logService ?? throw new ArgumentNullException(nameof(logService));
    }

    public async Task<UpdateWorkflowSupportedTechnologiesCommandResponse> Handle(
        UpdateWorkflowSupportedTechnologiesCommandRequest request,
        CancellationToken cancellationToken)
    {
        // The whole WorkflowSupportedTechnologies value is overwritten in one update. No existing
        // entries are merged in.
        var workflowUpdateResult = await _workflowCachedProvider.ExecuteUpdateCommand(request.WorkflowId,
            calls => calls.SetProperty(wkf => wkf.WorkflowSupportedTechnologies,
                request.SupportedTechnologies), cancellationToken);
        if (!workflowUpdateResult)
        {
            return new UpdateWorkflowSupportedTechnologiesCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = "We couldn't update the workflow supported technologies. Please try again later."
            };
        }

        // Logging happens only after a successful write, so failed updates leave no technologies
        // log entry.
        await _logService.LogAction(new WorkflowTechnologiesLogDto
            {
                WorkflowId = request.WorkflowId,
                Technologies = request.SupportedTechnologies.ConvertToDto()
            },
            cancellationToken);
        return new UpdateWorkflowSupportedTechnologiesCommandResponse
        {
            Result = HandlerResponse.ResultType.Success,
            ResponseKey = "REST_API_MSG_SUCCESS",
            ResponseMessage = "Successful request"
        };
    }
}
