using System.Runtime.Serialization;
using jalridex.mdcs.models;

namespace jalridex.mdcs.microsoft;

/// <summary>
/// App registration credentials as the storage messages carry them; the client secret is encrypted.
/// </summary>
[DataContract]
public class GraphStorageCredentialsMessage
{
    [DataMember] public string? TenantId { get; set; }
    [DataMember] public string? ClientId { get; set; }
    [DataMember] public string? ClientSecret { get; set; }

    public OneDriveCredentials ToOneDriveCredentials() => new() { TenantId = TenantId, ClientId = ClientId, ClientSecret = ClientSecret };
}

[DataContract]
public sealed class OneDriveStorageCredentialsMessage : GraphStorageCredentialsMessage
{
}

[DataContract]
public sealed class OneDriveStorageSourceMessage
{
    /// <summary>The group whose drives are scanned; all users, groups and sites when empty.</summary>
    [DataMember] public string? Group { get; set; }
}

/// <summary>
/// The owner of a discovered object: a user, group or site, told apart by its OData type.
/// </summary>
[DataContract]
public sealed class ObjectOwnerInformation
{
    public ObjectOwnerInformation(string id, string userPrincipalName, string displayName, string mail, string oDataType)
    {
        Id = id;
        UserPrincipalName = userPrincipalName;
        DisplayName = displayName;
        Mail = mail;
        ODataType = oDataType;
    }

    [DataMember] public string Id { get; set; }
    [DataMember] public string UserPrincipalName { get; set; }
    [DataMember] public string DisplayName { get; set; }
    [DataMember] public string Mail { get; set; }
    [DataMember] public string ODataType { get; set; }
}

/// <summary>
/// What is kept with a discovered OneDrive object to find it and its owner again.
/// </summary>
[DataContract]
public sealed class OneDriveObjectStorageMetadata
{
    /// <summary>StorageProtocolType.GraphSdk, so consumers can tell OneDrive metadata from other kinds.</summary>
    private const int OneDriveProtocolType = 1;

    public OneDriveObjectStorageMetadata()
    {
        StorageProtocolType = OneDriveProtocolType;
    }

    public OneDriveObjectStorageMetadata(ObjectOwnerInformation owner, string driveId, string driveItemId, string parentFolderId) : this()
    {
        UserId = owner.Id;
        ODataType = owner.ODataType;
        DriveId = driveId;
        DriveItemId = driveItemId;
        ParentFolderId = parentFolderId;
    }

    [DataMember] public string UserId { get; set; }
    [DataMember] public string ODataType { get; set; }
    [DataMember] public string DriveId { get; set; }
    [DataMember] public string DriveItemId { get; set; }
    [DataMember] public string ParentFolderId { get; set; }
    [DataMember] public int StorageProtocolType { get; set; }
}

public static class QuerySelections
{
    /// <summary>The user properties needed to tell licensed users (who have a OneDrive) from others.</summary>
    public const string SelectUserWithLicenseProperties = "id,assignedLicenses";
}
