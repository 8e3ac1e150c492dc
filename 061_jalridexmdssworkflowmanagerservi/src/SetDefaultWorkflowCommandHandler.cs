/*
 * Makes one workflow the default and records the action in the workflow log. Handle first confirms
 * through the cached provider that the target exists. A missing target returns NOT_FOUND and is
 * not logged. Execute reads the current default from the repository. If it is the same id, the
 * request succeeds without writing. Otherwise the old default is set to Basic and its cache entry
 * invalidated, then the target is set to Default. Afterwards Handle invalidates the target's cache
 * entry and logs using the workflow as read before any change.
 */
using jalridex.mdss.core.infrastructure;
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.caching;
using Serilog;

namespace jalridex.mdss.workflowmanager.service;

internal class SetDefaultWorkflowCommandHandler : IRequestHandler<SetDefaultWorkflowCommandRequest, SetDefaultWorkflowCommandResponse>
{
    private IWorkflowLogService _workflowLogService;
    private readonly IExtendedCachedProvider<WorkflowCacheDto, Workflow> _workflowCachedProvider;
    private readonly IWorkflowRepository _workflowRepository;
    
    public SetDefaultWorkflowCommandHandler(IWorkflowRepository workflowRepository, IWorkflowLogService workflowLogService, ICachedProviderFactory cachedProviderFactory)
    {
        _workflowLogService = workflowLogService;
        _workflowCachedProvider = cachedProviderFactory.CreateWorkflowCachedProvider();
        _workflowRepository = workflowRepository ?? throw new ArgumentNullException(nameof(workflowRepository));
    }

    public async Task<SetDefaultWorkflowCommandResponse> Handle(SetDefaultWorkflowCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // This read happens before Execute, so the log entry holds the target's type from before
        // the change.
        var workflow = await _workflowCachedProvider.GetById(request.WorkflowId, cancellationToken);
        if (workflow == null)
        {
            return new SetDefaultWorkflowCommandResponse
            {
                Result = HandlerResponse.ResultType.NOT_FOUND,
                ResponseMessage = "We were unable to retrieve the workflow. It could not be found.",
                ResponseKey = "REST_API_MSG_UNABLE_TO_GET_SCAN_CONFIGURATION_NOT_FOUND"
            };
        }

        var executeResponse = await Execute(request, cancellationToken);

        // Invalidation runs whatever Execute returned, including failures and the same-id case. A
        // false result is only logged and does not alter the response.
        var isEntryInvalidated = await _workflowCachedProvider.InvalidateEntry(request.WorkflowId, cancellationToken);
        if (!isEntryInvalidated)
        {
            Log.Information("Could not invalidate cache workflow entry for updated default workflow.");
        }
        
        await _workflowLogService.LogAction(WorkflowConverter.ConvertToLogDto(workflow), WorkflowLogAction.SetDefault,
            executeResponse, request.UserInfo, cancellationToken);

        return executeResponse;
    }
    
    private async Task<SetDefaultWorkflowCommandResponse> Execute(SetDefaultWorkflowCommandRequest request, CancellationToken cancellationToken)
    {   
        var currentDefaultWorkflow = await _workflowRepository.GetDefault(cancellationToken);
        if (currentDefaultWorkflow != null)
        {
            // The ids are compared ignoring case. For example, a stored default "WF1" and a
            // requested "wf1" match, so OK is returned with no update.
            if (string.Equals(currentDefaultWorkflow.Id, request.WorkflowId, StringComparison.InvariantCultureIgnoreCase))
            {
                return new SetDefaultWorkflowCommandResponse()
                {
                    Result = HandlerResponse.ResultType.OK,
                    ResponseMessage = "Successful request",
                    ResponseKey = "REST_API_MSG_SUCCESS",
                };
            }

            // The old default is unset before the target is set. If the unset fails, nothing has
            // been written and the old default stays in place.
            var resultUnset = await UnsetDefault(currentDefaultWorkflow.Id, cancellationToken);
            if (!resultUnset)
            {
                return new SetDefaultWorkflowCommandResponse
                {
                    Result = HandlerResponse.ResultType.FAILED,
                    ResponseMessage = "We were unable to set the requested Workflow as default because the current default one could not be unset.",
                    ResponseKey = "REST_API_MSG_SET_DEFAULT_SCAN_CONFIGURATION_FAILED_DEFAULT_NOT_UNSET"
                };
            }

            // Only the old default's cache entry is dropped here; the target's entry is dropped
            // later in Handle.
            var isOldDefaultEntryInvalidated = await _workflowCachedProvider.InvalidateEntry(currentDefaultWorkflow.Id, cancellationToken);
            if (!isOldDefaultEntryInvalidated)
            {
                Log.Information("Could not invalidate cache workflow entry for old default workflow.");
            }
        }

        // If this update fails after an unset, the previous default has already been changed to
        // Basic and is not restored.
        var result = await SetDefault(request.WorkflowId, cancellationToken);

        return result
            ? new SetDefaultWorkflowCommandResponse
            {
                Result = HandlerResponse.ResultType.OK,
                ResponseMessage = "Successful request",
                ResponseKey = "REST_API_MSG_SUCCESS"
            }
            : new SetDefaultWorkflowCommandResponse
            {
                Result = HandlerResponse.ResultType.FAILED,
                ResponseMessage = "We were unable to set the requested Workflow as default.",
                ResponseKey = "REST_API_MSG_SET_DEFAULT_SCAN_CONFIGURATION_FAILED"
            };
    }

    private async Task<bool> SetDefault(string workflowId, CancellationToken cancellationToken)
    {
        // This is a single update that changes only the Type property of the workflow with this
        // id. It reports success as a bool.
        return await _workflowCachedProvider.ExecuteUpdateCommand(workflowId, calls => calls.SetProperty(x => x.Type, WorkflowType.Default), cancellationToken);
    }

    private async Task<bool> UnsetDefault(string workflowId, CancellationToken cancellationToken)
    {
        return await _workflowCachedProvider.ExecuteUpdateCommand(workflowId, calls => calls.SetProperty(x => x.Type, WorkflowType.Basic), cancellationToken);
    }
}
