/*
 * OneDrive import request holding storage type, credentials and source as init-only data members
 * on the shared request.
 */
namespace jalridex.mdcs.import.data ;

using Newtonsoft.Json;
using jalridex.mdcs.common;
using System.Runtime.Serialization;
using jalridex.mdcs.models;

[DataContract]
public sealed record OneDriveStorageImportRequest : StorageImportRequest
{
    [DataMember]
    public OneDriveStorageType OneDriveStorageType { get; init; }

    [DataMember]
    public OneDriveCredentials OneDriveCredentials { get; init; }

    [DataMember]
    public OneDriveSource OneDriveSource { get; init; }
}
