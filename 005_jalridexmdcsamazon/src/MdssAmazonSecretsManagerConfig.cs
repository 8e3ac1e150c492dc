using Amazon.SecretsManager;

namespace jalridex.mdcs.amazon;

/// <summary>
/// Determines the configuration of the AWS SDK, which is required to create and operate the clients you use
/// </summary>
public sealed class MdssAmazonSecretsManagerConfig : AmazonSecretsManagerConfig
{
    /// <summary>
    /// A non-blank log identifier fully replaces the SDK user agent string for Secrets Manager
    /// requests.
    /// </summary>
    public override string UserAgent
    {
        get
        {
            if (!string.IsNullOrWhiteSpace(EnvironmentVariable.MdssLogIdentifier))
            {
                return EnvironmentVariable.MdssLogIdentifier;
            }
            return base.UserAgent;
        }
    }
}
