/*
 * Holds a Json string and a UseAdc flag as data-contract credential members for Google Cloud
 * storage.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace jalridex.mdcs.models;

[DataContract]
public sealed class GoogleCloudCredentials : StorageCredentials
{
    [DataMember] public String? Json { get; set; }
    [DataMember] public Boolean UseAdc { get; set; }
}
