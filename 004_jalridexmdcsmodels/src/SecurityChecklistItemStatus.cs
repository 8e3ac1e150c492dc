namespace jalridex.mdcs.models;

/// <summary>
/// NotSet is 0, the value before any check runs.
/// </summary>
public enum SecurityChecklistItemStatus
{
    NotSet,
    Passed,
    Failed
}
