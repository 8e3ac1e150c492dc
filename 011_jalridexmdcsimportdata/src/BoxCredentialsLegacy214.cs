/*
 * Box credentials of a legacy storage: the client id and secret, the enterprise id, and a private
 * key with its password and public key id, all serialized as data-contract members.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.import.data;

[DataContract]
public sealed class BoxCredentialsLegacy214 : StorageCredentialsLegacy214
{
    [DataMember]
    public string ClientId { get; set; }

    [DataMember]
    public string ClientSecret { get; set; }

    [DataMember]
    public string EnterpriseId { get; set; }

    [DataMember]
    public string PrivateKey { get; set; }

    [DataMember]
    public string JwtPrivateKeyPassword { get; set; }

    [DataMember]
    public string JwtPublicKeyId { get; set; }
}
