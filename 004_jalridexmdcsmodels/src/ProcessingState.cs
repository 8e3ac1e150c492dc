namespace jalridex.mdcs.models;

/// <summary>
/// States of a processing job: in progress, failed, canceled or available.
/// </summary>
public enum ProcessingState
{
    InProgress,
    Failed,
    Canceled,
    Available
}
