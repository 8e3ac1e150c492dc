using jalridex.mdcs.box;
using jalridex.mdcs.common;
using Newtonsoft.Json;

namespace jalridex.mdss.remediations.box.service
{
    /// <summary>
    /// A Box storage as the central service sends it: the storage record, whose Source holds the Box
    /// source as JSON; the credentials come from the storage's account.
    /// </summary>
    internal sealed class BoxStorageMessage : StorageMessage
    {
        public BoxStorageMessage(string name, string id, string clientId, StorageTypeMessage storageType)
            : base(name, id, clientId, storageType)
        {
        }

        public string Source { get; set; }

        [JsonIgnore]
        public BoxSourceMessage BoxStorageSource =>
            (string.IsNullOrWhiteSpace(Source) ? null : JsonParser<BoxSourceMessage>.Deserialize(Source)) ?? new BoxSourceMessage();

        [JsonIgnore]
        public BoxCredentialsMessage BoxStorageCredentials { get; set; }

        [JsonIgnore]
        public AccountMessage Account { get; private set; }

        /// <summary>
        /// Takes the Box credentials from the account that owns this storage.
        /// </summary>
        /// <summary>
        /// The storage as any event carries it (a plain storage message, e.g. a triggered action's) with the account's credentials.
        /// </summary>
        public static BoxStorageMessage From(StorageMessage storage, AccountMessage account) =>
            (storage as BoxStorageMessage ?? new BoxStorageMessage(storage.Name, storage.Id, storage.ClientId, storage.StorageType)
                { Source = storage.Source, AccountId = storage.AccountId }).WithAccount(account);

        public BoxStorageMessage WithAccount(AccountMessage account)
        {
            if (account?.Credentials != null)
            {
                Account = account;
                BoxStorageCredentials = JsonParser<BoxCredentialsMessage>.Deserialize(account.Credentials);
            }

            return this;
        }
    }
}
