using jalridex.mdcs.common;
using jalridex.mdss.alibaba;
using jalridex.mdss.eventbus.common;
using Newtonsoft.Json;

namespace jalridex.mdss.remediations.alibabacloud.service
{
    /// <summary>
    /// An Alibaba Cloud OSS storage as the central service sends it: the storage record, whose Source holds the bucket
    /// and folder as JSON; the access keys come from the storage's account.
    /// </summary>
    internal sealed class AlibabaCloudStorageMessage : StorageMessage
    {
        public AlibabaCloudStorageMessage(string name, string id, string clientId, StorageTypeMessage storageType)
            : base(name, id, clientId, storageType)
        {
        }

        public string Source { get; set; }

        [JsonIgnore]
        public AlibabaCloudSourceMessage AlibabaCloudSource =>
            (string.IsNullOrWhiteSpace(Source) ? null : JsonParser<AlibabaCloudSourceMessage>.Deserialize(Source)) ?? new AlibabaCloudSourceMessage();

        [JsonIgnore]
        public AlibabaCloudCredentialsMessage AlibabaCloudCredentials { get; private set; }

        [JsonIgnore]
        public AccountMessage Account { get; private set; }

        public AlibabaCloudStorageMessage WithAccount(AccountMessage account)
        {
            if (account?.Credentials != null)
            {
                Account = account;
                AlibabaCloudCredentials = JsonParser<AlibabaCloudCredentialsMessage>.Deserialize(account.Credentials);
            }

            return this;
        }

        /// <summary>
        /// The storage as any event carries it (a plain storage message, e.g. a triggered action's) with the account's keys.
        /// </summary>
        public static AlibabaCloudStorageMessage From(StorageMessage storage, AccountMessage account) =>
            (storage as AlibabaCloudStorageMessage ?? new AlibabaCloudStorageMessage(storage.Name, storage.Id, storage.ClientId, storage.StorageType)
                { Source = storage.Source, AccountId = storage.AccountId }).WithAccount(account);

        /// <summary>
        /// The object key of a path inside the storage's folder.
        /// </summary>
        public string ObjectKey(string path) => PathHelper.PrefixPath(AlibabaCloudSource.FolderLocation?.Trim('/') ?? string.Empty, path.TrimStart('/'), '/');
    }

    internal sealed class AlibabaCloudObjectUploadInformation(AlibabaCloudStorageMessage storage, AccountMessage account, Stream uploadStream, string objectKey)
        : ObjectUploadInformation(storage, account, uploadStream)
    {
        public AlibabaCloudStorageMessage AlibabaCloudStorage { get; } = storage;
        public string ObjectKey { get; } = objectKey;
    }

    internal sealed class EventBusService(IEventBusFactory eventBusFactory)
        : RemediationsSdkEventBusService(eventBusFactory, ProtocolType.AlibabaCloudSdk, "stop_alibabacloud_remediations")
    {
        internal const string RabbitAlibabaCloudRemediationsPrefetchCount = "RABBITMQ_ALIBABACLOUD_REMEDIATIONS_PREFETCH_COUNT";
    }
}
