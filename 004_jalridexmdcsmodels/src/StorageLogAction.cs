namespace jalridex.mdcs.models;

/// <summary>
/// Storage changes that get logged: add, update or delete.
/// </summary>
public enum StorageLogAction
{
    Add,
    Update,
    Delete
}
