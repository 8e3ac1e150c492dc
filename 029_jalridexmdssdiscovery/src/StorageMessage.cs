/*
 * Storage description with an optional name and type. The type pairs a protocol with an integer
 * vendor code.
 */
namespace jalridex.mdss.discovery;

/// <summary>
/// Class containing all storage information
/// </summary>
[Serializable]
public class StorageMessage
{
    public StorageMessage() { }

    public StorageMessage(string? name, StorageTypeMessage? storageType)
    {
        Name = name;
        StorageType = storageType;
    }

    public string? Name { get; set; }
    public StorageTypeMessage? StorageType { get; set; }
}

[Serializable]
public sealed class StorageTypeMessage(StorageProtocolType protocolType, int vendorType)
{
    public StorageProtocolType ProtocolType { get; set; } = protocolType;
    public int VendorType { get; set; } = vendorType;

    /// <summary>
    /// Newtonsoft builds the type through this one-argument constructor. VendorType starts at 0 and
    /// is then set from the payload when present.
    /// </summary>
    [Newtonsoft.Json.JsonConstructor]
    public StorageTypeMessage(StorageProtocolType protocolType) : this(protocolType, 0) { }
}
