/*
 * Builds the information needed to download one SMB object without contacting storage. It
 * serializes the storage's gRPC credentials and source to JSON and wraps them with the object's
 * path and size, tagged with the SMB protocol number. Failures inside the build, including a
 * storage message that is not SMB, surface as DownloadInformationRetrieveException.
 */
using System.Text.Json;
using jalridex.mdcs.common;
using jalridex.mdss.grpc.client;

namespace jalridex.mdss.discovery.smb.service;

internal sealed class DownloadInformationRetriever : IDownloadInformationRetriever
{
    public Task<DownloadObjectInformation> Get(StorageMessage storageMessage, AccountMessage accountMessage, ObjectDownloadMetadata objectDownloadMetadata, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var objectMetadata = objectDownloadMetadata.ObjectPath;
        try
        {
            var smbStorageMessage = (SmbStorageMessage)storageMessage;
            var grpcCredentialsJson = JsonParser<GrpcCredentialsMessage>.Serialize(smbStorageMessage.GrpcCredentials!);
            var grpcSourceJson = JsonParser<GrpcSourceMessage>.Serialize(smbStorageMessage.GrpcSource!);
            if (grpcCredentialsJson == null || grpcSourceJson == null)
            {
                // This exception is caught just below and rewrapped, so callers see the generic
                // message with this one as the inner exception.
                throw new DownloadInformationRetrieveException("Could not serialize credentials or source message for " + objectMetadata);
            }
            return Task.FromResult((DownloadObjectInformation)new GrpcDownloadObjectInformation(objectMetadata, grpcCredentialsJson, grpcSourceJson, objectDownloadMetadata.ObjectSize)
            {
                DownloadObjectConfiguration = JsonSerializer.SerializeToElement(new { Protocol = (int)StorageProtocolType.Smb })
            });
        }
        catch (Exception e)
        {
            throw new DownloadInformationRetrieveException("Could not retrieve download information", e);
        }
    }
}
