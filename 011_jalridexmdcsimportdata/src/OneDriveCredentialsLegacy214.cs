/*
 * OneDrive credentials of a legacy storage: tenant, client id and client secret, as one concrete
 * credential type.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.import.data;

[DataContract]
public sealed class OneDriveCredentialsLegacy214 : StorageCredentialsLegacy214
{
    [DataMember]
    public string TenantId { get; set; }

    [DataMember]
    public string ClientId { get; set; }

    [DataMember]
    public string ClientSecret { get; set; }
}
