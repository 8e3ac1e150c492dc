namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Filters a list of log messages.
/// </summary>
[Serializable]
public sealed class AuditLogFilter
{
	/// <summary>
	/// An enumeration that defines the audit log filter type.
	/// </summary>
	[Serializable]
	public enum AuditLogFilterType
	{
		/// <summary>
		/// These members are dictionary keys, so each filter type can hold one value at most.
		/// </summary>
		LogLevelFilter,
		CategoryTypeFilter,
		LogTypeFilter,
		SearchTextFilter
	}

	/// <summary>
	/// Gets or sets the filter dictionary where <see cref="AuditLogFilterType"/> is the key and string is the value.
	/// </summary>
	public Dictionary<AuditLogFilterType, string> FilterValues {  get; set; } = new Dictionary<AuditLogFilterType, string>();

	/// <summary>
	/// Adds a log level filter.
	/// </summary>
	/// <param name="logAuditLogLevel"></param>
	public void AddLogLevelFilter(string logAuditLogLevel)
	{
		// Dictionary.Add throws ArgumentException if a log level filter was already added.
		FilterValues.Add(AuditLogFilterType.LogLevelFilter, logAuditLogLevel);
	}

	/// <summary>
	/// Adds a category type filter.
	/// </summary>
	/// <param name="categoryType"></param>
	public void AddCategoryTypeFilter(string categoryType)
	{
		// Adding a second category filter throws.
		FilterValues.Add(AuditLogFilterType.CategoryTypeFilter, categoryType);
	}

	/// <summary>
	/// Adds a log type filter.
	/// </summary>
	/// <param name="logType"></param>
	public void AddLogTypeFilter(string logType)
	{
		// Adding a second log type filter throws.
		FilterValues.Add(AuditLogFilterType.LogTypeFilter, logType);
	}

	/// <summary>
	/// Adds a search text filter.
	/// </summary>
	/// <param name="searchText"></param>
	public void AddSearchTextFilter(string searchText)
	{
		// Adding a second search text filter throws.
		FilterValues.Add(AuditLogFilterType.SearchTextFilter, searchText);
	}
}
