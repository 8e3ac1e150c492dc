// Stands in for the Box SDK (Box.V2): the JWT app settings a client is built from, and the API's files address.
namespace Box.V2.Config;

public interface IBoxConfig
{
    string ClientId { get; }
    string ClientSecret { get; }
    string EnterpriseId { get; }
    string JWTPrivateKey { get; }
    string JWTPrivateKeyPassword { get; }
    string JWTPublicKeyId { get; }
    Uri FilesEndpointUri { get; }
}

public sealed class BoxConfig : IBoxConfig
{
    public BoxConfig(string clientId, string clientSecret, string enterpriseId, string jwtPrivateKey,
        string jwtPrivateKeyPassword, string jwtPublicKeyId)
    {
        ClientId = clientId;
        ClientSecret = clientSecret;
        EnterpriseId = enterpriseId;
        JWTPrivateKey = jwtPrivateKey;
        JWTPrivateKeyPassword = jwtPrivateKeyPassword;
        JWTPublicKeyId = jwtPublicKeyId;
    }

    public string ClientId { get; }
    public string ClientSecret { get; }
    public string EnterpriseId { get; }
    public string JWTPrivateKey { get; }
    public string JWTPrivateKeyPassword { get; }
    public string JWTPublicKeyId { get; }

    /// <summary>The files route of the stand-in's download server (DownloadServer), on loopback.</summary>
    public Uri FilesEndpointUri => DownloadServer.FilesEndpointUri;
}
