using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.googlecloud;
using Newtonsoft.Json;

namespace jalridex.mdss.remediations.googlecloud.service
{
    /// <summary>
    /// A Google Cloud Storage storage as the central service sends it: the storage record, whose Source holds the bucket
    /// and folder as JSON; the credentials ({Json, UseAdc}) come from the storage's account, as 035 reads them.
    /// </summary>
    internal sealed class GoogleCloudStorageMessage : StorageMessage
    {
        public GoogleCloudStorageMessage(string name, string id, string clientId, StorageTypeMessage storageType)
            : base(name, id, clientId, storageType)
        {
        }

        public string Source { get; set; }

        [JsonIgnore]
        public GoogleCloudSourceMessage GoogleCloudSource =>
            (string.IsNullOrWhiteSpace(Source) ? null : JsonParser<GoogleCloudSourceMessage>.Deserialize(Source)) ?? new GoogleCloudSourceMessage();

        [JsonIgnore]
        public GoogleCloudCredentialsMessage GoogleCloudCredentials { get; private set; } = new();

        [JsonIgnore]
        public AccountMessage Account { get; private set; }

        public GoogleCloudStorageMessage WithAccount(AccountMessage account)
        {
            if (account?.Credentials != null)
            {
                Account = account;
                GoogleCloudCredentials = JsonParser<GoogleCloudCredentialsMessage>.Deserialize(account.Credentials);
            }

            return this;
        }

        /// <summary>
        /// The storage as any event carries it (a plain storage message, e.g. a triggered action's) with the account's credentials.
        /// </summary>
        public static GoogleCloudStorageMessage From(StorageMessage storage, AccountMessage account) =>
            (storage as GoogleCloudStorageMessage ?? new GoogleCloudStorageMessage(storage.Name, storage.Id, storage.ClientId, storage.StorageType)
                { Source = storage.Source, AccountId = storage.AccountId }).WithAccount(account);

        /// <summary>
        /// The object name of a path inside the storage's folder.
        /// </summary>
        public string ObjectName(string path) => PathHelper.PrefixPath(GoogleCloudSource.FolderLocation?.Trim('/') ?? string.Empty, path.TrimStart('/'), '/');
    }

    internal sealed class GoogleCloudObjectUploadInformation(GoogleCloudStorageMessage storage, AccountMessage account, Stream uploadStream, string objectName)
        : ObjectUploadInformation(storage, account, uploadStream)
    {
        public GoogleCloudStorageMessage GoogleCloudStorage { get; } = storage;
        public string ObjectName { get; } = objectName;
    }

    internal sealed class EventBusService(IEventBusFactory eventBusFactory)
        : RemediationsSdkEventBusService(eventBusFactory, ProtocolType.GoogleCloudSdk, "stop_googlecloud_remediations")
    {
        internal const string RabbitGoogleCloudRemediationsPrefetchCount = "RABBITMQ_GOOGLECLOUD_REMEDIATIONS_PREFETCH_COUNT";
    }
}
