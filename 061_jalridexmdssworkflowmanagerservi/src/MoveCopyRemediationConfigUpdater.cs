using jalridex.mdcs.common;
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service
{
    /// <summary>
    /// Rewrites the MoveCopy remediation configurations that point at an updated storage or account,
    /// in every workflow, and invalidates the affected cache entries.
    /// </summary>
    internal sealed class MoveCopyRemediationConfigUpdater(
        IRemediationsRepository remediationsRepository,
        ICachedProviderFactory cachedProviderFactory,
        ICacheServiceFactory cacheServiceFactory)
    {
        #region Declarations

        readonly ICacheServiceFactory _cacheServiceFactory = cacheServiceFactory;
        readonly IExtendedCachedProvider<WorkflowCacheDto, Workflow> _workflowCachedProvider = cachedProviderFactory.CreateWorkflowCachedProvider();

        #endregion

        #region Methods

        /// <summary>
        /// Updates MoveCopy remediation configurations of all workflows using the provided predicate and transform functions.
        /// </summary>
        /// <param name="targetId">The ID of the updated storage or account.</param>
        /// <param name="shouldUpdate">Predicate to determine if a config should be updated.</param>
        /// <param name="createUpdatedConfig">Function to create the updated configuration.</param>
        /// <param name="targetName">Name of the target being updated.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        public async Task Update(
            string targetId,
            Func<MoveCopyRemediationConfigDto, bool> shouldUpdate,
            Func<MoveCopyRemediationConfigDto, MoveCopyRemediationConfigDto?> createUpdatedConfig,
            string targetName,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var cacheHashService = _cacheServiceFactory.CreateHashService();

            var remediations = await remediationsRepository.GetAll(cancellationToken);

            // Only move or copy remediations with a configuration are considered, whichever
            // workflow holds them; others are left untouched.
            var moveCopyRemediations = remediations
                .Where(r => r.Configuration is not null && r.HandlingType.IsTypeMoveOrCopy())
                .ToList();

            var hashedIdsToInvalidate = new HashSet<string>();

            foreach (var moveCopyRemediation in moveCopyRemediations)
            {
                var config = JsonParser<MoveCopyRemediationConfigDto>.Deserialize(moveCopyRemediation.Configuration);
                // Configurations that fail to deserialise are skipped silently.
                if (config is null || !shouldUpdate(config))
                {
                    continue;
                }

                // The id of the workflow holding the remediation is queued before transforming, so a
                // null transform result still invalidates that cached workflow without saving anything.
                hashedIdsToInvalidate.Add(moveCopyRemediation.WorkflowId);

                var updatedConfig = createUpdatedConfig(config);
                if (updatedConfig is null)
                {
                    continue;
                }

                moveCopyRemediation.Configuration = JsonParser<MoveCopyRemediationConfigDto>.Serialize(updatedConfig, null);

                // Each remediation is saved on its own; a failure part way leaves earlier updates
                // written.
                await remediationsRepository.Update(moveCopyRemediation.Id, calls => calls.SetProperty(r => r.Configuration, moveCopyRemediation.Configuration), cancellationToken);
            }

            // The cached workflows holding the matched configurations are invalidated only when at
            // least one configuration matched.
            if (hashedIdsToInvalidate.Count > 0)
            {
                foreach (var id in hashedIdsToInvalidate)
                {
                    await _workflowCachedProvider.InvalidateEntry(id, cancellationToken);
                }

                await _workflowCachedProvider.InvalidateEntry(targetId, cancellationToken);
            }
        }
        #endregion
 
    }
}
