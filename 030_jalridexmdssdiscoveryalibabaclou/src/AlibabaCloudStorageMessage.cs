/*
 * Carries an Alibaba Cloud storage as a data-contract message. It is fixed to the AlibabaCloudSdk
 * protocol type and holds a source and credentials, with the source serialized through
 * StringEncodedJsonConverter. WithAccount can swap the credentials after construction and returns
 * the same instance, so it chains.
 */
using jalridex.mdcs.common;
using jalridex.mdss.alibaba;
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace jalridex.mdss.discovery.alibabacloud.service;

[DataContract]
internal sealed class AlibabaCloudStorageMessage(string name, AlibabaCloudSourceMessage alibabaCloudSource, AlibabaCloudCredentialsMessage alibabaCloudCredentials)
    : StorageMessage(name, new StorageTypeMessage(StorageProtocolType.AlibabaCloudSdk))
{
    [DataMember(Name = "Source")]
    [JsonConverter(typeof(StringEncodedJsonConverter))]
    public AlibabaCloudSourceMessage AlibabaCloudSource { get; set; } = alibabaCloudSource;

    [DataMember(Name = "StorageCredentials")]
    public AlibabaCloudCredentialsMessage AlibabaCloudCredentials { get; set; } = alibabaCloudCredentials;

    /// <summary>
    /// Takes the credentials from the account that 037 and 060 send beside the storage (its Credentials are JSON text).
    /// </summary>
    internal AlibabaCloudStorageMessage WithAccount(string? accountMetadata)
    {
        // Null, empty or whitespace metadata gives no account, and the credentials then stay as
        // constructed.
        var account = string.IsNullOrWhiteSpace(accountMetadata) ? null : JsonParser<AccountMessage>.Deserialize(accountMetadata);
        // The credentials are replaced only when the account carries non-blank Credentials text.
        if (!string.IsNullOrWhiteSpace(account?.Credentials))
        {
            AlibabaCloudCredentials = JsonParser<AlibabaCloudCredentialsMessage>.Deserialize(account.Credentials);
        }

        return this;
    }
}
