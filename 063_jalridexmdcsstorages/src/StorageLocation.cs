/*
 * A plain settable record holding a storage location's id, name and availability.
 */
namespace jalridex.mdcs.storages;

public sealed class StorageLocation
{
    public string Id { get; set; }
    public string Name { get; set; }
    public bool IsAvailable { get; set; }
}
