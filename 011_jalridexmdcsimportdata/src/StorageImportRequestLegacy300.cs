/*
 * Fields shared by legacy 300 storage requests; ScanConfig starts as a new instance when JSON
 * omits it.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.import.data;

[DataContract]
public class StorageImportRequestLegacy300
{
    [DataMember]
    public string Id { get; init; }

    [DataMember]
    public string Name { get; init; }

    [DataMember]
    public ScanConfigLegacy300 ScanConfig { get; init; } = new();
}
