namespace jalridex.mdcs.models;

/// <summary>
/// Top-level category names, from processes to notifications, that group the application's areas.
/// </summary>
public enum CategoryType
{
    Processes,
    PostActions,
    StorageUnits,
    Authentication,
    Settings,
    Reports,
    Users,
    SecurityChecklist,
    Notifications,
}
