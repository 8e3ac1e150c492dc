using System.Runtime.Serialization;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;

/// <summary>
///     HTML boundary type to serialize/deserialize the storage for azure files
/// </summary>
[DataContract]
public sealed class AzureFilesStorageDto : StorageDto
{
    #region Auto properties

    /// <summary>
    ///     Name of the Azure storage account
    /// </summary>
    [DataMember]
    public string AccountName
    {
        get; set;
    } = null!;

    /// <summary>
    ///     File share name of the Azure storage account
    /// </summary>
    [DataMember]
    public string ShareName
    {
        get; set;
    } = null!;

    /// <summary>
    ///     Folder location within the file share
    /// </summary>
    [DataMember]
    public string FolderLocation
    {
        get; set;
    } = null!;

    #endregion

    public AzureFilesStorageDto()
    {
    }

    internal AzureFilesStorageDto(Storage storage, CorePoolDto corePoolDto) : base(storage, corePoolDto)
    {
        // The casts throw InvalidCastException unless the credentials and source are the Azure
        // Files types.
        AccountName = ((AzureFilesCredentials)storage.StorageCredentials).AccountName;
        ShareName = ((AzureFilesCredentials)storage.StorageCredentials).ShareName;
        FolderLocation = ((AzureFilesSource)storage.Source).FolderLocation;
    }
}
