namespace jalridex.mdcs.models;

/// <summary>
/// NotSet is 0, the value before any check runs.
/// </summary>
public enum SecurityChecklistItemStatus
{
    NotSet,
    Passed,
    Failed,

    // Other names the security checklist service uses for the same three states.
    Unknown = NotSet, Untested = NotSet,
    Pass = Passed, Enabled = Passed,
    Fail = Failed, NotConfigured = Failed
}
