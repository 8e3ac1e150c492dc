/*
 * Tracks each file's remediation progress in the cache so that handlers can report action results
 * and learn when a remediation type has finished. Each remediation type has its own hash of
 * actions, plus separate plain keys for a completion marker, a post-process completion marker, a
 * handler queue and a last-modified timestamp. InitializeActions seeds a type's hash, UpdateAction
 * overwrites single actions, and AreAllActionsCompleted checks them and then claims a
 * set-if-not-exists marker, so only one caller learns that the type is complete.
 * InitializeActions, the handler queue setup and UpdateHandlerQueue also refresh the timestamp,
 * and CleanupFileCache deletes every key for a file. Each method creates its own hash service from
 * the factory.
 */
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.remediations.service;

/// <summary>
/// Implementation of remediation status caching using ICacheHashService.
///
/// Cache Structure:
/// - Key: Remediation-Status-{fileId}-{remediationType}
/// - Fields:
///   - __action_ids: List&lt;string&gt; - All action IDs for this remediation type
///   - {actionId}: ObjectRemediationActionDto - Individual action status
/// </summary>
internal sealed class RemediationStatusCachedProvider : IRemediationStatusCachedProvider
{
    private const string CacheKeyPrefix = "Remediation-Status";
    private const string ActionIdsField = "__action_ids";

    private readonly ICacheServiceFactory _cacheServiceFactory;

    public RemediationStatusCachedProvider(ICacheServiceFactory cacheServiceFactory)
    {
        _cacheServiceFactory = cacheServiceFactory;
    }

    /// <summary>
    /// The enum is interpolated as text, so file "f1" and a type named Move give
    /// "Remediation-Status-f1-Move".
    /// </summary>
    private static string GetCacheKey(string fileId, RemediationType remediationType)
    {
        return $"{CacheKeyPrefix}-{fileId}-{remediationType}";
    }

    /// <summary>
    /// Completion markers are plain keys outside the action hash, and the normal and post-process
    /// markers differ, so each can be claimed once on its own.
    /// </summary>
    private static string GetCompletedKey(string fileId, RemediationType remediationType, bool isPostProcess = false)
    {
        return isPostProcess
            ? $"{CacheKeyPrefix}-{fileId}-{remediationType}-post-process-completed"
            : $"{CacheKeyPrefix}-{fileId}-{remediationType}-completed";
    }

    private static string GetHandlerQueueKey(string fileId)
    {
        // Spells out the same prefix as CacheKeyPrefix, so both must change together for
        // CleanupFileCache to keep finding this key.
        return $"Remediation-Status-{fileId}-handler-queue";
    }

    private static string GetLastModifiedKey(string fileId)
    {
        return $"Remediation-Status-{fileId}-last-modified";
    }
    /// <summary>
    /// A write with these options stores nothing and reports false when the key already exists; the
    /// entry expires after one day without use.
    /// </summary>
    private static readonly CacheOptions SetIfNotExistsCacheOptions = new CacheOptions
    {
        SetIfNotExists = true,
        ExpirationType = ExpirationType.Sliding,
        ExpirationTimeSpan = TimeSpan.FromDays(1)
    };
    /// <inheritdoc />
    public async Task InitializeActions(
        string fileId,
        RemediationType remediationType,
        IEnumerable<ObjectRemediationActionDto> actions,
        CancellationToken cancellationToken = default)
    {
        var cacheHashService = _cacheServiceFactory.CreateHashService();
        var cacheKey = GetCacheKey(fileId, remediationType);

        // The actions are listed once so the id list and the per-action writes both see the same
        // sequence.
        var actionList = actions.ToList();

        // The id list field decides which action fields later reads look at, and it is written
        // before the actions themselves.
        await cacheHashService.HashSet(
            cacheKey,
            ActionIdsField,
            actionList.Select(a => a.Id).ToList(),
            CacheOptionsHelper.GetObjectContentCacheOptions(),
            cancellationToken);

        foreach (var action in actionList)
        {
            await cacheHashService.HashSet(cacheKey, action.Id, action, CacheOptionsHelper.GetObjectContentCacheOptions(), cancellationToken);
        }

        await UpdateLastModifiedTime(fileId, cancellationToken);
    }

    /// <inheritdoc />
    public async Task UpdateAction(
        string fileId,
        RemediationType remediationType,
        ObjectRemediationActionDto action,
        CancellationToken cancellationToken = default)
    {
        var cacheHashService = _cacheServiceFactory.CreateHashService();
        var cacheKey = GetCacheKey(fileId, remediationType);

        // Only the action field is overwritten: the id list is left as is, so an action not passed
        // to InitializeActions is stored but ignored by the completion check and GetAllActions,
        // and the timestamp is not refreshed.
        await cacheHashService.HashSet(cacheKey, action.Id, action, CacheOptionsHelper.GetObjectContentCacheOptions(), cancellationToken);
    }
    
    /// <inheritdoc />
    public async Task<bool> AreAllActionsCompleted(
        string fileId, 
        RemediationType remediationType, 
        bool isPostProcess = false,
        CancellationToken cancellationToken = default)
    {
        var cacheHashService = _cacheServiceFactory.CreateHashService();
        var cacheKey = GetCacheKey(fileId, remediationType);
        var completedKey = GetCompletedKey(fileId, remediationType, isPostProcess);
        
        // An existing marker means completion was already claimed, so every later call returns
        // false.
        if (await cacheHashService.CacheItemKeyExists(completedKey, cancellationToken))
        {
            return false;
        }

        var actionIds = await cacheHashService.HashGet<List<string>>(cacheKey, ActionIdsField, cancellationToken);
        // With no id list, whether never initialized or expired, the type counts as complete, but
        // no marker is set, so repeated calls keep returning true.
        if (actionIds == null || actionIds.Count == 0)
        {
            return true;
        }

        foreach (var actionId in actionIds)
        {
            var action = await cacheHashService.HashGet<ObjectRemediationActionDto>(cacheKey, actionId, cancellationToken);
            // A missing action field counts as unfinished, as do the Pending (started, not yet
            // answered) and InProgress states; any other state counts as finished. For the
            // post-process (a move's delete of the original) a keep, which leaves the original
            // untouched, does not count.
            var allStatusComplete = action != null && (action.ObjectActionState is not (ObjectActionState.Pending or ObjectActionState.InProgress)
                || isPostProcess && action.ObjectActionType is ObjectActionType.AllowedKept or ObjectActionType.BlockedKept or ObjectActionType.DiscoveredKept);
            if (!allStatusComplete)
            {
                return false;
            }
        }

        // The marker is written only if absent, so when two callers both pass the checks, only the
        // one whose write creates the key gets true.
        return await cacheHashService.Set(completedKey, true, SetIfNotExistsCacheOptions, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<ObjectRemediationActionDto?> GetActionById(
        string fileId,
        RemediationType remediationType,
        string actionId,
        CancellationToken cancellationToken = default)
    {
        var cacheHashService = _cacheServiceFactory.CreateHashService();
        var cacheKey = GetCacheKey(fileId, remediationType);

        // Reads a single hash field; it is not checked against the id list.
        return await cacheHashService.HashGet<ObjectRemediationActionDto>(cacheKey, actionId, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<List<ObjectRemediationActionDto>> GetAllActions(
        string fileId,
        CancellationToken cancellationToken = default)
    {
        var cacheHashService = _cacheServiceFactory.CreateHashService();

        var allActions = new List<ObjectRemediationActionDto>();

        // Distinct drops enum names that share a value, so no hash is read twice; results come in
        // enum order and then in id-list order.
        foreach (RemediationType remediationType in Enum.GetValues<RemediationType>().Distinct())
        {
            var cacheKey = GetCacheKey(fileId, remediationType);
            
            var actionIds = await cacheHashService.HashGet<List<string>>(cacheKey, ActionIdsField, cancellationToken);

            if (actionIds == null || actionIds.Count == 0)
            {
                continue;
            }

            // Get each action
            foreach (var actionId in actionIds)
            {
                var action = await cacheHashService.HashGet<ObjectRemediationActionDto>(
                    cacheKey,
                    actionId,
                    cancellationToken);
                // Ids listed without a stored action field are skipped rather than returned as
                // nulls.
                if (action != null)
                {
                    allActions.Add(action);
                }
            }
        }

        return allActions;
    }

    /// <inheritdoc />
    public async Task<bool> InitializeHandlerQueue(
        string fileId,
        List<string> handlerIdentifiers,
        CancellationToken cancellationToken = default)
    {
        var cacheHashService = _cacheServiceFactory.CreateHashService();
        var cacheKey = GetHandlerQueueKey(fileId);

        // Only the first initialization stores the queue and refreshes the timestamp; later calls
        // return false and leave both unchanged.
        var initialized = await cacheHashService.Set(cacheKey, handlerIdentifiers, SetIfNotExistsCacheOptions, cancellationToken);
        if (initialized)
        {
            await UpdateLastModifiedTime(fileId, cancellationToken);
        }

        return initialized;
    }

    /// <inheritdoc />
    public async Task<List<string>?> GetHandlerQueue(string fileId, CancellationToken cancellationToken = default)
    {
        var cacheHashService = _cacheServiceFactory.CreateHashService();
        var cacheKey = GetHandlerQueueKey(fileId);

        // Returns whatever list is stored at the queue key, or the Get result when none exists.
        return await cacheHashService.Get<List<string>>(cacheKey, cancellationToken);
    }

    /// <inheritdoc />
    public async Task UpdateHandlerQueue(
        string fileId,
        List<string> handlerIdentifiers,
        CancellationToken cancellationToken = default)
    {
        var cacheHashService = _cacheServiceFactory.CreateHashService();
        var cacheKey = GetHandlerQueueKey(fileId);

        // Unlike InitializeHandlerQueue, this overwrites the queue whether or not it exists, then
        // refreshes the timestamp.
        await cacheHashService.Set(cacheKey, handlerIdentifiers, CacheOptionsHelper.GetObjectContentCacheOptions(), cancellationToken);

        await UpdateLastModifiedTime(fileId, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<DateTime?> GetRemediationLastModifiedTime(string fileId, CancellationToken cancellationToken = default)
    {
        var cacheHashService = _cacheServiceFactory.CreateHashService();
        var cacheKey = GetLastModifiedKey(fileId);

        // The stored value is read back as a DateTime and returned in the nullable result.
        var timestamp = await cacheHashService.Get<DateTime>(cacheKey, cancellationToken);
        return timestamp;
    }

    /// <inheritdoc />
    public async Task CleanupFileCache(string fileId, CancellationToken cancellationToken = default)
    {
        var cacheHashService = _cacheServiceFactory.CreateHashService();
        
        // For every remediation type, the action hash and both completion markers are removed, and
        // the removal results are not checked.
        foreach (RemediationType remediationType in Enum.GetValues<RemediationType>().Distinct())
        {
            var cacheKey = GetCacheKey(fileId, remediationType);
            await cacheHashService.RemoveCacheItem(cacheKey, cancellationToken);
            
            var completedKey = GetCompletedKey(fileId, remediationType, isPostProcess: false);
            await cacheHashService.RemoveCacheItem(completedKey, cancellationToken);
            
            var postProcessCompletedKey = GetCompletedKey(fileId, remediationType, isPostProcess: true);
            await cacheHashService.RemoveCacheItem(postProcessCompletedKey, cancellationToken);
        }

        var handlerQueueKey = GetHandlerQueueKey(fileId);
        // The per-file queue and timestamp keys are removed last, once the per-type keys are gone.
        await cacheHashService.RemoveCacheItem(handlerQueueKey, cancellationToken);

        var lastModifiedKey = GetLastModifiedKey(fileId);
        await cacheHashService.RemoveCacheItem(lastModifiedKey, cancellationToken);
    }

    private async Task UpdateLastModifiedTime(string fileId, CancellationToken cancellationToken)
    {
        var cacheHashService = _cacheServiceFactory.CreateHashService();
        var cacheKey = GetLastModifiedKey(fileId);

        // The timestamp is stored in UTC with the object-content cache options, as the action
        // entries are.
        await cacheHashService.Set(cacheKey, DateTime.UtcNow, CacheOptionsHelper.GetObjectContentCacheOptions(), cancellationToken);
    }
}
