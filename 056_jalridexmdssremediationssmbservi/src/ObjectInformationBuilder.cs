using System.Text.Json;
using jalridex.mdcs.common;

namespace jalridex.mdss.remediations.smb.service;

/// <summary>
/// SMB objects are downloaded through the gRPC downloader (share and logon travel with the request);
/// uploads go to a path on the destination share.
/// </summary>
internal sealed class ObjectInformationBuilder : IObjectInformationBuilder
{
    public Task<DownloadObjectInformation> CreateSdkDownloadObjectInformation(string objectPath, StorageMessage storageMessage, AccountMessage accountMessage, CancellationToken cancellationToken = default)
    {
        var smbStorage = SmbStorageMessage.From(storageMessage, accountMessage);
        return Task.FromResult<DownloadObjectInformation>(new GrpcDownloadObjectInformation(objectPath,
            JsonParser<SmbCredentialsMessage>.Serialize(smbStorage.SmbCredentials), JsonParser<SmbSourceMessage>.Serialize(smbStorage.SmbSource))
        {
            DownloadObjectConfiguration = JsonSerializer.SerializeToElement(new { Protocol = (int)ProtocolType.Smb })
        });
    }

    /// <summary>
    /// The upload location is placed under the folder the destination's share path names.
    /// </summary>
    public ObjectUploadInformation CreateUploadObjectInformation(StorageMessage destinationStorageMessage, AccountMessage accountMessage, Stream uploadStream, string uploadLocation)
    {
        var storage = SmbStorageMessage.From(destinationStorageMessage, accountMessage);
        return new SmbObjectUploadInformation(storage, accountMessage, uploadStream, storage.ToSharePath(uploadLocation));
    }
}

internal sealed class SmbObjectUploadInformation(SmbStorageMessage storage, AccountMessage account, Stream uploadStream, string path)
    : ObjectUploadInformation(storage, account, uploadStream)
{
    public SmbStorageMessage SmbStorage { get; } = storage;
    public string Path { get; } = path;
}
