/*
 * Azure Blob source of a legacy storage, naming only the container.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.import.data;

[DataContract]
public sealed class AzureBlobSourceLegacy214 : StorageSourceLegacy214
{
    [DataMember]
    public string Container { get; set; }
}
