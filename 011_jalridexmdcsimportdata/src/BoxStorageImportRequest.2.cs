/*
 * Init-only, sealed record carrying the Box storage type, credentials and source for an import
 * request.
 */
namespace jalridex.mdcs.import.data ;

using Newtonsoft.Json;
using jalridex.mdcs.common;
using System.Runtime.Serialization;
using jalridex.mdcs.models;

[DataContract]
public sealed record BoxStorageImportRequest : StorageImportRequest
{
    [DataMember]
    public BoxStorageType BoxStorageType { get; init; }

    [DataMember]
    public BoxCredentials BoxCredentials { get; init; }

    [DataMember]
    public BoxSource BoxSource { get; init; }
}
