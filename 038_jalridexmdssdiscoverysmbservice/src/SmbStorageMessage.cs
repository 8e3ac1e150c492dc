/*
 * The SMB form of StorageMessage, carrying the gRPC source and credentials used to open a
 * discovery client. In JSON these appear as Source and StorageCredentials.
 */
using jalridex.mdcs.common;
using jalridex.mdss.grpc.client;
using Newtonsoft.Json;

namespace jalridex.mdss.discovery.smb.service;

internal sealed class SmbStorageMessage : StorageMessage
{
    public SmbStorageMessage(string name,
        GrpcSourceMessage grpcSource,
        GrpcCredentialsMessage grpcCredentials)
        : base(name, new StorageTypeMessage(StorageProtocolType.Smb))
    {
        GrpcSource = grpcSource;
        GrpcCredentials = grpcCredentials;
    }

    [JsonProperty("Source")]
    [JsonConverter(typeof(JsonTextConverter<GrpcSourceMessage>))]
    public GrpcSourceMessage GrpcSource { get; set; }

    [JsonProperty("StorageCredentials")]
    public GrpcCredentialsMessage GrpcCredentials { get; set; }

    /// <summary>
    /// The storage as the central discovery sends it, with the credentials of its account.
    /// </summary>
    public static SmbStorageMessage? Read(string storageMetadata, string? accountMetadata)
    {
        var storageMessage = DeserializerDataHelper.DeserializeMessage<SmbStorageMessage>(storageMetadata);
        var accountMessage = string.IsNullOrWhiteSpace(accountMetadata) ? null : JsonParser<AccountMessage>.Deserialize(accountMetadata);
        // Non-blank account credentials replace the credentials read from the storage JSON, and
        // otherwise those stay as read. A null storage result is returned as null without using
        // the account.
        if (storageMessage is not null && !string.IsNullOrWhiteSpace(accountMessage?.Credentials))
        {
            storageMessage.GrpcCredentials = JsonParser<GrpcCredentialsMessage>.Deserialize(accountMessage.Credentials);
        }

        return storageMessage;
    }
}
