namespace jalridex.mdcs.models;

/// <summary>
/// Process events that get logged: started, completed, failed or cancelled.
/// </summary>
public enum ProcessActionType
{
    Started,
    Completed,
    Failed,
    Cancelled
}
