using jalridex.mdcs.azureblob;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using Newtonsoft.Json;

namespace jalridex.mdss.remediations.azureblob.service
{
    /// <summary>
    /// An Azure Blob storage as the central service sends it: the storage record, whose Source holds the container as
    /// JSON; the storage account and its app's credentials come from the storage's account.
    /// </summary>
    internal sealed class AzureBlobStorageMessage : StorageMessage
    {
        public AzureBlobStorageMessage(string name, string id, string clientId, StorageTypeMessage storageType)
            : base(name, id, clientId, storageType)
        {
        }

        [JsonIgnore]
        public AzureBlobSourceMessage AzureBlobSource =>
            (string.IsNullOrWhiteSpace(Source) ? null : JsonParser<AzureBlobSourceMessage>.Deserialize(Source)) ?? new AzureBlobSourceMessage();

        [JsonIgnore]
        public AzureBlobCredentialsMessage AzureBlobCredentials { get; private set; }

        public AzureBlobStorageMessage WithAccount(AccountMessage account)
        {
            if (account?.Credentials != null)
            {
                AzureBlobCredentials = JsonParser<AzureBlobCredentialsMessage>.Deserialize(account.Credentials);
            }

            return this;
        }

        /// <summary>
        /// The storage as any event carries it (a plain storage message, e.g. a triggered action's) with the account's credentials.
        /// </summary>
        public static AzureBlobStorageMessage From(StorageMessage storage, AccountMessage account) =>
            (storage as AzureBlobStorageMessage ?? new AzureBlobStorageMessage(storage.Name, storage.Id, storage.ClientId, storage.StorageType)
                { Source = storage.Source, AccountId = storage.AccountId }).WithAccount(account);

        /// <summary>
        /// The blob name of an object path: discovery gives paths as "{container}/{blob name}"; a path without the container
        /// (another storage's, e.g. a move's source) is a blob name as it stands.
        /// </summary>
        public string BlobName(string path)
        {
            var prefix = AzureBlobSource.Container + "/";
            path = path.TrimStart('/');
            return path.StartsWith(prefix, StringComparison.Ordinal) ? path[prefix.Length..] : path;
        }

        /// <summary>
        /// The object path of a blob, as discovery gives it.
        /// </summary>
        public string ObjectPath(string blobName) => $"{AzureBlobSource.Container}/{blobName}";
    }

    internal sealed class AzureBlobObjectUploadInformation(AzureBlobStorageMessage storage, AccountMessage account, Stream uploadStream, string blobName)
        : ObjectUploadInformation(storage, account, uploadStream)
    {
        public AzureBlobStorageMessage AzureBlobStorage { get; } = storage;
        public string BlobName { get; } = blobName;
    }

    internal sealed class EventBusService(IEventBusFactory eventBusFactory)
        : RemediationsSdkEventBusService(eventBusFactory, ProtocolType.AzureBlobSdk, "stop_azureblob_remediations")
    {
        internal const string RabbitAzureBlobRemediationsPrefetchCount = "RABBITMQ_AZUREBLOB_REMEDIATIONS_PREFETCH_COUNT";
    }
}
