/*
 * Data contracts for a Box storage import. The request carries optional credentials, an optional
 * source location and a storage-type value, and builds on the shared request, credential and
 * source base types.
 */
using System.Runtime.Serialization;
using jalridex.mdcs.models;

namespace jalridex.mdcs.import.data;

[DataContract]
public sealed class BoxStorageImportRequestLegacy217 : StorageImportRequestLegacy217
{
    [DataMember] public BoxCredentialsLegacy217? BoxCredentials { get; set; }
    [DataMember] public BoxSourceLegacy217? BoxSource { get; set; }
    /// <summary>
    /// Initialized with a new instance, so a request built with new never holds null here. A
    /// deserializer that skips constructors and initializers can still leave it unset.
    /// </summary>
    [DataMember] public BoxStorageType BoxStorageType { get; set; } = new();
}

[DataContract]
public sealed class BoxCredentialsLegacy217 : StorageCredentialsLegacy217
{
    [DataMember] public string? ClientId { get; set; }
    [DataMember] public string? ClientSecret { get; set; }
    [DataMember] public string? EnterpriseId { get; set; }
    [DataMember] public string? PrivateKey { get; set; }
    [DataMember] public string? JwtPrivateKeyPassword { get; set; }
    [DataMember] public string? JwtPublicKeyId { get; set; }
}

[DataContract]
public sealed class BoxSourceLegacy217 : StorageSourceLegacy217
{
    [DataMember] public string? UserName { get; set; }
    [DataMember] public string? UserId { get; set; }
    [DataMember] public string? FolderPath { get; set; }
}
