namespace jalridex.mdcs.models;

/// <summary>
/// External logger changes that get logged, with status updates kept separate from other updates.
/// </summary>
public enum ExternalLoggerLogAction
{
    Add,
    Update,
    Delete,
    UpdateStatus
}
