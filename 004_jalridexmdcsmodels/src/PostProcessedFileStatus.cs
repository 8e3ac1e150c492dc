namespace jalridex.mdcs.models;

/// <summary>
/// Final status of a file after post-processing: allowed or blocked.
/// </summary>
public enum PostProcessedFileStatus
{
    Allowed,
    Blocked
}
