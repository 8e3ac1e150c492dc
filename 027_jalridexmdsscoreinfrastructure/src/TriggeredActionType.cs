namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Kind of triggered action; only reverting encryption exists.
/// </summary>
public enum TriggeredActionType
{
    RevertEncryption,
}
