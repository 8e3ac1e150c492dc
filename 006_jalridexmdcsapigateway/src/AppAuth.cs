using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    /// <summary>
    /// The "appAuth" part of a Box app configuration document.
    /// </summary>
    [DataContract]
    public sealed class AppAuth
    {
        [DataMember(Name = "publicKeyID")]
        public string? PublicKeyId { get; set; }
        [DataMember(Name = "privateKey")]
        public string? PrivateKey { get; set; }
        [DataMember(Name = "passphrase")]
        public string? Passphrase { get; set; }
    }
}
