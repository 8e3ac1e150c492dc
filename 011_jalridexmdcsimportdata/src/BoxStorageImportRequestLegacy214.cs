/*
 * Import request for a Box storage, adding typed Box credentials, source and storage type to the
 * shared request base.
 */
using System.Runtime.Serialization;
using jalridex.mdcs.models;

namespace jalridex.mdcs.import.data;

[DataContract]
public sealed class BoxStorageImportRequestLegacy214 : StorageImportRequestLegacy214
{
    [DataMember]
    public BoxCredentialsLegacy214 BoxCredentials { get; set; }

    [DataMember]
    public BoxSourceLegacy214 BoxSource { get; set; }

    /// <summary>
    /// Starts as a new default instance rather than null.
    /// </summary>
    [DataMember]
    public BoxStorageType BoxStorageType { get; set; } = new();
}
