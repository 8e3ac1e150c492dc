using jalridex.mdcs.common;
using jalridex.mdcs.microsoft;
using jalridex.mdss.eventbus.common;
using Newtonsoft.Json;

namespace jalridex.mdss.remediations.onedrive.service
{
    /// <summary>
    /// A OneDrive storage as the central service sends it: the storage record, whose Source holds the OneDrive
    /// source as JSON; the Graph credentials come from the storage's account.
    /// </summary>
    internal sealed class OneDriveStorageMessage : StorageMessage
    {
        public OneDriveStorageMessage(string name, string id, string clientId, StorageTypeMessage storageType)
            : base(name, id, clientId, storageType)
        {
        }

        public string Source { get; set; }

        [JsonIgnore]
        public OneDriveStorageSourceMessage OneDriveStorageSource =>
            (string.IsNullOrWhiteSpace(Source) ? null : JsonParser<OneDriveStorageSourceMessage>.Deserialize(Source)) ?? new OneDriveStorageSourceMessage();

        [JsonIgnore]
        public OneDriveStorageCredentialsMessage OneDriveStorageCredentials { get; private set; }

        [JsonIgnore]
        public AccountMessage Account { get; private set; }

        /// <summary>
        /// The user whose drive a new object goes to, when the action names one.
        /// </summary>
        [JsonIgnore]
        public string UserId { get; set; }

        /// <summary>
        /// The storage as any event carries it (a plain storage message, e.g. a triggered action's) with the account's credentials.
        /// </summary>
        public static OneDriveStorageMessage From(StorageMessage storage, AccountMessage account) =>
            (storage as OneDriveStorageMessage ?? new OneDriveStorageMessage(storage.Name, storage.Id, storage.ClientId, storage.StorageType)
                { Source = storage.Source, AccountId = storage.AccountId }).WithAccount(account);

        /// <summary>
        /// An object path as Graph gives it ("/drives/{drive id}/root:/Docs/a.txt") split into the drive and the path from its root;
        /// no drive for any other path.
        /// </summary>
        public static (string DriveId, string Path) DrivePath(string path)
        {
            const string drives = "/drives/", root = "/root:";
            var rootAt = path?.IndexOf(root, StringComparison.Ordinal) ?? -1;
            return path?.StartsWith(drives, StringComparison.Ordinal) == true && rootAt > drives.Length
                ? (path[drives.Length..rootAt], path[(rootAt + root.Length)..].TrimStart('/'))
                : (null, path);
        }

        public OneDriveStorageMessage WithAccount(AccountMessage account)
        {
            if (account?.Credentials != null)
            {
                Account = account;
                OneDriveStorageCredentials = JsonParser<OneDriveStorageCredentialsMessage>.Deserialize(account.Credentials);
            }

            return this;
        }
    }

    /// <summary>
    /// Where an object is uploaded: the owner (user, group or site) and, when known, its drive and folder.
    /// </summary>
    internal sealed class OneDriveUploadInfo(string ownerId, string oDataType, string driveId, string parentFolderId, string parentFolderPath = null)
    {
        public string ParentFolderPath { get; } = parentFolderPath;
        public string OwnerId { get; } = ownerId;
        public string ODataType { get; } = oDataType;
        public string DriveId { get; } = driveId;
        public string ParentFolderId { get; } = parentFolderId;
    }

    internal sealed class OneDriveObjectUploadInformation(OneDriveStorageMessage storage, AccountMessage account, Stream uploadStream,
        string objectName, OneDriveUploadInfo uploadInfo) : ObjectUploadInformation(storage, account, uploadStream)
    {
        public OneDriveStorageMessage OneDriveStorage { get; } = storage;
        public string ObjectName { get; } = objectName;
        public OneDriveUploadInfo UploadInfo { get; } = uploadInfo;
    }

    internal sealed class EventBusService(IEventBusFactory eventBusFactory)
        : RemediationsSdkEventBusService(eventBusFactory, ProtocolType.GraphSdk, "stop_onedrive_remediations")
    {
        internal const string RabbitOneDriveRemediationsPrefetchCount = "RABBITMQ_ONEDRIVE_REMEDIATIONS_PREFETCH_COUNT";
    }
}
