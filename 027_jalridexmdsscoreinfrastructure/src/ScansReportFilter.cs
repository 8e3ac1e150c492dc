namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Contains the definition of a scans report
/// </summary>
public sealed class ScansReportFilter
{
	/// <summary>
	/// Initializes a new instance of the <see cref="ScansReportFilter"/> class.
	/// </summary>
	public ScansReportFilter(
		string? storageId,
		string? name,
		IEnumerable<ScanTypeFilter> scanTypesFilter,
		IEnumerable<ScanStateFilter> scanStatesFilter,
		RealTimeHandlingType? realTimeHandlingType,
		ScanDateFilter? scanStartFilter,
		ScanDateFilter? scanFinishFilter,
		CustomScanSortDto customSortOrder,
		int? startIndex,
		int? count,
		string? workflowId,
		IEnumerable<string>? storageIds = null)
	{
		// The type and state filter sequences are stored as passed, without being copied or
		// checked for null.
		FilterDefinition = new ScansReportFilterDefinition()
		{
			StorageId = storageId,
			Name = name,
			TypesFilter = scanTypesFilter,
			StatesFilter = scanStatesFilter,
			RealTimeHandlingType = realTimeHandlingType,
			ScanStartFilter = scanStartFilter,
			ScanFinishFilter = scanFinishFilter,
			WorkflowId = workflowId,
			StorageIds = storageIds
		};
		// A null sort order is replaced with start time descending.
		SortDefinition = new ScansReportSortDefinition(customSortOrder);
		// A null start index becomes 0 and a null count becomes int.MaxValue, which in effect
		// means all scans.
		Pagination = new ScansReportPagination(startIndex, count);
	}

	/// <summary>
	/// Gets the filter definition of the report.
	/// </summary>
	public ScansReportFilterDefinition FilterDefinition { get; }

	/// <summary>
	/// Gets the sort definition of the report.
	/// </summary>
	public ScansReportSortDefinition SortDefinition { get; }

	/// <summary>
	/// Gets the pagination of the report.
	/// </summary>
	public ScansReportPagination Pagination { get; }

	/// <summary>
	/// Determines if the report should be paginated
	/// </summary>
	public bool IsReportPaginated()
	{
		// A count of 0 or less reports the query as not paginated. An omitted count, which becomes
		// int.MaxValue, still counts as paginated.
		return Pagination.Count > 0;
	}
}

/// <summary>
/// Contains the definition of the scan filters related to a map report
/// </summary>
public sealed class ScansReportFilterDefinition
{
	/// <summary>
	/// The type of scan to look for
	/// </summary>
	public IEnumerable<ScanTypeFilter> TypesFilter { get; init; } = [];

	/// <summary>
	/// The state of the scans to look for
	/// </summary>
	public IEnumerable<ScanStateFilter> StatesFilter { get; init; } = [];

	/// <summary>
	/// The ID that is associated with a storage instance. Scans which belong to that instance are looked for
	/// </summary>
	public string? StorageId { get; init; }

	/// <summary>
	/// The file name to look for
	/// </summary>
	public string? Name { get; init; }

	/// <summary>
	/// The real-time handling to look for. Used only for scans with type <see cref="ScanType.Realtime"/>
	/// </summary>
	public RealTimeHandlingType? RealTimeHandlingType { get; init; }

	/// <summary>
	/// The ScanStart date range to look for
	/// </summary>
	public ScanDateFilter? ScanStartFilter { get; init; }

	/// <summary>
	/// The ScanFinish date range to look for
	/// </summary>
	public ScanDateFilter? ScanFinishFilter { get; init; }

	/// <summary>
	/// The Workflow ID that is associated with a workflow instance. Scans which belong to that instance are looked for
	/// </summary>
	public string? WorkflowId { get; init; }

	/// <summary>
	/// The Storage IDs that are associated with storage instances.
	/// Scans which belong to one of the instances in this instance are looked for
	/// </summary>
	public IEnumerable<string>? StorageIds { get; init; }
}

/// <summary>
/// Contains the definition of the scan sorting related to a map report
/// </summary>
public sealed class ScansReportSortDefinition
{
	/// <summary>
	/// Initializes a new instance of the <see cref="ScansReportSortDefinition"/> class.
	/// </summary>
	public ScansReportSortDefinition(CustomScanSortDto customSortOrder)
	{
		// The default used when no custom order is supplied is newest scans first, by start time.
		CustomSortOrder = customSortOrder ?? new CustomScanSortDto(
			[ScanSortOptionDto.StartTime],
			[SortingOrderDto.Descending]);
	}

	/// <summary>
	/// the order to use when comparing scans as a part of a map report
	/// </summary>
	public CustomScanSortDto CustomSortOrder { get; }
}

/// <summary>
/// Contains the pagination information regarding a map report
/// </summary>
public sealed class ScansReportPagination
{
	/// <summary>
	/// Initializes a new instance of the <see cref="ScansReportPagination"/> class.
	/// </summary>
	public ScansReportPagination(int? startIndex, int? count)
	{
		// Neither value is range-checked, so negative numbers pass through unchanged.
		StartIndex = startIndex ?? 0;
		Count = count ?? int.MaxValue;
	}

	/// <summary>
	/// The index of the first scan to consider
	/// </summary>
	public int StartIndex { get; }

	/// <summary>
	/// The number of scans to consider
	/// </summary>
	public int Count { get; }
}
