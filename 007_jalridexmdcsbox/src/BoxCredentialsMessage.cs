/*
 * Carries the six values needed to authenticate a Box client as a data contract, so
 * DataContractSerializer writes every property under its own name.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.box;

[DataContract]
public sealed class BoxCredentialsMessage
{
    /// <summary>
    /// Each argument is null-checked here, but empty strings pass and the public setters are not
    /// checked, so the non-null rule covers constructor input only.
    /// </summary>
    public BoxCredentialsMessage(
        string clientId,
        string clientSecret,
        string enterpriseId,
        string privateKey,
        string jwtPrivateKeyPassword,
        string jwtPublicKeyId)
    {
        ClientId = clientId ?? throw new ArgumentNullException(nameof(clientId));
        ClientSecret = clientSecret ?? throw new ArgumentNullException(nameof(clientSecret));
        EnterpriseId = enterpriseId ?? throw new ArgumentNullException(nameof(enterpriseId));
        PrivateKey = privateKey ?? throw new ArgumentNullException(nameof(privateKey));
        JwtPrivateKeyPassword = jwtPrivateKeyPassword ?? throw new ArgumentNullException(nameof(jwtPrivateKeyPassword));
        JwtPublicKeyId = jwtPublicKeyId ?? throw new ArgumentNullException(nameof(jwtPublicKeyId));
    }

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
