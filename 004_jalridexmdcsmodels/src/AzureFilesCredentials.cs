/*
 * Holds the account name, key and share name for Azure Files access, each marked as a
 * data-contract member.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace jalridex.mdcs.models;

[DataContract]
public sealed class AzureFilesCredentials : StorageCredentials
{
    [DataMember] public String? AccountName { get; set; }
    [DataMember] public String? AccountKey { get; set; }
    [DataMember] public String? ShareName { get; set; }
}
