/*
 * Abstract legacy storage record with an id, a name and a type, plus a provider-specific source
 * and credentials held through their abstract base types.
 */
using System.Runtime.Serialization;
using jalridex.mdcs.models;

namespace jalridex.mdcs.import.data;

[DataContract]
public abstract class StorageLegacy214
{
    /// <summary>
    /// Creates a default scan config, so ScanConfig is not null on a newly constructed storage.
    /// </summary>
    protected StorageLegacy214()
    {
        ScanConfig = new ScanConfigLegacy214();
    }

    [DataMember]
    public string Id { get; set; }

    [DataMember]
    public string Name { get; set; }

    [DataMember]
    public StorageType StorageType { get; set; }

    [DataMember]
    public StorageSourceLegacy214 Source { get; set; }

    [DataMember]
    public StorageCredentialsLegacy214 StorageCredentials { get; set; }

    [DataMember]
    public ScanConfigLegacy214 ScanConfig { get; set; }
}
