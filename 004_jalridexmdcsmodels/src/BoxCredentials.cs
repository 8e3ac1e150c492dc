/*
 * Box storage credentials: client id and secret, enterprise id, and a JWT private key with its
 * password and public key id.
 */
namespace jalridex.mdcs.models
{
    public sealed class BoxCredentials : StorageCredentials
    {
        public string ClientId { get; set; }

        public string ClientSecret { get; set; }

        public string EnterpriseId { get; set; }

        public string PrivateKey { get; set; }

        public string JwtPrivateKeyPassword { get; set; }

        public string JwtPublicKeyId { get; set; }
    }
}
