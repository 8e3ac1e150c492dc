/*
 * Serializable description of a OneDrive directory to discover: the drive, its owner with the
 * owner's OData type, and a folder id. Both constructors reject null for every argument they take.
 * The three-argument form sets FolderId to an empty string.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace jalridex.mdss.discovery.onedrive.service;

[DataContract]
internal sealed class OneDriveDirectoryDetails
{
    public OneDriveDirectoryDetails(string driveId, string ownerId, string oDataType)
    {
        DriveId = driveId ?? throw new ArgumentNullException(nameof(driveId));
        OwnerId = ownerId ?? throw new ArgumentNullException(nameof(ownerId));
        ODataType = oDataType ?? throw new ArgumentNullException(nameof(oDataType));
        FolderId = string.Empty;
    }

    /// <summary>
    /// Newtonsoft.Json builds instances through this overload, so FolderId from the JSON is kept.
    /// If the JSON lacks any of the four values, null reaches the constructor and it throws
    /// ArgumentNullException.
    /// </summary>
    [JsonConstructor]
    public OneDriveDirectoryDetails(string driveId, string ownerId, string folderId, string oDataType)
    {
        DriveId = driveId ?? throw new ArgumentNullException(nameof(driveId));
        OwnerId = ownerId ?? throw new ArgumentNullException(nameof(ownerId));
        FolderId = folderId ?? throw new ArgumentNullException(nameof(folderId));
        ODataType = oDataType ?? throw new ArgumentNullException(nameof(oDataType));
    }

    [DataMember]
    public string DriveId { get; set; }

    [DataMember]
    public string OwnerId { get; set; }

    [DataMember]
    public string FolderId { get; set; }

    [DataMember]
    public string ODataType { get; set; }
}
