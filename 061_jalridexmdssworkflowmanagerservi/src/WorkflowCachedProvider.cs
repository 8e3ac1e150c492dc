/*
 * Keeps cached workflows under "Workflow-{id}" in step with the workflow repository. On a cache
 * miss, a read loads the workflow from the repository and stores the converted WorkflowCacheDto.
 * Adds write the cache before the database and remove the entry again if the insert fails or
 * throws. Updates and deletes remove the cached entry first and then call the repository, and they
 * carry on even when the removal fails.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.Query;
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using Serilog;

namespace jalridex.mdss.workflowmanager.service;

internal sealed class WorkflowCachedProvider : IExtendedCachedProvider<WorkflowCacheDto, Workflow>
{
	private IWorkflowRepository _workflowRepository;
	private ICacheServiceFactory _cacheServiceFactory;

	public WorkflowCachedProvider(IWorkflowRepository workflowRepository, ICacheServiceFactory cacheServiceFactory)
	{
		_workflowRepository = workflowRepository;
		_cacheServiceFactory = cacheServiceFactory;
	}

	/// <summary>
	/// The cache is written first; if that fails, the method returns false and the repository is
	/// never called.
	/// </summary>
	public async Task<bool> ExecuteAddCommand(Workflow entry, CancellationToken cancellationToken = default)
	{
		// Update cache
		if (!await TryUpdateCache(_cacheServiceFactory.CreateHashService(), WorkflowConverter.ConvertToCache(entry), cancellationToken))
		{
			Log.Error("Failed to add workflow in cache for key: {CacheKey}", "Workflow-" + entry.Id);
			return false;
		}

		var added = false;
		try
		{
			added = await _workflowRepository.Add(entry, cancellationToken);
			return added;
		}
		finally
		{
			// The finally block runs on both a false result and an exception from Add. It uses
			// CancellationToken.None so that a cancelled caller still gets the entry written above
			// removed.
			if (!added)
			{
				await InvalidateEntry(entry.Id, CancellationToken.None);
			}
		}
	}

	public async Task<bool> ExecuteDeleteCommand(string id, CancellationToken cancellationToken = default)
	{
		// Remove current data from cache
		_cacheServiceFactory.CreateHashService();
		// A failed removal is logged and the delete goes ahead anyway.
		if (!await InvalidateEntry(id, cancellationToken))
		{
			Log.Information("Could not invalidate cache workflow entry");
		}

		return await _workflowRepository.Delete(id, cancellationToken);
	}

	public async Task<bool> ExecuteUpdateCommand(string id, Expression<Func<SetPropertyCalls<Workflow>, SetPropertyCalls<Workflow>>> updateDefinition, CancellationToken cancellationToken = default)
	{
		// Remove current data from cache
		_cacheServiceFactory.CreateHashService();
		// As in delete, a failed removal is only logged and the update still runs.
		if (!await InvalidateEntry(id, cancellationToken))
		{
			Log.Information("Could not invalidate cache workflow entry");
		}

		return await _workflowRepository.Update(id, updateDefinition, cancellationToken);
	}

	public async Task<bool> InvalidateEntry(string id, CancellationToken cancellationToken)
	{
		var cacheHashService = _cacheServiceFactory.CreateHashService();
		// Unlike the snapshot provider, no read happens first. The result is whatever
		// RemoveCacheItem reports, and a false result is logged as an error.
		if (!await cacheHashService.RemoveCacheItem("Workflow-" + id, cancellationToken))
		{
			Log.Error("Failed to remove workflow in cache for key: {CacheKey}", "Workflow-" + id);
			return false;
		}

		return true;
	}

	public async Task<WorkflowCacheDto?> GetById(string id, CancellationToken cancellationToken)
	{
		var cacheHashService = _cacheServiceFactory.CreateHashService();
		var cachedValue = await cacheHashService.Get<WorkflowCacheDto>("Workflow-" + id, cancellationToken);
		if (cachedValue != null)
		{
			return cachedValue;
		}

		var workflowDbResponse = await _workflowRepository.GetById(id, cancellationToken);
		// A missing row yields null and nothing is cached.
		var cachedDto = workflowDbResponse != null ? WorkflowConverter.ConvertToCache(workflowDbResponse) : null;
		if (cachedDto != null)
		{
			// A failed cache write is logged inside TryUpdateCache and does not stop the loaded
			// value from being returned.
			await TryUpdateCache(cacheHashService, cachedDto, cancellationToken);
		}

		return cachedDto;
	}

	private static async Task<bool> TryUpdateCache(ICacheHashService cacheHashService, WorkflowCacheDto workflow, CancellationToken cancellationToken)
	{
		try
		{
			// Workflow entries use absolute expiration, whereas snapshot entries slide over one
			// hour.
			await cacheHashService.Set("Workflow-" + workflow.Id, workflow, new CacheOptions { ExpirationType = ExpirationType.Absolute }, cancellationToken);
			return true;
		}
		catch (Exception ex)
		{
			Log.Error(ex, "Error updating cache for key: {CacheKey}", "Workflow-" + workflow.Id);
			return false;
		}
	}
}

/// <summary>
/// Cache form of a Workflow built by WorkflowConverter.ConvertToCache and stored under
/// "Workflow-{id}". Remediations starts as an empty list when it is not given.
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for DTOs")]
internal class WorkflowCacheDto
{
	public required string Id { get; init; }

	public required string Name { get; init; }

	public required WorkflowType Type { get; init; }

	public required ScanProcessFlowDto ScanProcessFlow { get; set; }

	public ICollection<RemediationDto> Remediations { get; init; } = new List<RemediationDto>();

	public ICollection<string>? Rules { get; init; }

	public WorkflowSupportedTechnologiesDto WorkflowSupportedTechnologies { get; set; }

	public string? UserAgent { get; init; }

	public string? ScanPoolId { get; init; }

	public string? FailOverScanPoolId { get; init; }

	public DateTime? LastUpdated { get; init; }

	public string? TenantId { get; init; }

	public required FiltersDto Filters { get; init; }

	public FileDefinitionDto? FileDefinition { get; init; }

	public bool IsIdentityScanningEnabled { get; set; }

	public int? ScanIntervalDays { get; set; }
}
