/*
 * Three enumerations list scan states, scan types and sort directions as filter choices.
 */
namespace jalridex.mdcs.data.layer;

public enum ScanStateFilter {
    /// <summary>
    /// Being first, NotStarted is the default for an unset ScanStateFilter.
    /// </summary>
    NotStarted,
    Running,
    Cancelled,
    Failed,
    Completed
}

public enum ScanTypeFilter {
    Instant,
    Scheduled,
    NewFiles,
    ProcessFile
}

public enum SortDirectionFilter {
    Ascending,
    Descending
}
