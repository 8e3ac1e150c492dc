/*
 * Answers a single-workflow request by trying one lookup strategy in priority order. A non-blank
 * workflow id is read from the workflow cache; otherwise the default workflow, or else the first,
 * is read from the repository and converted to the cache shape. The found workflow is then turned
 * into a DTO. Any miss along the way, including an empty filter, surfaces as null and becomes a
 * NotFound response in Handle.
 */
namespace jalridex.mdss.workflowmanager.service;

using MediatR;

using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;

internal sealed class GetSingleWorkflowQueryHandler :
    IRequestHandler<GetSingleWorkflowQueryRequest, GetSingleWorkflowQueryResponse>
{
    private readonly ICachedProvider<WorkflowCacheDto> _workflowCachedProvider;
    private IReadCachedProvider<ScanPoolDto> _scanPoolCachedProvider;
    private readonly IWorkflowRepository _workflowRepository;

    public GetSingleWorkflowQueryHandler(IWorkflowRepository workflowRepository,
        ICachedProviderFactory cachedProviderFactory, IReadCachedProvider<ScanPoolDto> scanPoolCachedProvider)
    {
        _scanPoolCachedProvider = scanPoolCachedProvider;
        // Only id lookups use this cache; default and first lookups go to the repository.
        _workflowCachedProvider = cachedProviderFactory.CreateWorkflowCachedProvider();
        _workflowRepository = workflowRepository ?? throw new
            ArgumentNullException(nameof(workflowRepository));
    }

    public async Task<GetSingleWorkflowQueryResponse> Handle(GetSingleWorkflowQueryRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Null from any step, whether no workflow or no scan pool, maps to the same NotFound
        // response.
        return await DetermineAndExecuteStrategy(request, cancellationToken) ?? GetNotFoundResponse();
    }

    /// <summary>
    /// Only one strategy runs: the id wins over both flags, and default is checked before first. If
    /// ShouldGetDefault is true and no default exists, the result is null even when ShouldGetFirst
    /// is also set.
    /// </summary>
    private async Task<GetSingleWorkflowQueryResponse?> DetermineAndExecuteStrategy(GetSingleWorkflowQueryRequest request,
        CancellationToken cancellationToken)
    {
        if (!string.IsNullOrWhiteSpace(request.SingleWorkflowFilter?.WorkflowId))
        {
            return await ApplyWorkflowIdFilter(request, cancellationToken);
        }

        if (request.SingleWorkflowFilter?.ShouldGetDefault == true)
        {
            return await ApplyGetDefaultFilter(cancellationToken);
        }

        if (request.SingleWorkflowFilter?.ShouldGetFirst == true)
        {
            return await ApplyGetFirstFilter(cancellationToken);
        }

        return null;
    }

    private async Task<GetSingleWorkflowQueryResponse?> ApplyWorkflowIdFilter(GetSingleWorkflowQueryRequest request,
        CancellationToken cancellationToken)
    {
        // The null-forgiving operators rely on the non-blank id check made just before this call.
        WorkflowCacheDto? workflow = await _workflowCachedProvider.GetById(request.SingleWorkflowFilter!.WorkflowId!,
            cancellationToken);

        return await GetSingleWorkflowQueryResponse(workflow, cancellationToken);
    }

    private async Task<GetSingleWorkflowQueryResponse?> ApplyGetDefaultFilter(CancellationToken cancellationToken)
    {
        Workflow? workflow = await _workflowRepository.GetDefault(cancellationToken);
        // Converting to the cache shape lets all three strategies share one response builder.
        return await GetSingleWorkflowQueryResponse(workflow == null ? null : WorkflowConverter.ConvertToCache(workflow), cancellationToken);
    }

    private async Task<GetSingleWorkflowQueryResponse?> ApplyGetFirstFilter(CancellationToken cancellationToken)
    {
        Workflow? workflow = await _workflowRepository.GetFirst(cancellationToken);
        return await GetSingleWorkflowQueryResponse(workflow == null ? null : WorkflowConverter.ConvertToCache(workflow), cancellationToken);
    }

    private async Task<GetSingleWorkflowQueryResponse?> GetSingleWorkflowQueryResponse(WorkflowCacheDto? workflow,
        CancellationToken cancellationToken)
    {
        if (workflow == null)
        {
            return null;
        }

        WorkflowDto? workflowResponse = await GetSingleWorkflow(workflow, cancellationToken);
        return workflowResponse == null ?
            null :
            new GetSingleWorkflowQueryResponse
            {
                Workflow = workflowResponse,
                Result = HandlerResponse.ResultType.Ok,
                ResponseMessage = "Successful request",
                ResponseKey = "REST_API_MSG_SUCCESS"
            };
    }

    private async Task<WorkflowDto?> GetSingleWorkflow(WorkflowCacheDto workflow, CancellationToken cancellationToken)
    {
        // Any flow other than the enum's default value converts without a scan pool; only the
        // default value triggers the scan pool lookup.
        if (workflow.ScanProcessFlow != default(ScanProcessFlowDto))
        {
            return WorkflowConverter.ConvertCacheToDto(workflow);
        }

        ScanPoolDto? scanPoolResponse = await _scanPoolCachedProvider.GetById(workflow.ScanPoolId ?? string.Empty, cancellationToken);
        // A missing scan pool makes the whole request count as not found.
        return scanPoolResponse == null ? null : WorkflowConverter.ConvertCacheToDto(workflow, scanPoolResponse);
    }

    /// <summary>
    /// Carries no workflow, only the NotFound result, message and key.
    /// </summary>
    private static GetSingleWorkflowQueryResponse GetNotFoundResponse()
    {
        return new GetSingleWorkflowQueryResponse()
        {
            Result = HandlerResponse.ResultType.NotFound,
            ResponseMessage = "We were unable to retrieve the workflow. It could not be found.",
            ResponseKey = "REST_API_MSG_UNABLE_TO_GET_SCAN_CONFIGURATION_NOT_FOUND"
        };
    }
}
