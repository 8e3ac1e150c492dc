namespace jalridex.mdcs.models;

/// <summary>
/// Broad storage categories: local, cloud or object storage.
/// </summary>
public enum StorageCategoryType
{
    Local,
    Cloud,
    Object,
}
