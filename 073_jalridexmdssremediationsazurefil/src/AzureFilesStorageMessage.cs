using jalridex.mdcs.common;
using jalridex.mdss.azurefiles;
using jalridex.mdss.eventbus.common;
using Newtonsoft.Json;

namespace jalridex.mdss.remediations.azurefiles.service
{
    /// <summary>
    /// An Azure Files storage as the central service sends it: the storage record, whose Source holds the share and
    /// folder as JSON; the account name and key come from the storage's account. Object paths run from the share root.
    /// </summary>
    internal sealed class AzureFilesStorageMessage : StorageMessage
    {
        public AzureFilesStorageMessage(string name, string id, string clientId, StorageTypeMessage storageType)
            : base(name, id, clientId, storageType)
        {
        }

        [JsonIgnore]
        public AzureFilesSourceMessage AzureFilesSource =>
            (string.IsNullOrWhiteSpace(Source) ? null : JsonParser<AzureFilesSourceMessage>.Deserialize(Source)) ?? new AzureFilesSourceMessage();

        [JsonIgnore]
        public AzureFilesCredentialsMessage AzureFilesCredentials { get; private set; }

        /// <summary>
        /// Takes the account's credentials; the share is always the one named in the storage's source.
        /// </summary>
        public AzureFilesStorageMessage WithAccount(AccountMessage account)
        {
            if (account?.Credentials != null)
            {
                AzureFilesCredentials = JsonParser<AzureFilesCredentialsMessage>.Deserialize(account.Credentials) ?? throw new FailedToCreateMessagesException();
                AzureFilesCredentials.ShareName = AzureFilesSource.ShareName;
            }

            return this;
        }

        /// <summary>
        /// The storage as any event carries it (a plain storage message, e.g. a triggered action's) with the account's key.
        /// </summary>
        public static AzureFilesStorageMessage From(StorageMessage storage, AccountMessage account) =>
            (storage as AzureFilesStorageMessage ?? new AzureFilesStorageMessage(storage.Name, storage.Id, storage.ClientId, storage.StorageType)
                { Source = storage.Source, AccountId = storage.AccountId }).WithAccount(account);

        /// <summary>
        /// The path in the share of a location inside the storage's folder.
        /// </summary>
        public string FilePath(string location) => PathHelper.PrefixPath(AzureFilesSource.FolderLocation?.Trim('/') ?? string.Empty, location.TrimStart('/'), '/');
    }

    internal sealed class AzureFilesObjectUploadInformation(AzureFilesStorageMessage storage, AccountMessage account, Stream uploadStream, string filePath)
        : ObjectUploadInformation(storage, account, uploadStream)
    {
        public AzureFilesStorageMessage AzureFilesStorage { get; } = storage;
        public string FilePath { get; } = filePath;
    }

    internal sealed class EventBusService(IEventBusFactory eventBusFactory)
        : RemediationsSdkEventBusService(eventBusFactory, ProtocolType.AzureFilesSdk, "stop_azurefiles_remediations")
    {
        internal const string RabbitAzureFilesRemediationsPrefetchCount = "RABBITMQ_AZUREFILES_REMEDIATIONS_PREFETCH_COUNT";
    }
}
