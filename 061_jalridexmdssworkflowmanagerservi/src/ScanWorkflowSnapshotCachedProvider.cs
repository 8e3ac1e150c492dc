/*
 * Caches scan workflow snapshots in two shapes, both with a one-hour sliding expiration: single
 * snapshots under "ScanWorkflowSnapshots-{id}" and per-scan lists under
 * "ScanWorkflowSnapshots-scan-{scanId}". Reads by id check the cache first, while reads by scan
 * always query the repository and then refresh the list entry. Each write clears the single entry
 * and the list entries the snapshot belongs to before calling the repository. The list key is
 * found through the cached copy and the stored row, so invalidation must run while the row still
 * exists.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.Query;
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using Serilog;

namespace jalridex.mdss.workflowmanager.service;

internal sealed class ScanWorkflowSnapshotCachedProvider : IExtendedCachedProvider<ScanWorkflowSnapshotCacheDto, ScanWorkflowSnapshot>
{
	private IScanWorkflowSnapshotRepository _scanWorkflowSnapshotRepository;
	private ICacheServiceFactory _cacheServiceFactory;

	public ScanWorkflowSnapshotCachedProvider(IScanWorkflowSnapshotRepository scanWorkflowSnapshotRepository, ICacheServiceFactory cacheServiceFactory)
	{
		_scanWorkflowSnapshotRepository = scanWorkflowSnapshotRepository;
		_cacheServiceFactory = cacheServiceFactory;
	}

	public async Task<ScanWorkflowSnapshotCacheDto?> GetById(string id, CancellationToken cancellationToken)
	{
		var cacheHashService = _cacheServiceFactory.CreateHashService();
		var cachedValue = await cacheHashService.Get<ScanWorkflowSnapshotCacheDto>("ScanWorkflowSnapshots-" + id, cancellationToken);
		if (cachedValue != null)
		{
			return cachedValue;
		}

		var workflowDbResponse = await _scanWorkflowSnapshotRepository.GetById(id, cancellationToken);
		// A missing row returns null and caches nothing. A found row is converted, cached and
		// returned even if the cache write fails.
		var cachedDto = workflowDbResponse != null ? ScanWorkflowSnapshotConverter.ConvertToCache(workflowDbResponse) : null;
		if (cachedDto != null)
		{
			await TryUpdateCache(cacheHashService, cachedDto, cancellationToken);
		}
		return cachedDto;
	}

	public async Task<IEnumerable<ScanWorkflowSnapshotCacheDto>> GetByScanId(string scanId, CancellationToken cancellationToken)
	{
		var cacheHashService = _cacheServiceFactory.CreateHashService();
		// ToList queries the repository once for both the cache write and the result, but the
		// returned Select converts again on every enumeration.
		var workflowDbResponse = (await _scanWorkflowSnapshotRepository.GetAllByScanId(scanId, cancellationToken)).ToList();
		await TryUpdateCacheByScanId(cacheHashService, workflowDbResponse, scanId, cancellationToken);
		return workflowDbResponse.Select(s => ScanWorkflowSnapshotConverter.ConvertToCache(s));
	}

	public async Task<bool> ExecuteUpdateCommand(string id, Expression<Func<SetPropertyCalls<ScanWorkflowSnapshot>, SetPropertyCalls<ScanWorkflowSnapshot>>> updateDefinition,
		CancellationToken cancellationToken = default)
	{
		_cacheServiceFactory.CreateHashService();
		// Remove current data from cache
		if (!await InvalidateEntry(id, cancellationToken))
		{
			Log.Information("Could not invalidate cache scanWorkflowSnapshot entry");
		}

		//Remove current query by with related scanId
		await InvalidateEntryByScanId(id, cancellationToken);

		// A failed per-id removal is only logged, so the update always reaches the repository.
		// Both invalidations run before it, which means the list for the row's ScanId as it was
		// before the update is the one cleared.
		return await _scanWorkflowSnapshotRepository.Update(id, updateDefinition, cancellationToken);
	}

	public async Task<bool> ExecuteAddCommand(ScanWorkflowSnapshot entry, CancellationToken cancellationToken = default)
	{
		// Update cache
		if (!await TryUpdateCache(_cacheServiceFactory.CreateHashService(), ScanWorkflowSnapshotConverter.ConvertToCache(entry), cancellationToken))
		{
			Log.Error("Failed to add workflow in cache for key: {CacheKey}", "ScanWorkflowSnapshots-" + entry.Id);
			return false;
		}

		// This runs after the cache write above, so the per-id entry just written supplies
		// entry.ScanId. For example, snapshot "a" in scan "s1" clears
		// "ScanWorkflowSnapshots-scan-s1".
		await InvalidateEntryByScanId(entry.Id, cancellationToken);

		var added = false;
		try
		{
			added = await _scanWorkflowSnapshotRepository.Add(entry, cancellationToken);
			return added;
		}
		finally
		{
			// When Add returns false or throws, the per-id entry written above is removed.
			// CancellationToken.None is used so a cancelled caller cannot skip this cleanup.
			if (!added)
			{
				await InvalidateEntry(entry.Id, CancellationToken.None);
			}
		}
	}

	public async Task<bool> ExecuteDeleteCommand(string id, CancellationToken cancellationToken = default)
	{
		_cacheServiceFactory.CreateHashService();
		// Unlike the update path, a failed per-id removal stops the delete and returns false,
		// leaving the row in place.
		if (!await InvalidateEntry(id, cancellationToken))
		{
			Log.Information("Could not invalidate cache scanWorkflowSnapshot entry");
			return false;
		}

		// This must run before Delete because it reads the row from the repository to learn its
		// ScanId.
		await InvalidateEntryByScanId(id, cancellationToken);

		return await _scanWorkflowSnapshotRepository.Delete(id, cancellationToken);
	}

	public async Task<bool> InvalidateEntry(string id, CancellationToken cancellationToken)
	{
		var cacheHashService = _cacheServiceFactory.CreateHashService();

		// An absent entry counts as success: removal is attempted only when a value is found, and
		// true is returned otherwise.
		var scanWorkflowSnapshot = await cacheHashService.Get<ScanWorkflowSnapshotCacheDto?>("ScanWorkflowSnapshots-" + id, cancellationToken);
		if (scanWorkflowSnapshot != null)
		{
			if (!await cacheHashService.RemoveCacheItem("ScanWorkflowSnapshots-" + id, cancellationToken))
			{
				Log.Debug("Failed to remove scanWorkflowSnapshot in cache for key: {CacheKey}", "ScanWorkflowSnapshots-" + id);
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Each ScanId found, whether from the cached copy or from the stored row, has its list entry
	/// removed. Removal failures are only logged at debug level and never stop the method.
	/// </summary>
	private async Task InvalidateEntryByScanId(string scanWorkflowSnapshotId, CancellationToken cancellationToken)
	{
		var cacheHashService = _cacheServiceFactory.CreateHashService();
		//For updates we have a cached version of scan
		var scanWorkflowSnapshot = await cacheHashService.Get<ScanWorkflowSnapshotCacheDto?>("ScanWorkflowSnapshots-" + scanWorkflowSnapshotId, cancellationToken);
		if (scanWorkflowSnapshot != null)
		{
			if (!await cacheHashService.RemoveCacheItem("ScanWorkflowSnapshots-scan-" + scanWorkflowSnapshot.ScanId, cancellationToken))
			{
				Log.Debug("Failed to remove scanWorkflowSnapshot in cache for key: {CacheKey}", "ScanWorkflowSnapshots-" + scanWorkflowSnapshot.ScanId);
			}
		}

		// For deletes update or adds we need to fetch from db the scan workflow snapshot before update or delete (the one from cache might be outdated)
		var cachedScanWorkflowSnapshot = await _scanWorkflowSnapshotRepository.GetById(scanWorkflowSnapshotId, cancellationToken);
		// After a successful InvalidateEntry the per-id entry is already gone, so this repository
		// read is what supplies the ScanId in the update and delete paths.
		if (cachedScanWorkflowSnapshot != null)
		{
			if (!await cacheHashService.RemoveCacheItem("ScanWorkflowSnapshots-scan-" + cachedScanWorkflowSnapshot.ScanId, cancellationToken))
			{
				Log.Debug("Failed to remove scanWorkflowSnapshot in cache for key: {CacheKey}", "ScanWorkflowSnapshots-" + cachedScanWorkflowSnapshot.ScanId);
			}
		}
	}

	/// <summary>
	/// With sliding expiration, each access pushes the one-hour expiry back. Exceptions from Set
	/// are logged and turned into false.
	/// </summary>
	private static async Task<bool> TryUpdateCache(ICacheHashService cacheHashService, ScanWorkflowSnapshotCacheDto scanWorkflowSnapshot, CancellationToken cancellationToken)
	{
		try
		{
			await cacheHashService.Set("ScanWorkflowSnapshots-" + scanWorkflowSnapshot.Id, scanWorkflowSnapshot, new CacheOptions { ExpirationType = ExpirationType.Sliding, ExpirationTimeSpan = TimeSpan.FromHours(1) },
				cancellationToken);
			return true;
		}
		catch (Exception ex)
		{
			Log.Error(ex, "Error updating cache for key: {CacheKey}", "ScanWorkflowSnapshots-" + scanWorkflowSnapshot.Id);
			return false;
		}
	}

	/// <summary>
	/// Stores the converted list under the scan key with the same sliding hour. Failures are logged
	/// and swallowed, so GetByScanId still returns its data.
	/// </summary>
	private static async Task TryUpdateCacheByScanId(ICacheHashService cacheHashService, IEnumerable<ScanWorkflowSnapshot> scanWorkflowSnapshots, string scanId, CancellationToken cancellationToken)
	{
		try
		{
			await cacheHashService.Set("ScanWorkflowSnapshots-scan-" + scanId, scanWorkflowSnapshots.Select(ScanWorkflowSnapshotConverter.ConvertToCache).ToList(),
				new CacheOptions { ExpirationType = ExpirationType.Sliding, ExpirationTimeSpan = TimeSpan.FromHours(1) }, cancellationToken);
		}
		catch (Exception ex)
		{
			Log.Error(ex, "Error updating cache for key: {CacheKey}", "ScanWorkflowSnapshots-" + scanId);
		}
	}
}

/// <summary>
/// Cache form of a snapshot produced by ScanWorkflowSnapshotConverter.ConvertToCache. It is stored
/// alone under the per-id key and inside lists under the scan key, and its ScanId ties it to its
/// list.
/// </summary>
[Serializable]
internal class ScanWorkflowSnapshotCacheDto
{
	public required string Id { get; set; }
	public required string ScanId { get; set; }
	public string? WorkflowStatisticsId { get; init; }
	public required WorkflowDto Workflow { get; set; }
	public required long StartTimestamp { get; set; }
	public required long StopTimestamp { get; set; }
	public ScanPoolDto? ScanPool { get; init; }
	public IEnumerable<ScanInstanceDto>? ScanInstances { get; init; }
	public ScanPoolDto? FailOverScanPool { get; init; }
	public IEnumerable<ScanInstanceDto>? FailOverScanInstances { get; init; }
	public NewStorage? Storage { get; set; }
	public required WorkflowStatisticsDto WorkflowStatistics { get; init; }
	public AccountDto? Account { get; set; }
	public DateTime? RealTimeStartDate { get; init; }
}
