using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.remediations.service;

/// <summary>
/// Builds the per-file handler manager over the registered handlers, in the order they run:
/// sanitization first (the others read its outcome), then tagging, file versions, blocked,
/// allowed and discovered.
/// </summary>
internal sealed class RemediationHandlerManagerFactory(
    ISanitizedRemediationHandler sanitizedHandler,
    IObjectTaggerHandler objectTaggerHandler,
    IScanFileVersionsRemediationHandler scanFileVersionsHandler,
    IBlockedFileRemediationHandler blockedHandler,
    IAllowedFileRemediationHandler allowedHandler,
    IDiscoveredFileRemediationHandler discoveredHandler,
    IRemediationStatusCachedProvider remediationStatusCachedProvider) : IRemediationHandlerManagerFactory
{
    public IRemediationHandlersManager Create(FileDto file, WorkflowDto workflowDto) =>
        new RemediationHandlersManager(
            [sanitizedHandler, objectTaggerHandler, scanFileVersionsHandler, blockedHandler, allowedHandler, discoveredHandler],
            remediationStatusCachedProvider);
}

/// <summary>
/// Keeps the file's queue of handler identifiers in the status cache: the first call queues the
/// handlers that apply to the workflow, each call takes the next one that claims the file.
/// </summary>
internal sealed class RemediationHandlersManager(
    IReadOnlyList<IFileRemediationHandler> handlers,
    IRemediationStatusCachedProvider remediationStatusCachedProvider) : IRemediationHandlersManager
{
    public async Task<NextObjectScannedRemediationHandler?> ScheduleNextRemediationHandler(FileDto file,
        AccountDto accountDto, NewStorage storage, WorkflowDto workflowDto, ScanDto scan, string scanInstanceId,
        CancellationToken cancellationToken = default)
    {
        var queue = await remediationStatusCachedProvider.GetHandlerQueue(file.Id, cancellationToken);
        if (queue is null)
        {
            queue = handlers.Where(h => h.IsApplicable(workflowDto)).Select(h => h.HandlerIdentifier).ToList();
            if (!await remediationStatusCachedProvider.InitializeHandlerQueue(file.Id, queue, cancellationToken))
            {
                queue = await remediationStatusCachedProvider.GetHandlerQueue(file.Id, cancellationToken) ?? [];
            }
        }

        while (queue.Count > 0)
        {
            var handler = handlers.First(h => h.HandlerIdentifier == queue[0]);
            queue.RemoveAt(0);
            await remediationStatusCachedProvider.UpdateHandlerQueue(file.Id, queue, cancellationToken);

            if (await handler.ConfigurePendingRemediation(file, accountDto, storage, workflowDto, scan, scanInstanceId, cancellationToken))
            {
                return new NextObjectScannedRemediationHandler
                {
                    RemediationHandler = handler,
                    RemediationScheduleState = RemediationScheduleState.RemediationPending
                };
            }
        }

        return new NextObjectScannedRemediationHandler { RemediationScheduleState = RemediationScheduleState.RemediationsCompleted };
    }
}
